#!/bin/bash
# Sets up the MariaDB database that stands in for SQL Server: starts the server if it isn't
# running, makes database dbo and user obbevo (password obbevo), then loads schema.sql, rows.sql
# and procs/*.sql in that order. Run as root; safe to run again on an existing database.
set -euo pipefail
cd "$(dirname "$0")"

if ! mariadb-admin --silent ping >/dev/null 2>&1; then
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
    if ! service mariadb start >/dev/null 2>&1; then
        # In a container the service may be refused: start the server in the background instead.
        mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
        nohup mysqld_safe --user=mysql >/dev/null 2>&1 &
    fi
    for i in $(seq 60); do
        mariadb-admin --silent ping >/dev/null 2>&1 && break
        sleep 1
    done
    mariadb-admin --silent ping >/dev/null || { echo "MariaDB did not start" >&2; exit 1; }
fi

mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS dbo;
CREATE USER IF NOT EXISTS 'obbevo'@'127.0.0.1' IDENTIFIED BY 'obbevo';
CREATE USER IF NOT EXISTS 'obbevo'@'localhost' IDENTIFIED BY 'obbevo';
GRANT ALL ON dbo.* TO 'obbevo'@'127.0.0.1';
GRANT ALL ON dbo.* TO 'obbevo'@'localhost';
SQL

for f in schema.sql rows.sql procs/*.sql; do
    [ -f "$f" ] || continue
    mariadb dbo < "$f" || { echo "failed loading db/$f" >&2; exit 1; }
done
echo "database dbo ready"
