#!/usr/bin/env bash
# Stand-in database server for the provider's tests and example: a PostgreSQL server of this
# project's own on 127.0.0.1 (and 127.0.0.2, for multi-address strings) port 5138, with the
# database SYSTEM, a login role and the catalog of catalog.sql. Idempotent: run it as often as
# you like. Needs root (it installs Debian's postgresql and libpq-dev when missing).
set -eu
here=$(cd "$(dirname "$0")" && pwd)
PORT=5138
DATA=/var/tmp/dalvizo-pg
ROLE=dalvizo
PASS=Dalvizo_1

if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || [ ! -f /usr/include/postgresql/libpq-fe.h ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql libpq-dev make gcc >/dev/null
fi
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
as_pg() { runuser -u postgres -- "$@"; }

if [ ! -f "$DATA/PG_VERSION" ]; then
    mkdir -p "$DATA" && chown postgres: "$DATA"
    as_pg "$BIN/initdb" -D "$DATA" -E UTF8 --locale=C -A trust -U postgres >/dev/null
    cat >> "$DATA/postgresql.conf" <<CONF
listen_addresses = '127.0.0.1,127.0.0.2'
port = $PORT
unix_socket_directories = '$DATA'
max_connections = 200
CONF
    cat > "$DATA/pg_hba.conf" <<HBA
local all postgres trust
host all all 127.0.0.0/8 scram-sha-256
HBA
fi
# A pid file left by a server that no longer runs (the machine stopped under it) may name a
# process that now stands under that number, and would keep the server from being started.
pid=$(head -1 "$DATA/postmaster.pid" 2>/dev/null || true)
if [ -n "$pid" ] && ! tr '\0' ' ' < "/proc/$pid/cmdline" 2>/dev/null | grep -qF -- "-D $DATA"; then
    rm -f "$DATA/postmaster.pid" "$DATA/.s.PGSQL.$PORT" "$DATA/.s.PGSQL.$PORT.lock"
fi
if ! as_pg "$BIN/pg_ctl" -D "$DATA" status >/dev/null 2>&1; then
    as_pg "$BIN/pg_ctl" -D "$DATA" -l "$DATA/server.log" -w start >/dev/null
fi
psql_su() { as_pg "$BIN/psql" -h "$DATA" -p $PORT -U postgres -v ON_ERROR_STOP=1 -qAt "$@"; }
if [ -z "$(psql_su -d postgres -c "SELECT 1 FROM pg_roles WHERE rolname = '$ROLE'")" ]; then
    psql_su -d postgres -c "CREATE ROLE $ROLE LOGIN CREATEDB PASSWORD '$PASS'"
fi
if [ -z "$(psql_su -d postgres -c "SELECT 1 FROM pg_database WHERE datname = 'SYSTEM'")" ]; then
    psql_su -d postgres -c "CREATE DATABASE \"SYSTEM\" OWNER $ROLE"
fi
psql_su -d postgres -c "ALTER ROLE $ROLE SET search_path = \"\$user\", public, xgsys"
# The catalog goes into every database and into template1, which the databases made later copy.
# The file is read by this script's user, not by postgres, who may not reach the checkout.
for db in $(psql_su -d postgres -c "SELECT datname FROM pg_database WHERE datallowconn"); do
    psql_su -d "$db" < "$here/catalog.sql"
done
echo "stand-in server up: IP=127.0.0.1;PORT=$PORT;DB=SYSTEM;USER=$ROLE;PWD=$PASS"
