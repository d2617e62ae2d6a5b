#!/usr/bin/env bash
# Builds everything and runs all tests; prints "N passed, N failed" last.
set -o pipefail
cd "$(dirname "$0")"
log=$(mktemp)
# The relational demo engine's database (MariaDB) with its test rows.
tests/data/setup_mariadb.sh || { echo "0 passed, 1 failed"; exit 1; }
# The console example of the demo engines (README).
dotnet build examples/DemoEngines/DemoEngines.csproj -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
# The web application (and the report server stand-in beside it), for the SOAP tests.
web/start.sh || { echo "0 passed, 1 failed"; exit 1; }
MONO_ENV_OPTIONS=--debug dotnet test tests/Jalrelix.Tests/Jalrelix.Tests.csproj 2>&1 | tee "$log"; rc=$?
web/stop.sh > /dev/null
awk '/^(Passed|Failed)! +- +Failed:/ { gsub(/,/, ""); f += $4; p += $6; n++ }
     END { if (n) printf "%d passed, %d failed\n", p, f; else print "0 passed, 1 failed" }' "$log"
rm -f "$log"
exit $rc
