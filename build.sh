#!/usr/bin/env bash
# Builds every project of StreamingServer.slnx and runs the tests under Mono.
# Exits non-zero when the build or any test fails.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build StreamingServer.slnx -nologo -v:q -clp:NoSummary

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
tests=tests/StreamingServer.Tests/bin/Debug
# The configuration tool's tests need a display: without one they run under xvfb-run.
display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
rc=0
MONO_IOMAP=all "${display[@]}" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$tests/StreamingServer.Tests.dll" -xml "$tests/TestResults.xml" || rc=$?

# The runner's summary in the plain "N passed, N failed" form.
python3 - "$tests/TestResults.xml" <<'PY' || true
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("Tests: %s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors")), a.get("skipped")))
PY
exit $rc
