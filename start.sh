#!/bin/sh
# Starts the program; with a family, against that family's stand-in controller on a serial line:
# builds, makes the line (COM1 in the program's folder, see stubs/serial), starts the stand-in
# (stubs/Controller) on its far end, then the program. Without a display it runs under xvfb.
# Usage: ./start.sh [family [stand-in switches]]
set -e
cd "$(dirname "$0")"
dotnet build LogManII.slnx -v q -nologo
mkdir -p stubs/build
gcc -shared -fPIC -o stubs/build/libptyioctl.so stubs/serial/ptyioctl.c -ldl
top=$PWD
app=$top/023_LogManIIPCApp/bin/Debug
if [ -n "$1" ]; then
	family=$1
	shift
	far=$(mktemp -d)/controller
	stubs/serial/line.sh "$app" "$far" &
	line=$!
	while [ ! -e "$far" ] || [ ! -e "$app/COM1" ]; do sleep 0.1; done
	mono stubs/Controller/bin/Debug/Controller.exe "$family" "$far" "$@" &
	controller=$!
	trap 'kill $controller $line 2>/dev/null' EXIT
fi
cd "$app"
export MONO_IOMAP=all LD_PRELOAD="$top/stubs/build/libptyioctl.so"
if [ -n "$DISPLAY" ]; then mono LogManIIPCApp.exe; else xvfb-run -a mono LogManIIPCApp.exe; fi
