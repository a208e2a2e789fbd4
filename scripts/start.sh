#!/usr/bin/env bash
# Starts everything the back end needs on this machine (MariaDB, PostgreSQL, Redis, the GPS platform
# stand-in on 127.0.0.1:5151) and then the back end itself on http://127.0.0.1:5000.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/services.sh
dotnet build Backend.slnx -v q -nologo
if ! curl -s -o /dev/null -X POST http://127.0.0.1:5151/webapi?action=geofences; then
  dotnet stubs/Gps51Platform/bin/Debug/net10.0/Gps51Platform.dll --urls http://127.0.0.1:5151 \
    --reports "${GPS51_REPORTS:-$PWD/stubs/Gps51Platform/reports.json}" > /tmp/gps51-platform.log 2>&1 &
  echo "GPS platform stand-in on http://127.0.0.1:5151 (log /tmp/gps51-platform.log)"
fi
cd src && exec dotnet bin/Debug/net10.0/Backend.dll
