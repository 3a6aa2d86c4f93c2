#!/usr/bin/env bash
# Builds everything and runs every test, starting what the tests need. Run from the repository
# root: ./test.sh
set -euo pipefail
cd "$(dirname "$0")"

# CUPS with a PDF printer "PDF" (PDFs land in ~/PDF) and libgdiplus, for the client's printer
# commands; installed from Debian's packages when missing.
if ! command -v cupsd >/dev/null || [ ! -e /usr/lib/libgdiplus.so ] || [ ! -e /usr/lib/cups/backend/cups-pdf ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends libgdiplus cups printer-driver-cups-pdf
fi
cupsd_pid=""
# lpstat -r exits 0 either way; its text tells whether the scheduler runs.
cups_up() { [[ "$(lpstat -r 2>/dev/null)" == *"is running"* ]]; }
if ! cups_up; then
  /usr/sbin/cupsd -f &
  cupsd_pid=$!
  for _ in $(seq 50); do cups_up && break; sleep 0.2; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd

# Azurite (blob storage for Renbevia.Shared) and the htmx scripts, from the npm registry.
[ -x node_modules/.bin/azurite-blob ] && [ -f node_modules/htmx-ext-ws/ws.js ] || npm ci --no-audit --no-fund
azurite_dir=$(mktemp -d)
node_modules/.bin/azurite-blob --silent --location "$azurite_dir" --blobHost 127.0.0.1 --blobPort 10000 \
  --skipApiVersionCheck --disableTelemetry &
azurite_pid=$!
trap 'kill $azurite_pid $cupsd_pid 2>/dev/null || true; rm -rf "$azurite_dir"' EXIT

dotnet build TalneRia.slnx
set +e
dotnet test TalneRia.slnx --no-build 2>&1 | tee /tmp/talneria-test.log
status=${PIPESTATUS[0]}
set -e
# One closing line for the whole run: "N passed, N failed".
awk '/Failed: *[0-9]+, Passed: *[0-9]+/ { gsub(/,/, ""); for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' /tmp/talneria-test.log
exit $status
