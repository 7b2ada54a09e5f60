#!/usr/bin/env bash
# Stops what scripts/start.sh started (MariaDB too, unless --services-only).
run=${BACKEND_RUN:-/tmp/backend-run}
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
for p in compiler fastcgi; do
  # Waits for it to end, so a start right after can bind its port again.
  [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null && tail --pid="$(cat "$run/$p.pid")" -f /dev/null
  rm -f "$run/$p.pid"
done
if [ "${1:-}" != "--services-only" ]; then
  mariadb-admin --socket="${BACKEND_DB_DIR:-/tmp/backend-mariadb}/mysqld.sock" -uroot shutdown 2>/dev/null
fi
true
