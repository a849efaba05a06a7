#!/bin/bash
# Starts the program: builds it when no build exists or a source changed since the last build made
# here, starts the stand-in server with the run environment (env.sh), runs RalvaLiaPro.exe under
# Mono on the current DISPLAY (under Xvfb when there is none) and stops the server when it exits.
set -e
cd "$(dirname "$0")"
bin=RalvaLiaPro/bin/Debug
if [ ! -f "$bin/RalvaLiaPro.exe" ] || [ ! -f "$bin/.built" ] || [ -n "$(find Veldevik.Common* Interop.ObveTia DalraRel.Components RalvaLia RalvaLia.DataProviders RalvaLiaPro stubs -newer "$bin/.built" -type f -not -path '*/bin/*' -not -path '*/obj/*' | head -1)" ]; then
	dotnet build RalvaLiaPro/RalvaLiaPro.csproj -nologo -v q -clp:ErrorsOnly
	touch "$bin/.built"
fi
source ./env.sh
stub_start
trap stub_stop EXIT
cd "$bin"
if [ -n "$DISPLAY" ]; then
	mono RalvaLiaPro.exe "$@"
else
	xvfb-run -a -s "-screen 0 1280x1024x24" mono RalvaLiaPro.exe "$@"
fi
