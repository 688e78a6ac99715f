#!/usr/bin/env bash
# Starts the local database cluster used by the forums module (127.0.0.1:5433), creates the
# "forums" database if missing and applies the schema. Does nothing to a cluster already running.
set -euo pipefail

PGBIN=/usr/lib/postgresql/15/bin
PGDATA="${FORUMS_PGDATA:-/var/tmp/forums-pgdata}"
PORT=5433
SCHEMA="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)/src/Data/Schema.sql"

if [ ! -x "$PGBIN/pg_ctl" ]; then
	echo "No database server in $PGBIN (apt-get install postgresql)" >&2
	exit 1
fi

as_postgres() {
	if [ "$(id -u)" -eq 0 ]; then
		runuser -u postgres -- "$@"
	else
		"$@"
	fi
}

if [ ! -s "$PGDATA/PG_VERSION" ]; then
	mkdir -p "$PGDATA"
	if [ "$(id -u)" -eq 0 ]; then
		chown postgres:postgres "$PGDATA"
	fi
	chmod 700 "$PGDATA"
	as_postgres "$PGBIN/initdb" -D "$PGDATA" -U postgres --auth=trust -E UTF8 >/dev/null
fi

if ! as_postgres "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
	as_postgres "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w \
		-o "-c listen_addresses=127.0.0.1 -p $PORT -k /tmp" start >/dev/null
fi

PSQL=("$PGBIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -v ON_ERROR_STOP=1 -q)
if [ "$("${PSQL[@]}" -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'forums'")" != "1" ]; then
	"${PSQL[@]}" -d postgres -c "CREATE DATABASE forums"
fi
PGOPTIONS="-c client_min_messages=warning" "${PSQL[@]}" -d forums -f "$SCHEMA"
echo "Database ready on 127.0.0.1:$PORT (database forums)"
