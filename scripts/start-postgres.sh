#!/usr/bin/env bash
# Starts the local PostgreSQL cluster (Debian's postgresql package) as the postgres user and makes sure
# the role that appsettings.json and the tests name exists. Listens on localhost only.
set -euo pipefail
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
pg_ctlcluster "$ver" main status >/dev/null 2>&1 || pg_ctlcluster "$ver" main start
for _ in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
su postgres -c "psql -q -tAc \"SELECT 1 FROM pg_roles WHERE rolname='valmerex'\"" | grep -q 1 ||
  su postgres -c "psql -q -c \"CREATE ROLE valmerex LOGIN CREATEDB PASSWORD 'valmerex'\""
# The application database; the server's bootstrapper creates the schema in it but refuses to
# create or migrate a system database.
su postgres -c "psql -q -tAc \"SELECT 1 FROM pg_database WHERE datname='valmerex'\"" | grep -q 1 ||
  su postgres -c "psql -q -c \"CREATE DATABASE valmerex OWNER valmerex\""
