#!/bin/bash
# Starts LiveViewViewer: the data-provider stand-in, fastcgi-mono-server4 on the site folder and
# nginx in front of it, all on 127.0.0.1, and stops all three when it is stopped (Ctrl-C or TERM).
# Usage: ./start.sh [PORT [SITE [DEVICEFILE]]]
#   PORT        nginx port (default 8080); FastCGI listens on PORT+1
#   SITE        site folder (default src/); the data provider reads its Web.config settings
#   DEVICEFILE  the data provider's device file (default stubs/DataProvider/bin/devices.txt)
# Build first: dotnet build LiveViewViewer.slnx
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${1:-8080}
SITE=$(cd "${2:-$ROOT/src}" && pwd)
DEVICEFILE=${3:-$ROOT/stubs/DataProvider/bin/devices.txt}
FASTCGI_PORT=$((PORT + 1))
RUN=$ROOT/run/$PORT
mkdir -p "$RUN"

trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

mono "$ROOT/stubs/DataProvider/bin/DataProvider.exe" "$SITE/Web.config" "$DEVICEFILE" > "$RUN/dataprovider.log" 2>&1 &
(cd "$SITE" && exec fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FASTCGI_PORT) > "$RUN/fastcgi.log" 2>&1 &
sed -e "s|@RUN@|$RUN|g" -e "s|@SITE@|$SITE|g" -e "s|@PORT@|$PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" \
  "$ROOT/nginx.conf" > "$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/nginx.log" 2>&1 &

echo "LiveViewViewer: open http://127.0.0.1:$PORT/ (logs in $RUN)"
wait
