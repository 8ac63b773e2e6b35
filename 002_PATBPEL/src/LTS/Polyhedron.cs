/*
 * Wraps a handle to a native polyhedron object from polyhedra.dll so managed code can build and
 * query linear constraints over numbered variables. Each instance owns one unmanaged pointer,
 * which comes from TrueConstraint, FalseConstraint or the native Clone, and every public member
 * passes that pointer to a matching native function. The constraint-adding methods, Intersection,
 * Hide, TimeElapsing and Rename return nothing, so any effect lands on the native object behind
 * this handle. Native flags come back as 0 or 1 and become bools, and byte variable indices are
 * widened to int before crossing. The handle is freed once, by Dispose or else the finalizer.
 */
using System;
using System.Runtime.InteropServices;
namespace PAT.BPEL.LTS
{
    public class Polyhedron {
        [DllImport("polyhedra.dll")]
        private static extern void SeedRand(int seed);
        [DllImport("polyhedra.dll")]
        private static extern IntPtr TrueConstraint();
        [DllImport("polyhedra.dll")]
        private static extern IntPtr FalseConstraint();
        [DllImport("polyhedra.dll")]
        private static extern void Free(IntPtr obj);
        [DllImport("polyhedra.dll")]
        private static extern IntPtr Clone(IntPtr obj);
        [DllImport("polyhedra.dll")]
        private static extern String GetId(IntPtr obj);
        [DllImport("polyhedra.dll")]
        private static extern int IsSatisfiable(IntPtr obj);
        [DllImport("polyhedra.dll")]
        private static extern int IsTrue(IntPtr obj);
        [DllImport("polyhedra.dll")]
        private static extern int IsFalse(IntPtr obj);
        [DllImport("polyhedra.dll")]
        private static extern int GetHighestDimension(IntPtr obj);
        /// <summary>
        /// The native side gets only a pointer for pi0, so its element count travels separately as
        /// len.
        /// </summary>
        [DllImport("polyhedra.dll")]
        private static extern int Incompatible(IntPtr obj,
            int random_selection,
            [In] int[] pi0,
            int len,
            IntPtr negated_inequality);
        [DllImport("polyhedra.dll")]
        private static extern void Add_L_Const(IntPtr obj, int variable, int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_Leq_Const(IntPtr obj, int variable, int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_Eq_Const(IntPtr obj, int variable, int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_Geq_Const(IntPtr obj, int variable, int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_G_Const(IntPtr obj, int variable, int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_L_Var(IntPtr obj, int variable1, int variable2);

        [DllImport("polyhedra.dll")]
        private static extern void Add_Leq_Var(IntPtr obj, int variable1, int variable2);
        [DllImport("polyhedra.dll")]
        private static extern void Add_Eq_Var(IntPtr obj, int variable1, int variable2);
        [DllImport("polyhedra.dll")]
        private static extern void Add_Geq_Var(IntPtr obj, int variable1, int variable2);
        [DllImport("polyhedra.dll")]
        private static extern void Add_G_Var(IntPtr obj, int variable1, int variable2);
        /// <summary>
        /// The three list-based imports take parallel variables and coefs arrays plus one shared
        /// length, so both arrays must hold at least that many entries.
        /// </summary>
        [DllImport("polyhedra.dll")]
        private static extern void Add_inequality_large(IntPtr obj,
            [In] int[] variables,
            [In] int[] coefs,
            int length,
            int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_inequality_strict(IntPtr obj,
            [In] int[] variables,
            [In] int[] coefs,
            int length,
            int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Add_equality(IntPtr obj,
            [In] int[] variables,
            [In] int[] coefs,
            int length,
            int constant);
        [DllImport("polyhedra.dll")]
        private static extern void Intersection(IntPtr obj, IntPtr c2);
        [DllImport("polyhedra.dll")]
        private static extern void Hide(IntPtr obj, [In] int[] var_set, int len);
        [DllImport("polyhedra.dll")]
        private static extern void TimeElapsing(IntPtr obj, [In] int[] var_set, int len);
        [DllImport("polyhedra.dll")]
        private static extern void Rename(IntPtr obj, int offset, [In] int[] var_set, int len);
        /// <summary>
        /// Turns a flag into the 1 or 0 the native functions expect.
        /// </summary>
        private int int_of_bool(bool b) {
            if (b) return 1; else return 0;
        }
        private bool bool_of_int(int i) {
            // Any value other than 0 or 1 throws, so an unexpected native result is reported
            // instead of being read as true.
            if (i == 1) return true;
            else if (i == 0) return false;
            else throw new Exception("Illegal integer found; only 0 and 1 are expected.");
        }
        /// <summary>
        /// Owned native handle; it is set back to IntPtr.Zero once freed.
        /// </summary>
        private IntPtr poly = IntPtr.Zero;
        /// <summary>
        /// Set on the first Dispose so that Free runs at most once for this handle.
        /// </summary>
        private bool disposed = false;

        public Polyhedron() {
            // A new polyhedron starts from the handle returned by TrueConstraint.
            poly = TrueConstraint();
        }
        /// <summary>
        /// Adopts the handle as is, and this wrapper then frees it on disposal.
        /// </summary>
        private Polyhedron(IntPtr handle) {
            poly = handle;
        }
        /// <summary>
        /// Uses nothing of this instance, and returns a separate wrapper that owns a
        /// FalseConstraint handle.
        /// </summary>
        public Polyhedron FalsePolyhedron() {
            return new Polyhedron(FalseConstraint());
        }
        // for finalisation
        ~Polyhedron() {
            // The finalizer path; the only resource is the unmanaged handle, so both paths do the
            // same work.
            Dispose(false);
        }
        // for clean up
        public void Dispose() {
            Dispose(true);
            // Stops the finalizer from running later on a handle that has already been freed.
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing) {
            if (!disposed) {
                Free(poly);
                poly = IntPtr.Zero;
            }
            disposed = true;
        }

        public Polyhedron Clone() {
            // The native copy gets its own wrapper, so the original and the clone must each be
            // disposed.
            return new Polyhedron(Clone(poly));
        }

        public String GetId() {
            return GetId(poly);
        }

        /// <summary>
        /// Determine whether the constraint is non-contradictory or not
        /// </summary>
        /// <returns>true if the constraint is non-contradictory; false otherwise</returns>
        public bool IsSatisfiable() {
            return bool_of_int(IsSatisfiable(poly));
        }

        public bool IsTrue() {
            return bool_of_int(IsTrue(poly));
        }
        public bool IsFalse() {
            return bool_of_int(IsFalse(poly));
        }

        public int GreatestVariable() {
            return GetHighestDimension(poly);
        }

        /// <summary>
        /// Determine whether a polyhedron is not compatible with an inequality
        /// </summary>
        /// <param name="negated_inequality">The negation of the inequality to be checked</param>
        public bool Incompatible(bool random_selection, int[] pi0, Polyhedron negated_inequality) {
            // random_selection crosses as 1 or 0 and pi0.Length as the count; a null pi0 fails
            // here before any native call, and negated_inequality's handle is only read.
            return bool_of_int(Incompatible(poly, int_of_bool(random_selection), pi0, pi0.Length, negated_inequality.poly));
        }

        /// <summary>
        /// Single-variable bound: the byte clock widens to int, so AddLConst(2, 5) sends variable 2
        /// and constant 5 to the native side.
        /// </summary>
        public void AddLConst(byte clock, int constant) {
            Add_L_Const(poly, clock, constant); // strict inequality
        }

        public void AddLeqConst(byte clock, int constant) {
            Add_Leq_Const(poly, clock, constant);
        }

        public void AddEqConst(byte clock, int constant) {
            Add_Eq_Const(poly, clock, constant);
        }
        public void AddGeqConst(byte clock, int constant) {
            Add_Geq_Const(poly, clock, constant);
        }
        public void AddGConst(byte clock, int constant) {
            Add_G_Const(poly, clock, constant); // strict inequality
        }
        /// <summary>
        /// Two-variable forms pass both indices, widened from byte, in argument order.
        /// </summary>
        public void AddLVar(byte var1, byte var2) {
            Add_L_Var(poly, var1, var2); // strict inequality
        }

        public void AddLeqVar(byte var1, byte var2) {
            Add_Leq_Var(poly, var1, var2);
        }
        public void AddEqVar(byte var1, byte var2) {
            Add_Eq_Var(poly, var1, var2);
        }
        public void AddGeqVar(byte var1, byte var2) {
            Add_Geq_Var(poly, var1, var2);
        }
        public void AddGVar(byte var1, byte var2) {
            Add_G_Var(poly, var1, var2);
        }

        private static int[] ByteArray2IntArray(byte[] myarray) {
            // Copies each byte into an int, so {3, 7} becomes {3, 7}; indices therefore stay
            // within 0 to 255.
            int[] a = new int[myarray.Length];
            for (int i = 0; i < myarray.Length; i++) {
                a[i] = myarray[i];
            }
            return a;
        }

        public void AddStrictInequality(byte[] variables, int[] coef, int constant) {
            var a = ByteArray2IntArray(variables);

            // The count sent is variables.Length, so coef needs at least that many entries for the
            // native side to read.
            Add_inequality_strict(poly, a, coef, variables.Length, constant); // strict inequality
        }

        public void AddLargeInequality(byte[] variables, int[] coef, int constant) {
            var a = ByteArray2IntArray(variables);
            Add_inequality_large(poly, a, coef, variables.Length, constant);
        }
        public void AddEquality(byte[] variables, int[] coef, int constant) {
            var a = ByteArray2IntArray(variables);
            Add_equality(poly, a, coef, variables.Length, constant);
        }

        public void Intersection(Polyhedron p2) {
            // Only p2's handle is passed, so p2 must not have been disposed yet.
            Intersection(poly, p2.poly);
        }

        /// <summary>
        /// Unlike the Add methods, these take int indices and pass the array with its length
        /// unchanged.
        /// </summary>
        public void Hide(int[] var_set) {
            Hide(poly, var_set, var_set.Length);
        }
        public void TimeElapsing(int[] var_set) {
            TimeElapsing(poly, var_set, var_set.Length);
        }
        /// <summary>
        /// Sends offset and the renaming array with its length, all without change.
        /// </summary>
        public void Rename(int offset, int[] renaming) {
            Rename(poly, offset, renaming, renaming.Length);
        }

        public static void Seed() {
            // Seeds the native random generator with a value drawn from a new System.Random.
            Random r = new Random();
            int seed = r.Next();
            SeedRand(seed);
        }
    }
}
