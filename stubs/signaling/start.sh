#!/usr/bin/env bash
# Starts the signaling API stand-in (server.py) in the background, once: a throw-away CA and a
# certificate for signaling.service.example, the CA trusted by Mono for this user, the name mapped
# to 127.0.0.1 in /etc/hosts. State, pid and log live in run/ beside this script.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/run"
name=signaling.service.example
mkdir -p "$run"
if [ -f "$run/pid" ] && kill -0 "$(cat "$run/pid")" 2>/dev/null; then
  exit 0
fi
if [ ! -f "$run/server.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=NorroRa test CA" \
    -keyout "$run/ca.key" -out "$run/ca.pem" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$name" -keyout "$run/server.key" -out "$run/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:%s\n' "$name" > "$run/san.ext"
  openssl x509 -req -in "$run/server.csr" -CA "$run/ca.pem" -CAkey "$run/ca.key" -CAcreateserial \
    -days 30 -extfile "$run/san.ext" -out "$run/server.pem" 2>/dev/null
fi
trust="$HOME/.config/.mono/new-certs/Trust"
mkdir -p "$trust"
cp "$run/ca.pem" "$trust/$(openssl x509 -noout -subject_hash -in "$run/ca.pem").0"
grep -q "[[:space:]]$name\$" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
setsid nohup python3 "$here/server.py" "$run/server.pem" "$run/server.key" > "$run/server.log" 2>&1 < /dev/null &
echo $! > "$run/pid"
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && exit 0
  sleep 0.1
done
echo "signaling stand-in did not start; see $run/server.log" >&2
exit 1
