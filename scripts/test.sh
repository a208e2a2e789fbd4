#!/usr/bin/env bash
# Builds everything and runs the tests. The tests start the program and the GPS platform stand-in
# themselves, on test databases of their own, so only the servers are started here.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/services.sh
dotnet test Backend.slnx "$@"
