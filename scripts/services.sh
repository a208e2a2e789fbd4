#!/usr/bin/env bash
# Installs (when missing) and starts the servers the back end needs on this machine:
# MariaDB (business data), PostgreSQL (CAP's message store) and Redis (CAP's transport and the cache),
# then creates the databases and users named in src/appsettings.json. Safe to run again.
set -euo pipefail
need=()
command -v mariadbd >/dev/null 2>&1 || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || need+=(postgresql)
command -v redis-server >/dev/null 2>&1 || need+=(redis-server)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
pg_lsclusters -h 2>/dev/null | grep -q online || service postgresql start >/dev/null
redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes --bind 127.0.0.1 --port 6379 --save "" --dir /tmp >/dev/null

for i in $(seq 1 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
mariadb -e "CREATE DATABASE IF NOT EXISTS earthwork CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'earthwork'@'localhost' IDENTIFIED BY 'earthwork';
CREATE USER IF NOT EXISTS 'earthwork'@'127.0.0.1' IDENTIFIED BY 'earthwork';
GRANT ALL ON earthwork.* TO 'earthwork'@'localhost';
GRANT ALL ON earthwork.* TO 'earthwork'@'127.0.0.1';
GRANT ALL ON \`earthwork\_%\`.* TO 'earthwork'@'localhost';
GRANT ALL ON \`earthwork\_%\`.* TO 'earthwork'@'127.0.0.1';"

for i in $(seq 1 30); do su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='earthwork'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE USER earthwork WITH PASSWORD 'earthwork' CREATEDB;\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='earthwork_cap'\"" | grep -q 1 \
  || su postgres -c "createdb -O earthwork earthwork_cap"

for i in $(seq 1 30); do redis-cli ping >/dev/null 2>&1 && break; sleep 1; done
echo "MariaDB, PostgreSQL and Redis are running."
