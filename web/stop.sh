#!/usr/bin/env bash
# Stops the nginx and fastcgi-mono-server4 that start.sh started (by the ids in .run/*.pid).
set -u
APP=$(cd "$(dirname "$0")" && pwd)
RUN=$APP/.run

for name in nginx fastcgi; do
  pidfile=$RUN/$name.pid
  [ -f "$pidfile" ] || continue
  pid=$(cat "$pidfile")
  if kill -0 "$pid" 2>/dev/null; then
    kill "$pid" 2>/dev/null
    for ((i = 0; i < 50; i++)); do
      kill -0 "$pid" 2>/dev/null || break
      sleep 0.1
    done
    kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null
  fi
  rm -f "$pidfile"
done
echo "stopped"
