#!/usr/bin/env bash
# The README's test command: restores and builds everything, then runs the tests inside a network
# namespace of their own, where only loopback exists and WS-Discovery multicast stays on it.
# The download site's host names and certificate trust come from scripts/site.sh.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build PrintScanDoctor.sln -c Release
source scripts/netns.sh
# A temp folder of its own: the service pipe, the log and the telemetry outbox live there.
export TMPDIR="$(mktemp -d)"
source scripts/site.sh
ip netns exec "$ns" dotnet test tests/PrintScanDoctor.Tests/PrintScanDoctor.Tests.csproj -c Release --no-build "$@"
