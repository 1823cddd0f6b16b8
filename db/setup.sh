#!/usr/bin/env bash
# Starts MariaDB on this machine when it is not running, then (re)creates the database (`gameserver`, or the
# name in GAMESERVER_DB), the user `gameserver`, and loads every db/*.sql into it in file-name order.
# Needs: root, and Debian's mariadb-server package (apt-get install -y mariadb-server).
set -euo pipefail

DB_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
CNF=/etc/mysql/mariadb.conf.d/99-gameserver.cnf
DATADIR=/var/lib/mysql
RUNDIR=/run/mysqld
LOG=/var/log/mysql/gameserver-mariadb.log
DB="${GAMESERVER_DB:-gameserver}"

ROOT=(mariadb --protocol=socket -uroot --default-character-set=utf8mb4)

server_up() { mariadb-admin --protocol=socket -uroot ping >/dev/null 2>&1; }
settings_ok() {
    [ "$("${ROOT[@]}" -N -B -e "select concat(@@lower_case_table_names, '|', @@sql_mode, '|', @@port)" 2>/dev/null)" = "1||3306" ]
}

# Server settings, read by mariadbd and mariadb-install-db (written before the data dir is initialised).
WANT_CNF="[mysqld]
bind-address = 127.0.0.1
port = 3306
lower_case_table_names = 1
sql_mode = ''
character-set-server = utf8mb4
collation-server = utf8mb4_general_ci"
if [ ! -f "$CNF" ] || [ "$(cat "$CNF")" != "$WANT_CNF" ]; then
    printf '%s\n' "$WANT_CNF" > "$CNF"
fi

if server_up && ! settings_ok; then
    echo "MariaDB runs with other settings: restarting it"
    mariadb-admin --protocol=socket -uroot shutdown
    for _ in $(seq 1 60); do server_up || break; sleep 1; done
fi

if ! server_up; then
    if [ ! -d "$DATADIR/mysql" ]; then
        echo "Initialising $DATADIR"
        mariadb-install-db --user=mysql --datadir="$DATADIR" --auth-root-authentication-method=socket \
            --skip-test-db >/dev/null
    fi
    mkdir -p "$RUNDIR" "$(dirname "$LOG")"
    chown mysql:mysql "$RUNDIR" "$(dirname "$LOG")"
    echo "Starting MariaDB"
    setsid mariadbd --user=mysql --datadir="$DATADIR" >>"$LOG" 2>&1 < /dev/null &
    for _ in $(seq 1 60); do server_up && break; sleep 1; done
    if ! server_up; then
        echo "MariaDB did not start; last lines of $LOG:" >&2
        tail -n 20 "$LOG" >&2
        exit 1
    fi
fi
settings_ok || { echo "MariaDB settings are not the ones in $CNF" >&2; exit 1; }

"${ROOT[@]}" <<SQL
DROP DATABASE IF EXISTS \`$DB\`;
CREATE DATABASE \`$DB\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'gameserver'@'localhost' IDENTIFIED BY 'gameserver';
CREATE USER IF NOT EXISTS 'gameserver'@'127.0.0.1' IDENTIFIED BY 'gameserver';
ALTER USER 'gameserver'@'localhost' IDENTIFIED BY 'gameserver';
ALTER USER 'gameserver'@'127.0.0.1' IDENTIFIED BY 'gameserver';
GRANT ALL PRIVILEGES ON \`$DB\`.* TO 'gameserver'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB\`.* TO 'gameserver'@'127.0.0.1';
SQL

shopt -s nullglob
export LC_ALL=C
for f in "$DB_DIR"/*.sql; do
    "${ROOT[@]}" "$DB" < "$f" || { echo "Loading $(basename "$f") failed" >&2; exit 1; }
done
"${ROOT[@]}" < "$DB_DIR/../stubs/SignIn/signin.sql" || { echo "Loading stubs/SignIn/signin.sql failed" >&2; exit 1; }
echo "Database $DB is ready"
