#!/usr/bin/env bash
# Runs COMMAND against the stand-ins: the update mirror (stubs/MirrorServer) on https://localhost:8443
# and dnsmasq as the system's DNS, serving the TXT records of stubs/dnsmasq.conf. Usage: stubs/run.sh COMMAND...
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)

missing=()
command -v dnsmasq >/dev/null || missing+=(dnsmasq-base)
command -v openssl >/dev/null || missing+=(openssl)
[ -f /etc/ssl/certs/ca-certificates.crt ] || missing+=(ca-certificates)
if ((${#missing[@]})); then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

# The registry is out of reach once DNS points at dnsmasq, so restore and build come first.
dotnet build "$root/Starter.Core.slnx" -nologo -v q -clp:ErrorsOnly

work=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost \
  -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1" \
  -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$work/cert.pem" > "$work/ca-bundle.pem"
export SSL_CERT_FILE="$work/ca-bundle.pem"
export MIRROR_ROOT="${MIRROR_ROOT:-$root/stubs/mirror}"
export MIRROR_LOG="${MIRROR_LOG:-$work/mirror-log.jsonl}"
echo "mirror log: $MIRROR_LOG"

MIRROR_CERT="$work/cert.pem" MIRROR_KEY="$work/key.pem" \
  dotnet "$root/stubs/MirrorServer/bin/Debug/net10.0/MirrorServer.dll" >"$work/mirror.out" 2>&1 &
mirror=$!
trap 'kill "$mirror" 2>/dev/null || true' EXIT
for _ in $(seq 100); do
  (exec 3<>/dev/tcp/127.0.0.1/8443) 2>/dev/null && break
  kill -0 "$mirror" 2>/dev/null || { cat "$work/mirror.out"; exit 1; }
  sleep 0.2
done

echo "nameserver 127.0.0.1" > "$work/resolv.conf"
set +e
unshare -m bash -c '
  mount --bind "$1/resolv.conf" /etc/resolv.conf || exit 1
  dnsmasq --keep-in-foreground --no-resolv --no-hosts --user=root --listen-address=127.0.0.1 --port=53 \
    --bind-interfaces --conf-file="$2" &
  dns=$!
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/53) 2>/dev/null && break; sleep 0.1; done
  shift 2
  "$@"
  rc=$?
  kill "$dns"
  exit "$rc"
' run "$work" "$root/stubs/dnsmasq.conf" "$@"
exit $?
