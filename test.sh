#!/bin/sh
# Builds every project and runs all tests. The serial-cable stand-in (stubs/serial) is built and
# loaded, so the tests can open socat's pseudo-terminals as serial ports. Settings and log files of
# the test run go to a temporary application-data folder, not into the user's own.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/build
gcc -shared -fPIC -o stubs/build/libptyioctl.so stubs/serial/ptyioctl.c -ldl
export XDG_CONFIG_HOME="$(mktemp -d)"
# The code writes paths with backslashes; Mono maps them.
export MONO_IOMAP=all
LD_PRELOAD="$PWD/stubs/build/libptyioctl.so" xvfb-run -a dotnet test LogManII.slnx "$@"
