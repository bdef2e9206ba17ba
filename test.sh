#!/bin/sh
# Builds every project and runs all tests. Settings and log files of the test run go to a
# temporary application-data folder, not into the user's own.
set -e
cd "$(dirname "$0")"
export XDG_CONFIG_HOME="$(mktemp -d)"
xvfb-run -a dotnet test LogManII.slnx "$@"
