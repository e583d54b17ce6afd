#!/usr/bin/env bash
# Builds everything and runs the xunit tests under mono (in xvfb-run for the WinForms tests);
# ends with the plain line "N passed, N failed" and fails when a test fails.
set -eu
cd "$(dirname "$0")/.."
dotnet build Evreria.slnx -nologo -v q -clp:ErrorsOnly
runner="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)"
results="$(mktemp -d)/results.xml"
export MONO_IOMAP=all
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Evreria.Tests.dll -noshadow -xml "$results" "$@" || status=$?
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
r = ET.parse(sys.argv[1]).getroot()
tot = lambda k: sum(int(a.get(k, 0)) for a in r.iter("assembly"))
print("%d passed, %d failed, %d skipped" % (tot("passed"), tot("failed") + tot("errors"), tot("skipped")))
PY
exit $status
