#!/usr/bin/env bash
# Serves the stand-in adapter (StandInAdapter/, a stand-in for an ELM327-style adapter and the
# vehicle behind it, not a real one) on a pty pair made with socat.
# usage: stubs/start-adapter.sh LINK [options...]
#   LINK is the port the library opens; the stand-in serves LINK.adapter. Options go to the
#   stand-in (--no-banner, --plain-elm). Runs until the stand-in ends or the script is stopped.
set -eu
link=$1; shift
here=$(cd "$(dirname "$0")" && pwd)
dll=$(ls -t "$here"/StandInAdapter/bin/*/net10.0/StandInAdapter.dll 2>/dev/null | head -1 || true)
if [ -z "$dll" ]; then
    dotnet build -c Release "$here/StandInAdapter/StandInAdapter.csproj" >&2
    dll=$here/StandInAdapter/bin/Release/net10.0/StandInAdapter.dll
fi
rm -f "$link" "$link.adapter"
socat pty,raw,echo=0,link="$link" pty,raw,echo=0,link="$link.adapter" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; wait' EXIT
trap 'exit 143' INT TERM
while [ ! -e "$link" ] || [ ! -e "$link.adapter" ]; do
    kill -0 $socat_pid || exit 1
    sleep 0.05
done
dotnet "$dll" "$link.adapter" "$@" &
adapter_pid=$!
trap 'kill $adapter_pid $socat_pid 2>/dev/null; wait' EXIT
wait $adapter_pid
