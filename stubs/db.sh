#!/usr/bin/env bash
# Stand-in database: starts PostgreSQL 15, which stands in for the DB2 server, and creates the role
# and database that src/client.exe.config names. Safe to run again.
set -e
command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
sql() { runuser -u postgres -- psql -qtAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'gxreorg'")" = 1 ] || sql "CREATE ROLE gxreorg LOGIN PASSWORD 'gxreorg'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'gxreorg'")" = 1 ] || sql "CREATE DATABASE gxreorg OWNER gxreorg"
