#!/usr/bin/env bash
# Builds everything and runs the tests, with a MariaDB on this machine for the MySQL storage test.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    mariadbd --user=mysql >/tmp/mariadb.log 2>&1 &
    for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS moonlit; CREATE USER IF NOT EXISTS 'moonlit'@'localhost' IDENTIFIED BY 'moonlit';
    GRANT ALL ON moonlit.* TO 'moonlit'@'localhost';"
mariadb moonlit < src/tables_mysql.sql
export MOONLIT_MYSQL="Server=localhost;Database=moonlit;Uid=moonlit;Pwd=moonlit"
dotnet build
dotnet test --no-build
