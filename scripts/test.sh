#!/usr/bin/env bash
# The README's test command: restores and builds everything, then runs the tests inside a network
# namespace of their own, where only loopback exists and WS-Discovery multicast stays on it.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v ip >/dev/null; then
    apt-get update -qq && apt-get install -y -qq iproute2
fi
dotnet build PrintScanDoctor.sln -c Release
ns="psdr-test-$$"
ip netns add "$ns"
trap 'ip netns del "$ns"' EXIT
ip netns exec "$ns" ip link set lo up
ip netns exec "$ns" ip link set lo multicast on
ip netns exec "$ns" ip route add 224.0.0.0/4 dev lo
ip netns exec "$ns" dotnet test tests/PrintScanDoctor.Tests/PrintScanDoctor.Tests.csproj -c Release --no-build "$@"
