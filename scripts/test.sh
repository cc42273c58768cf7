#!/usr/bin/env bash
# Starts PostgreSQL when it is not running, then builds and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh
dotnet test Cyriren.Mdm.slnx
