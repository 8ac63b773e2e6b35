#!/bin/sh
# Builds libz3shim.so over Debian's libz3 (libz3-dev).
cd "$(dirname "$0")" && gcc -O2 -shared -fPIC -o libz3shim.so z3shim.c -Wl,--no-as-needed -lz3
