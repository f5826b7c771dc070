#!/usr/bin/env bash
# Starts the stand-ins in the background on working copies of stubs/*.json under .run/, and prints
# the variables a program (the example) needs to reach them. Stop them with scripts/stop-standins.sh.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p .run
cp stubs/machine.json .run/machine.json
export PSDR_MACHINE="$PWD/.run/machine.json"
dotnet build stubs/PsdrService -c Release -v q -nologo >/dev/null
nohup dotnet stubs/PsdrService/bin/Release/net10.0/PsdrService.dll >.run/PsdrService.log 2>&1 &
echo $! >.run/PsdrService.pid
echo "export PSDR_MACHINE=$PSDR_MACHINE"
