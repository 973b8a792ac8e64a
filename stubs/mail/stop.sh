#!/usr/bin/env bash
# Stops the stand-in mail server for local runs and tests started by
# stubs/mail/start.sh (kills the pid in its pid file, if that process is
# server.py). Idempotent.
# Env: MAIL_STUB_DIR (/var/lib/mail-stub), MAIL_STUB_PIDFILE ($MAIL_STUB_DIR/server.pid)
set -euo pipefail
PIDFILE="${MAIL_STUB_PIDFILE:-${MAIL_STUB_DIR:-/var/lib/mail-stub}/server.pid}"
pid=""
[ -s "$PIDFILE" ] && pid="$(cat "$PIDFILE")"
if [ -n "$pid" ] && [ -r "/proc/$pid/cmdline" ] \
        && tr '\0' ' ' <"/proc/$pid/cmdline" | grep -q 'mail/server.py'; then
    kill "$pid"
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    if kill -0 "$pid" 2>/dev/null; then kill -9 "$pid" 2>/dev/null || true; fi
    echo "mail stand-in stopped (pid $pid)"
else
    echo "mail stand-in not running"
fi
rm -f "$PIDFILE"
