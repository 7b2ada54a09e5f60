#!/usr/bin/env bash
# Starts the MariaDB server that stands in for the platform's Oracle server (shared/DESIGN.md),
# on 127.0.0.1:${BACKEND_DB_PORT:-3306} with lower_case_table_names=1, unless it already runs;
# then (re)creates the database "backend" with its user backend/backend and loads the platform
# schema and data from the runtime's sql folder.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dir=${BACKEND_DB_DIR:-/tmp/backend-mariadb}
port=${BACKEND_DB_PORT:-3306}
sql="mariadb --socket=$dir/mysqld.sock -uroot"
if ! mariadb-admin --socket="$dir/mysqld.sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$dir/data/mysql" ]; then
    mkdir -p "$dir/data"
    mariadb-install-db --user=root --datadir="$dir/data" --lower-case-table-names=1 >"$dir/install.log" 2>&1
  fi
  mariadbd --user=root --datadir="$dir/data" --socket="$dir/mysqld.sock" --pid-file="$dir/mysqld.pid" \
    --bind-address=127.0.0.1 --port="$port" --lower-case-table-names=1 --skip-log-bin \
    >"$dir/mysqld.log" 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$dir/mysqld.sock" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
$sql <<'SQL'
DROP DATABASE IF EXISTS backend;
CREATE DATABASE backend CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'backend'@'127.0.0.1' IDENTIFIED BY 'backend';
CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
GRANT ALL ON backend.* TO 'backend'@'127.0.0.1';
GRANT ALL ON backend.* TO 'backend'@'localhost';
SQL
for f in SystemCoreObjects.sql SystemData.sql; do
  [ -f "$root/007_BridaNiaHubEditionRuntimePlatfor/sql/$f" ] && $sql backend <"$root/007_BridaNiaHubEditionRuntimePlatfor/sql/$f"
done
echo "MariaDB on 127.0.0.1:$port, database backend (user backend, password backend)"
