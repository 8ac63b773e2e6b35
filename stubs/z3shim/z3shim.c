/* Stand-in for the one entry point that Microsoft.Z3 4.12 needs and Debian's libz3 4.8 lacks.
   Linked against libz3, so every other Z3_* symbol is found through it. */
typedef struct _Z3_context *Z3_context;
void Z3_enable_concurrent_dec_ref(Z3_context c) { (void)c; }
