#!/usr/bin/env bash
# Stops the stand-ins that scripts/start-standins.sh started.
cd "$(dirname "$0")/.."
for pidfile in .run/*.pid; do
    [ -e "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null
    rm -f "$pidfile"
done
exit 0
