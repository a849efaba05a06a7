#!/bin/bash
# Builds the whole solution. "./build.sh test" also runs the xunit tests under Mono (and Xvfb
# when there is no DISPLAY) and ends with a line "N passed, N failed".
set -e
cd "$(dirname "$0")"
dotnet build RalvaLia.sln -nologo -v q -clp:ErrorsOnly
mkdir -p stubs/wininet/bin && gcc -shared -fPIC -O2 -o stubs/wininet/bin/libwininet.so stubs/wininet/wininet.c
[ "$1" = test ] || exit 0

source ./env.sh
stub_start
trap stub_stop EXIT
packages=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')
# The runner is run from the tests' folder, which then is the program folder (Application.StartupPath)
# whose files the providers read, as beside the exe.
cp -u "$packages"/xunit.runner.console/2.9.3/tools/net472/* tests/RalvaLia.Tests/bin/Debug/
run="mono tests/RalvaLia.Tests/bin/Debug/xunit.console.exe tests/RalvaLia.Tests/bin/Debug/RalvaLia.Tests.dll -noshadow -parallel none"
set +e
if [ -n "$DISPLAY" ]; then $run; else xvfb-run -a -s "-screen 0 1280x1024x24" $run; fi | tee /tmp/ralvalia-tests.log
set -e
summary=$(grep -E "Total: [0-9]+" /tmp/ralvalia-tests.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
total=${total:-0}; failed=${failed:-0}; errors=${errors:-0}; skipped=${skipped:-0}
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
