#!/usr/bin/env bash
# Builds every project of Dazzle.sln and runs every test project under Mono.
# Last line: "N passed, N failed".
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Dazzle.sln -nologo -v q -clp:ErrorsOnly
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mkdir -p TestResults
status=0
for dll in tests/*/bin/Debug/*.Tests.dll; do
  name=$(basename "$dll" .dll)
  # Mono can crash or hang while it unloads the test domain, after every test has run (its timer
  # thread aborted in the middle of a sort). No results file is written then, and the run is
  # repeated once; a run that wrote its results stands.
  for attempt in 1 2; do
    rm -f "TestResults/$name.xml"
    timeout 300 mono "$runner" "$dll" -xml "TestResults/$name.xml" -noshadow && break
    if [ -f "TestResults/$name.xml" ] || [ $attempt = 2 ]; then status=1; break; fi
    echo "$name: no results written; running it again"
  done
done
python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
p = f = 0
for x in glob.glob("TestResults/*.xml"):
    for a in ET.parse(x).getroot().iter("assembly"):
        p += int(a.get("passed", 0)); f += int(a.get("failed", 0)) + int(a.get("errors", 0))
print(f"{p} passed, {f} failed")
PY
exit $status
