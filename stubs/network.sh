#!/usr/bin/env bash
# The stand-in printers' network: a network namespace for the program with a bridge at 10.77.0.1/24,
# one namespace per printer in stubs/printers/ joined to it by a veth pair, a certificate per printer
# from a CA that Mono is told to trust, and a stand-in printer (stubs/printer/printer.py) in each.
# Runs COMMAND in the program's namespace, then removes everything it made.
# Usage (as root): stubs/network.sh COMMAND [ARGS...]
# GALDARIA_PRINTERS lists the folders of printer settings files (default: stubs/printers).
set -euo pipefail

STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
APP=galdaria-app
WORK="${GALDARIA_NET_DIR:-/var/tmp/galdaria-net}"
PIDS=()
LOGS=()

cleanup() {
    for pid in "${PIDS[@]:-}"; do
        [ -n "$pid" ] && kill "$pid" 2>/dev/null || true
    done
    for ns in $(ip netns list | awk '/^galdaria-/ {print $1}'); do
        ip netns pids "$ns" | xargs -r kill 2>/dev/null || true
        ip netns del "$ns"
    done
    rm -rf "/etc/netns/$APP"
}
trap cleanup EXIT
cleanup

# Certificates: a CA kept in $WORK, so Mono's store gets the same one on every run.
mkdir -p "$WORK"
if [ ! -f "$WORK/ca.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=GaldaRia test printers CA" \
        -keyout "$WORK/ca.key" -out "$WORK/ca.pem" 2>/dev/null
fi
cert-sync --user "$WORK/ca.pem" >/dev/null

ip netns add "$APP"
ip -n "$APP" link set lo up
ip -n "$APP" link add br0 type bridge
ip -n "$APP" addr add 10.77.0.1/24 dev br0
ip -n "$APP" link set br0 up
mkdir -p "/etc/netns/$APP"
printf '127.0.0.1 localhost\n10.77.0.1 %s\n' "$(hostname)" > "/etc/netns/$APP/hosts"

n=0
for settings in $(for dir in ${GALDARIA_PRINTERS:-$STUBS/printers}; do ls "$dir"/*.json; done); do
    n=$((n + 1))
    ns="galdaria-printer$n"
    ip=$(python3 -c 'import json,sys; print(json.load(open(sys.argv[1]))["ip"])' "$settings")
    openssl req -newkey rsa:2048 -nodes -subj "/CN=$ip" -keyout "$WORK/$ip.key" -out "$WORK/$ip.csr" 2>/dev/null
    printf 'subjectAltName=IP:%s,DNS:%s\n' "$ip" "$ip" > "$WORK/$ip.ext"
    openssl x509 -req -in "$WORK/$ip.csr" -CA "$WORK/ca.pem" -CAkey "$WORK/ca.key" -CAcreateserial \
        -days 365 -extfile "$WORK/$ip.ext" -out "$WORK/$ip.pem" 2>/dev/null
    ip netns add "$ns"
    ip -n "$ns" link set lo up
    ip link add "gr-p$n" netns "$APP" type veth peer name eth0 netns "$ns"
    ip -n "$APP" link set "gr-p$n" master br0 up
    ip -n "$ns" addr add "$ip/24" dev eth0
    ip -n "$ns" link set eth0 up
    ip netns exec "$ns" python3 "$STUBS/printer/printer.py" "$settings" "$WORK/$ip.pem" "$WORK/$ip.key" \
        > "$WORK/$ip.log" 2>&1 &
    PIDS+=($!)
    LOGS+=("$WORK/$ip.log")
done

# Each printer says it is ready once its three services listen.
for _ in $(seq 100); do
    [ "$(grep -ls ready "${LOGS[@]}" | wc -l)" -ge "$n" ] && break
    sleep 0.1
done
[ "$(grep -ls ready "${LOGS[@]}" | wc -l)" -ge "$n" ] || { cat "${LOGS[@]}"; exit 1; }

ip netns exec "$APP" "$@"
