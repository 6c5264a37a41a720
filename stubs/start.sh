#!/usr/bin/env bash
# Start command: builds when needed, starts the SportsDB stand-in on 127.0.0.1, and runs the
# MediaPortal stand-in host with the plugin, skin/ and a data folder; commands come from the
# terminal. The server stops when the host ends.
# SPORTSDB_PORT (8089), MYSPORTS_DATA (./data) and SPORTSDB_DATA (the shipped data.json) override.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
cd "$root"
if ! log=$(dotnet build MySports.sln -nologo -v q 2>&1); then echo "$log"; exit 1; fi
port=${SPORTSDB_PORT:-8089}
data=${MYSPORTS_DATA:-$root/data}
mkdir -p "$data"
mono stubs/SportsDB/bin/Debug/net48/SportsDB.exe "$port" ${SPORTSDB_DATA:+"$SPORTSDB_DATA"} >"$data/sportsdb.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 100); do (echo >/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
export SPORTSDB_API_URL="http://127.0.0.1:$port/api/v1/json/3/"
mono stubs/MediaPortal/bin/Debug/net48/MediaPortal.exe src/bin/Debug/net48/MySports.dll "$root/skin" "$data"
