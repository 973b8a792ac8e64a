#!/usr/bin/env bash
# Starts the stand-in mail server for local runs and tests (stubs/mail/server.py):
# an SMTP server on 127.0.0.1 with STARTTLS + AUTH that prints received mail.
# Idempotent:
#  (a) once, generates a self-signed certificate for "localhost" (outside the
#      repo, in MAIL_STUB_DIR, default /var/lib/mail-stub), installs it as
#      /usr/local/share/ca-certificates/mail-stub-localhost.crt and runs
#      update-ca-certificates (whose Debian hook runs cert-sync for Mono);
#      checks that Mono's store has it and runs cert-sync itself if not;
#  (b) starts server.py in the background (unless already running), with
#      OPENSSL_CONF=openssl.cnf (security level 0, TLS 1.0 allowed) for that
#      process only, waits until the port accepts connections, prints the pid.
# Needs apt packages: python3-aiosmtpd openssl ca-certificates mono-devel
# (cert-sync), and root or sudo for the certificate store.
#
# Usage: stubs/mail/start.sh [PORT]      stop with: stubs/mail/stop.sh
# Env:   MAIL_STUB_PORT (2525), MAIL_STUB_USER (your_from_email@example.com),
#        MAIL_STUB_PASSWORD (YOUR_PASSWORD), MAIL_STUB_LOG (/tmp/mail-stub.log),
#        MAIL_STUB_DIR (/var/lib/mail-stub), MAIL_STUB_CERT, MAIL_STUB_KEY,
#        MAIL_STUB_PIDFILE ($MAIL_STUB_DIR/server.pid)
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
PORT="${1:-${MAIL_STUB_PORT:-2525}}"
STATE_DIR="${MAIL_STUB_DIR:-/var/lib/mail-stub}"
CERT="${MAIL_STUB_CERT:-$STATE_DIR/localhost.crt}"
KEY="${MAIL_STUB_KEY:-$STATE_DIR/localhost.key}"
LOG="${MAIL_STUB_LOG:-/tmp/mail-stub.log}"
PIDFILE="${MAIL_STUB_PIDFILE:-$STATE_DIR/server.pid}"
CA_FILE=/usr/local/share/ca-certificates/mail-stub-localhost.crt
SUDO=""
[ "$(id -u)" -eq 0 ] || SUDO=sudo

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; }

# Is the certificate in both of Mono's trust stores? (as written by cert-sync:
# btls store new-certs/Trust/<subject_hash>.N in PEM, legacy store certs/Trust/*.cer in DER)
mono_trusts_cert() {
    local der hash f ok_new="" ok_old=""
    der="$(mktemp)"
    openssl x509 -in "$CERT" -outform DER -out "$der"
    hash="$(openssl x509 -in "$CERT" -noout -subject_hash)"
    for f in /usr/share/.mono/new-certs/Trust/"$hash".*; do
        [ -e "$f" ] && openssl x509 -in "$f" -outform DER 2>/dev/null | cmp -s - "$der" && { ok_new=1; break; }
    done
    for f in /usr/share/.mono/certs/Trust/*.cer; do
        [ -e "$f" ] && cmp -s "$f" "$der" && { ok_old=1; break; }
    done
    rm -f "$der"
    [ -n "$ok_new" ] && [ -n "$ok_old" ]
}

# (a) certificate, trusted by the system and by Mono
if [ ! -d "$STATE_DIR" ] || [ ! -w "$STATE_DIR" ]; then
    $SUDO install -d -o "$(id -u)" -g "$(id -g)" "$STATE_DIR"
fi
if [ ! -s "$CERT" ] || [ ! -s "$KEY" ]; then
    echo "mail stand-in: generating self-signed certificate for localhost in $CERT"
    openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 3650 \
        -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -keyout "$KEY" -out "$CERT" 2>/dev/null
    chmod 600 "$KEY"
fi
if ! cmp -s "$CERT" "$CA_FILE"; then
    echo "mail stand-in: installing $CA_FILE and running update-ca-certificates"
    $SUDO install -m 644 "$CERT" "$CA_FILE"
    $SUDO update-ca-certificates >/dev/null
fi
if ! mono_trusts_cert; then
    echo "mail stand-in: Mono's store lacks the certificate, running cert-sync"
    $SUDO cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
    mono_trusts_cert || { echo "mail stand-in: Mono still does not trust $CERT" >&2; exit 1; }
fi

# (b) the server
# pid from the pid file, if that process is alive and really is server.py
running_pid() {
    local pid
    [ -s "$PIDFILE" ] && pid="$(cat "$PIDFILE")" && [ -r "/proc/$pid/cmdline" ] \
        && tr '\0' ' ' <"/proc/$pid/cmdline" | grep -q 'mail/server.py' && echo "$pid"
}
if pid="$(running_pid)"; then
    if port_open; then
        echo "mail stand-in already running on 127.0.0.1:$PORT, pid $pid"
        exit 0
    fi
    echo "mail stand-in: pid $pid from $PIDFILE is running on another port;" \
         "stop it (stop.sh) or use another MAIL_STUB_PIDFILE" >&2
    exit 1
fi
if port_open; then
    echo "mail stand-in: port $PORT is already in use by another process" >&2
    exit 1
fi

OPENSSL_CONF="$HERE/openssl.cnf" MAIL_STUB_CERT="$CERT" MAIL_STUB_KEY="$KEY" \
    setsid /usr/bin/python3 -u "$HERE/server.py" "$PORT" >>"$LOG" 2>&1 </dev/null &
pid=$!
echo "$pid" >"$PIDFILE"

for _ in $(seq 100); do   # up to ~10 s
    if ! kill -0 "$pid" 2>/dev/null; then
        echo "mail stand-in: server exited, see $LOG:" >&2
        tail -n 20 "$LOG" >&2
        rm -f "$PIDFILE"
        exit 1
    fi
    port_open && { echo "mail stand-in listening on 127.0.0.1:$PORT, pid $pid, log $LOG"; exit 0; }
    sleep 0.1
done
echo "mail stand-in: port $PORT not open after 10 s, stopping pid $pid; see $LOG" >&2
kill "$pid" 2>/dev/null || true
rm -f "$PIDFILE"
exit 1
