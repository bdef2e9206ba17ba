#!/bin/sh
# Stand-in for the serial cable between the program and a controller: a pseudo-terminal pair
# from socat, COM<n> in the program's folder (the port the program opens) and the controller's
# end at the given path. It lasts until socat is stopped.
# Usage: stubs/serial/line.sh <program folder> <controller end> [port number, default 1]
exec socat pty,raw,echo=0,link="$1/COM${3:-1}" pty,raw,echo=0,link="$2"
