#!/usr/bin/env bash
# Starts the local PostgreSQL when it is not running (it refuses root, so the cluster runs as the
# postgres user) and gives the postgres user the password that host/appsettings.json names.
set -euo pipefail
if ! command -v pg_lsclusters >/dev/null; then
  apt-get update && apt-get install -y postgresql
fi
version=$(ls /etc/postgresql 2>/dev/null | sort -V | tail -1)
if [ -z "$version" ]; then
  version=$(ls /usr/lib/postgresql | sort -V | tail -1)
  pg_createcluster "$version" main
fi
if ! pg_lsclusters -h | awk '$1 == "'"$version"'" && $2 == "main" && $4 == "online"' | grep -q .; then
  pg_ctlcluster "$version" main start
fi
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""
