#!/bin/bash
# Builds the msi.dll stand-in (libmsi.dll.so, which Mono loads for DllImport("msi.dll")) next to this script.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -Wall -o libmsi.dll.so msi.c
