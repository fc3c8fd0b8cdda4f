#!/usr/bin/env bash
# Regenerates the PostgreSQL baseline migration from PostgreSqlSchemaDbContext after a model change
# (the schema is not released yet, so one baseline is kept). Needs the local PostgreSQL.
set -euo pipefail
cd "$(dirname "$0")/.."
export VALMEREX_POSTGRES_CONNECTION="Host=localhost;Database=valmerex_design;Username=valmerex;Password=valmerex"
dotnet tool restore >/dev/null
rm -rf PostgreSqlMigrations/Migrations
dotnet ef migrations add PostgreSqlBaseline --project PostgreSqlMigrations/ValmeRex.Data.PostgreSqlMigrations.csproj \
  --startup-project PostgreSqlMigrations/ValmeRex.Data.PostgreSqlMigrations.csproj --context PostgreSqlSchemaDbContext --output-dir Migrations
