#!/usr/bin/env bash
# Starts the program (README, "Start"): MariaDB with the schema and data, the CompilerService
# stand-in, the example web application, the dashboard stand-in and examples/Producer in Mono's
# FastCGI server, and nginx in front of it, all on 127.0.0.1; then prints the URLs. Logs and
# pids go to $BACKEND_RUN (/tmp/backend-run).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${BACKEND_RUN:-/tmp/backend-run}
port=${BACKEND_HTTP_PORT:-8080}
fcgi=${BACKEND_FCGI_PORT:-9000}
mkdir -p "$run/eventlog" /tmp/backend-cache
bash "$root/scripts/mariadb.sh"
[ -f "$root/examples/WebApp/bin/BridaNia.HubEdition.RuntimePlatform.dll" ] || dotnet build "$root/Backend.slnx" >"$run/build.log"
"$root/scripts/stop.sh" --services-only 2>/dev/null || true

(cd "$root/stubs/CompilerService/bin/Debug/net48" && exec mono CompilerService.exe) >"$run/compiler.log" 2>&1 &
echo $! >"$run/compiler.pid"

export MONO_EVENTLOG_TYPE="local:$run/eventlog" MONO_IOMAP=all
fastcgi-mono-server4 --applications=/:"$root/examples/WebApp",/dashboard:"$root/stubs/Dashboard",/Producer:"$root/examples/Producer" --socket=tcp:127.0.0.1:$fcgi \
  --logfile="$run/fastcgi.log" --loglevels=Standard >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"

sed -e "s#@RUN@#$run#g" -e "s#@PORT@#$port#g" -e "s#@FCGI@#$fcgi#g" "$root/scripts/nginx.conf" >"$run/nginx.conf"
nginx -c "$run/nginx.conf"

for _ in $(seq 60); do
  [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/")" != 502 ] && break
  sleep 1
done
echo "Back end: http://127.0.0.1:$port/Default.aspx"
echo "Dashboard stand-in: http://127.0.0.1:$port/dashboard/Default.aspx"
