#!/usr/bin/env bash
# Builds the example, starts the stand-in adapter from stubs/ on a pty pair, runs the example with
# the port's name, and stops the stand-in again.
set -eu
cd "$(dirname "$0")/.."
dotnet build -c Release example/Example.csproj -v q -nologo
dotnet build -c Release stubs/StandInAdapter/StandInAdapter.csproj -v q -nologo
dir=$(mktemp -d)
setsid stubs/start-adapter.sh "$dir/tty" >"$dir/adapter.log" 2>&1 &
adapter=$!
trap 'kill -- -$adapter 2>/dev/null || true; wait 2>/dev/null; rm -rf "$dir"' EXIT
until grep -q ready "$dir/adapter.log"; do kill -0 $adapter; sleep 0.1; done
dotnet example/bin/Release/net10.0/Example.dll "$dir/tty"
