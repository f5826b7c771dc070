# Sourced by the scripts: makes a network namespace of its own (loopback only, multicast routed on
# it) in $ns, and removes it when the script exits. Installs iproute2 when it is missing.
if ! command -v ip >/dev/null; then
    apt-get update -qq && apt-get install -y -qq iproute2
fi
ns="psdr-$$"
ip netns add "$ns"
trap 'ip netns del "$ns"' EXIT
ip netns exec "$ns" ip link set lo up
ip netns exec "$ns" ip link set lo multicast on
ip netns exec "$ns" ip route add 224.0.0.0/4 dev lo
