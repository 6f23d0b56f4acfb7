#!/usr/bin/env bash
# Starts the recorder with the stand-ins from stubs/: the airline server on 127.0.0.1:8099 and the
# simulator file fsuipc.txt, in the working folder run/ (its files copied from stubs/ when missing).
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
mkdir -p run
for f in calvavik.ini fsuipc.txt; do [ -f run/$f ] || cp stubs/$f run/; done
cd run
python3 ../stubs/server.py 8099 &
trap 'kill $!' EXIT
sleep 1
if [ -n "$DISPLAY" ]; then mono ../src/bin/Debug/net48/calvavik.exe; else xvfb-run -a mono ../src/bin/Debug/net48/calvavik.exe; fi
