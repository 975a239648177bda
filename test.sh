#!/usr/bin/env bash
# Builds everything and runs all the tests, with the SQL Server stand-in (stubs/sqlserver)
# listening on the port that the tests' App.config names
set -euo pipefail
cd "$(dirname "$0")"
port=$(sed -n 's/.*Server=127\.0\.0\.1,\([0-9]*\);.*/\1/p' tests/MicroDal.Tests/App.config)
python3 stubs/sqlserver/tdsserver.py --port "$port" &
server=$!
trap 'kill $server' EXIT
dotnet test MicroDal.sln
