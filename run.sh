#!/usr/bin/env bash
# Installs what the scanner needs on this machine (Debian), builds it, starts the stand-in servers
# (text recognition and mail) and then runs the tests or starts the program as a user does.
#   ./run.sh test             install, build, start the stand-ins, run the tests
#   ./run.sh start [< FILE]   the same, then the launcher from out/ starts the scanner,
#                             which takes its input actions from standard input
set -euo pipefail
cd "$(dirname "$0")"
export OCR_STUB_PORT="${OCR_STUB_PORT:-8091}" MAIL_STUB_PORT="${MAIL_STUB_PORT:-2525}"
export MAIL_STUB_LOG="${MAIL_STUB_LOG:-/tmp/mail-stub.log}"
export AISCANNER_OCR_BASE="${AISCANNER_OCR_BASE:-http://127.0.0.1:$OCR_STUB_PORT}"
export AISCANNER_SMTP_HOST="${AISCANNER_SMTP_HOST:-localhost}" AISCANNER_SMTP_PORT="${AISCANNER_SMTP_PORT:-$MAIL_STUB_PORT}"

packages=(mono-devel tesseract-ocr tesseract-ocr-chi-sim tesseract-ocr-eng poppler-utils python3-aiosmtpd openssl ca-certificates fonts-dejavu-core)
missing=()
for p in "${packages[@]}"; do dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p"); done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

dotnet build AIScanner.slnx -nologo -v q

if ! (exec 3<>"/dev/tcp/127.0.0.1/$OCR_STUB_PORT") 2>/dev/null; then
    /usr/bin/python3 stubs/ocr/server.py "$OCR_STUB_PORT" >>/tmp/ocr-stub.log 2>&1 &
    for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$OCR_STUB_PORT") 2>/dev/null && break; sleep 0.2; done
fi
bash stubs/mail/start.sh "$MAIL_STUB_PORT" >/dev/null

case "${1:-}" in
    test)
        dotnet test tests/Tests.csproj -nologo | tee /tmp/aiscanner-test.log
        sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' /tmp/aiscanner-test.log
        ;;
    start)
        cd out
        mono ConsoleAppNoWindowTest.exe
        sleep 1
        while pgrep -f "AIScanner2.0.exe" >/dev/null; do sleep 0.5; done
        ;;
    *)
        echo "usage: ./run.sh test | ./run.sh start [< actions.txt]" >&2
        exit 2
        ;;
esac
