#!/usr/bin/env bash
# Creates the game's databases (minigolf, and minigolf_test for the tests) and their user on the local MariaDB.
set -euo pipefail
for db in minigolf minigolf_test; do
  mariadb -e "CREATE DATABASE IF NOT EXISTS $db; CREATE USER IF NOT EXISTS 'minigolf'@'localhost' IDENTIFIED BY 'minigolf'; CREATE USER IF NOT EXISTS 'minigolf'@'127.0.0.1' IDENTIFIED BY 'minigolf'; GRANT ALL ON $db.* TO 'minigolf'@'localhost'; GRANT ALL ON $db.* TO 'minigolf'@'127.0.0.1';"
  mariadb "$db" < "$(dirname "$0")/schema.sql"
done
