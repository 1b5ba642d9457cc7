#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it on this machine, and
# creates the database (first argument, default zenbero) with the user zenbero, loading schema.sql.
# Then: export ZENBERO_DB="server=localhost;Port=3306;database=zenbero;User Id=zenbero;Password=zenbero;charset=utf8"
set -euo pipefail
db="${1:-zenbero}"
here="$(cd "$(dirname "$0")" && pwd)"

if ! command -v mariadbd >/dev/null && ! command -v mysqld >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld 2>/dev/null || true
    (mariadbd-safe --event-scheduler=ON >/dev/null 2>&1 &) || (mysqld_safe --event-scheduler=ON >/dev/null 2>&1 &)
    for _ in $(seq 60); do
        mariadb-admin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
fi

mariadb -u root <<SQL
SET GLOBAL event_scheduler = ON;
CREATE DATABASE IF NOT EXISTS \`$db\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'zenbero'@'localhost' IDENTIFIED BY 'zenbero';
GRANT ALL PRIVILEGES ON \`$db\`.* TO 'zenbero'@'localhost';
SQL
mariadb -u root "$db" < "$here/schema.sql"
echo "MariaDB pronto: database $db"
