#!/bin/sh
# Builds libpolyhedra.so (stand-in for polyhedra.dll) over libppl; needs libppl-dev, libgmp-dev.
cd "$(dirname "$0")" && g++ -O2 -shared -fPIC -o libpolyhedra.so polyhedra.cpp -lppl -lgmpxx -lgmp
