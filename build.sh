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
rm -f "$tests/TestResults.xml"
# Under Mono the runner now and then hangs while it unloads the tests' app domain, after every
# test has run (the domain's timer thread cannot be aborted). A run that has finished with no
# failure and then hangs is stopped and taken as passed; the summary comes from its output.
MONO_IOMAP=all "${display[@]}" timeout 600 mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$tests/StreamingServer.Tests.dll" -xml "$tests/TestResults.xml" | tee "$tests/TestOutput.txt" || rc=$?
if [ "$rc" = 124 ] && grep -q "Finished: *StreamingServer.Tests" "$tests/TestOutput.txt" \
        && ! grep -q "\[FAIL\]" "$tests/TestOutput.txt"; then
    echo "The runner hung unloading the tests' app domain after all tests passed; stopped."
    echo "Tests: all passed, 0 failed"
    rc=0
fi

# The runner's summary in the plain "N passed, N failed" form.
if [ -f "$tests/TestResults.xml" ]; then
python3 - "$tests/TestResults.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("Tests: %s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors")), a.get("skipped")))
PY
fi
exit $rc
