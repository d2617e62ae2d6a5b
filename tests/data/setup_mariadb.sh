#!/bin/bash
# Sets up the Northwind test database on the local MariaDB: starts the server if it is not
# running, creates the database and tables (Jalrelix/DemoData/sql/northwind_schema.sql),
# creates the user named in NWindsSetup's connection string with its password, and loads the
# test rows (tests/data/northwind_rows.sql). Safe to run again: it leaves the same state.
# Needs root (MariaDB's root connects through the Unix socket).
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
MAIN="$(cd "$HERE/../.." && pwd)"
SCHEMA="$MAIN/Jalrelix/DemoData/sql/northwind_schema.sql"
ROWS="$HERE/northwind_rows.sql"
SETUP_CS="$MAIN/Jalrelix/DemoData/NWindsSetup.cs"

# The connection string as NWindsSetup has it, e.g.
# Data Source=localhost;Initial Catalog=Northwind;User ID=sa;Password=<password>;
CONNECTION_STRING="$(sed -n 's/.*string connectionString = "\([^"]*\)".*/\1/p' "$SETUP_CS" | head -n 1)"
if [ -z "$CONNECTION_STRING" ]; then
    echo "setup_mariadb.sh: no connection string found in $SETUP_CS" >&2
    exit 1
fi

# Value of one keyword of the connection string (keywords compared case-insensitively).
cs_value() {
    echo "$CONNECTION_STRING" | tr ';' '\n' | awk -F= -v key="$1" '
        { k = $1; gsub(/^ +| +$/, "", k) }
        tolower(k) == tolower(key) { sub(/^[^=]*=/, ""); print; exit }'
}
DB_NAME="$(cs_value 'Initial Catalog')"
DB_USER="$(cs_value 'User ID')"
DB_PASSWORD="$(cs_value 'Password')"

# SQL string literal: single quotes and backslashes doubled.
sql_quote() {
    printf "'%s'" "$(printf '%s' "$1" | sed -e "s/\\\\/\\\\\\\\/g" -e "s/'/''/g")"
}

# Start MariaDB unless it answers already.
if ! mysqladmin -uroot ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
    for _ in $(seq 1 50); do
        mysqladmin -uroot ping >/dev/null 2>&1 && break
        sleep 0.2
    done
fi
mysqladmin -uroot ping >/dev/null

# Database and tables.
mysql -uroot < "$SCHEMA"

# The user, for TCP connections to localhost (MySqlConnector) and for the socket.
USER_SQL=""
for HOST in localhost 127.0.0.1 ::1; do
    ACCOUNT="$(sql_quote "$DB_USER")@$(sql_quote "$HOST")"
    USER_SQL+="CREATE USER IF NOT EXISTS $ACCOUNT IDENTIFIED BY $(sql_quote "$DB_PASSWORD");
ALTER USER $ACCOUNT IDENTIFIED BY $(sql_quote "$DB_PASSWORD");
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO $ACCOUNT;
"
done
mysql -uroot <<< "$USER_SQL FLUSH PRIVILEGES;"

# Test rows (the file empties the tables first).
mysql -uroot < "$ROWS"

echo "MariaDB: database $DB_NAME ready, user $DB_USER"
