#!/bin/sh
# Stand-in for the till's LAN. The Global Payments UK pinpad host listens only on a LAN address
# (an interface with a gateway, never loopback), so what talks to it runs in a network namespace of
# its own: loopback plus a veth pair whose end tpos0 has 10.77.0.1/24 and a gateway 10.77.0.254.
# Nothing leaves the namespace. Needs root (ip netns).
#   sh stubs/till_lan.sh COMMAND [ARGS...]   runs COMMAND inside it, then removes it
set -e
ns=torrador-till-lan
ip netns del "$ns" 2>/dev/null || true
ip netns add "$ns"
ip -n "$ns" link set lo up
ip -n "$ns" link add tpos0 type veth peer name tpos1
ip -n "$ns" link set tpos1 up
ip -n "$ns" addr add 10.77.0.1/24 dev tpos0
ip -n "$ns" link set tpos0 up
ip -n "$ns" route add default via 10.77.0.254
status=0
ip netns exec "$ns" "$@" || status=$?
ip netns del "$ns"
exit $status
