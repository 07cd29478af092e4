#!/usr/bin/env bash
# Stand-in database: starts PostgreSQL 15, which stands in for the DB2 server, and creates the role
# and database that src/client.exe.config names. Safe to run again.
set -e
command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
# A pid file left by a server that is gone may name a live process of another program: drop it.
pid=/var/lib/postgresql/15/main/postmaster.pid
if ! pg_isready -q; then
  [ ! -f $pid ] || [ "$(cat /proc/$(head -1 $pid)/comm 2>/dev/null)" = postgres ] || rm -f $pid /var/run/postgresql/.s.PGSQL.5432.lock
  pg_ctlcluster 15 main start
fi
for i in $(seq 30); do pg_isready -q && break; sleep 1; done
sql() { runuser -u postgres -- psql -qtAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'gxreorg'")" = 1 ] || sql "CREATE ROLE gxreorg LOGIN PASSWORD 'gxreorg'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'gxreorg'")" = 1 ] || sql "CREATE DATABASE gxreorg OWNER gxreorg"
