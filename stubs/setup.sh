#!/usr/bin/env bash
# One-time setup, as root on Debian: Mono for the tests, and what the platform service stand-in
# (stubs/PlatformService) needs: a trusted self-signed certificate for localhost and velrirex.net,
# and velrirex.net pointed at this machine.
set -euo pipefail

if ! command -v mono >/dev/null || ! dpkg -s ca-certificates-mono >/dev/null 2>&1 || ! command -v openssl >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel ca-certificates-mono openssl
fi

if [ ! -f /etc/velrirex-stub/stub.key ]; then
    mkdir -p /etc/velrirex-stub
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,DNS:velrirex.net" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -keyout /etc/velrirex-stub/stub.key -out /etc/velrirex-stub/stub.crt
    cp /etc/velrirex-stub/stub.crt /usr/local/share/ca-certificates/velrirex-stub.crt
    update-ca-certificates
fi

grep -q "velrirex.net" /etc/hosts || echo "127.0.0.1 velrirex.net" >> /etc/hosts
