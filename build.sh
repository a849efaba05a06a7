#!/bin/bash
# Builds the whole solution. "./build.sh test" also runs the xunit tests under Mono (and Xvfb
# when there is no DISPLAY) and ends with a line "N passed, N failed".
set -e
cd "$(dirname "$0")"
# the tests need a display: without one the whole run goes under Xvfb
if [ "$1" = test ] && [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"; fi
dotnet build RalvaLia.sln -nologo -v q -clp:ErrorsOnly
mkdir -p stubs/wininet/bin && gcc -shared -fPIC -O2 -o stubs/wininet/bin/libwininet.so stubs/wininet/wininet.c
[ "$1" = test ] || exit 0

source ./env.sh
stub_start
logs=$(mktemp -d)
trap 'stub_stop; rm -rf "$logs"' EXIT
packages=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')
# The runner is run from the tests' folder, which then is the program folder (Application.StartupPath)
# whose files the providers read, as beside the exe.
cp -u "$packages"/xunit.runner.console/2.9.3/tools/net472/* tests/RalvaLia.Tests/bin/Debug/
cd tests/RalvaLia.Tests/bin/Debug
# Each test class runs in a runner of its own: the classes that start the program start it in an
# application domain of their own, and Mono does not always clean up after one in the same process.
# A runner that ends without its summary (a crash or a hang) is run once more, after a RERUN line
# that names the class; both runs stay in the log. A class whose summary shows no test (Total: 0)
# counts as failed. The logs go to a temporary folder of the run.
classes=$(python3 -c '
import re, sys, glob
for path in sorted(glob.glob("../../**/*.cs", recursive=True)):
    if "/bin/" in path or "/obj/" in path: continue
    cls = None; seen = []
    for line in open(path, encoding="utf-8-sig"):
        m = re.match(r"(?:\t| {4})(?:(?:public|internal|sealed|static|partial) )*class (\w+)", line)
        if m: cls = m.group(1)
        if cls and re.search(r"\[(Fact|Theory)\b", line) and cls not in seen: seen.append(cls); print(cls)
')
tests() { for c in $classes; do
	for try in 1 2; do
		timeout 900 mono xunit.console.exe RalvaLia.Tests.dll -noshadow -parallel none -class "RalvaLia.Tests.$c" >"$logs/class.log" 2>&1
		rc=$?
		cat "$logs/class.log"
		grep -qE "Total: [0-9]+" "$logs/class.log" && break
		[ $try = 1 ] && echo "RERUN $c: its runner ended with exit code $rc (124: timed out) and no summary"
	done
done; }
set +e
tests | tee "$logs/tests.log"
set -e
sum() { grep -E "Total: [0-9]+" "$logs/tests.log" | sed -E "s/.*$1: ([0-9]+).*/\1/" | awk '{ s += $1 } END { print s + 0 }'; }
total=$(sum Total); failed=$(( $(sum Failed) + $(sum Errors) )); skipped=$(sum Skipped)
crashed=$(( $(echo $classes | wc -w) - $(grep -cE "Total: [1-9][0-9]*" "$logs/tests.log") ))
failed=$((failed + crashed))
echo "$((total - failed + crashed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
