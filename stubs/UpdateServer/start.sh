#!/usr/bin/env bash
# Stand-in for the update server HTTP://updates.example/Upgrades.xml (MainHub.LoadVersionFromWeb):
# serves www/ over HTTP on 127.0.0.1:80 and points updates.example at 127.0.0.1 in /etc/hosts.
# start.sh       starts it in the background and prints its pid
# start.sh stop  stops it
cd "$(dirname "$0")"
pidfile=/tmp/updateserver.pid
if [ "$1" = stop ]; then
  [ -f $pidfile ] && kill "$(cat $pidfile)" && rm -f $pidfile
  exit 0
fi
grep -q '^127\.0\.0\.1[[:space:]].*\bupdates\.example\b' /etc/hosts || echo '127.0.0.1 updates.example' >> /etc/hosts
python3 -m http.server 80 --bind 127.0.0.1 --directory www > /tmp/updateserver.log 2>&1 &
echo $! > $pidfile
# wait until it answers, so a caller can fetch right away
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null && break; sleep 0.1; done
echo $!
