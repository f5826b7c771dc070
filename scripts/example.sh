#!/usr/bin/env bash
# Runs the example on the stand-ins: builds, starts the service and printer stand-ins on working
# copies of stubs/*.json (under .run/) inside a network namespace, calls the example with the given
# arguments, then stops the stand-ins. Usage: scripts/example.sh <PrintScanDoctor method> [args…]
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build PrintScanDoctor.sln -c Release -v q -nologo >/dev/null
source scripts/netns.sh
source scripts/site.sh
# A temp folder of its own (.run/tmp): the service pipe, the log and the telemetry outbox live there.
mkdir -p .run/tmp
export TMPDIR="$PWD/.run/tmp"
[ -e .run/machine.json ] || cp stubs/machine.json .run/machine.json
[ -e .run/network.json ] || cp stubs/network.json .run/network.json
export PSDR_MACHINE="$PWD/.run/machine.json" PSDR_NETWORK="$PWD/.run/network.json"
ip netns exec "$ns" bash -c '
    dotnet stubs/PsdrService/bin/Release/net10.0/PsdrService.dll >.run/PsdrService.log 2>&1 & service=$!
    dotnet stubs/Network/bin/Release/net10.0/Network.dll >.run/Network.log 2>&1 & network=$!
    trap "kill $service $network 2>/dev/null" EXIT
    # Each stand-in prints one line once it listens (the service, or that it is uninstalled); wait
    # for both, 60 s at the most.
    ready() { grep -q "^\(not \)\?listening" .run/PsdrService.log && grep -q "^Printer stand-in running" .run/Network.log; }
    for i in $(seq 600); do
        ready && break
        sleep 0.1
    done
    ready || { echo "the stand-ins did not start listening within 60 s; see .run/PsdrService.log and .run/Network.log" >&2; exit 1; }
    dotnet examples/Example/bin/Release/net10.0/Example.dll "$@"' example "$@"
