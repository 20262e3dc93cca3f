#!/bin/bash
# Starts PostgreSQL 15, creates the database "security" (user and password "security") with the schemas
# of both parts and "security_cax", the image database of MonitorEmailEml's BD_IMG_CAX, and registers
# their ODBC DSNs "SECURITY" and "SECURITY_CAX". Run as root from the repository's root.
set -e
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
su postgres -c "psql -qc \"DROP DATABASE IF EXISTS security\" -c \"DROP DATABASE IF EXISTS security_cax\" -c \"DROP ROLE IF EXISTS security\" -c \"CREATE ROLE security LOGIN PASSWORD 'security'\" -c \"CREATE DATABASE security OWNER security\" -c \"CREATE DATABASE security_cax OWNER security\""
PGPASSWORD=security psql -q -h localhost -U security -d security -v ON_ERROR_STOP=1 -f 001_SyreVia/db/schema.sql -f 002_MonitorEmailEml/db/schema.sql
PGPASSWORD=security psql -q -h localhost -U security -d security_cax -v ON_ERROR_STOP=1 -f 002_MonitorEmailEml/db/schema.sql
odbcinst -i -s -l -r < 001_SyreVia/db/odbc.ini
