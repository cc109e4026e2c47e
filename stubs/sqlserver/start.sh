#!/usr/bin/env bash
# Stand-in for SQL Server: starts MariaDB (its own data folder) and the TDS stand-in in front of it,
# and waits until both answer. The SQL login (SA_LOGIN / SA_PASSWORD) is made a MariaDB user.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${MARIADB_DATA:-/tmp/hisclinic-mariadb}
port=${MARIADB_PORT:-3306}
tds=${TDS_PORT:-1433}
login=${SA_LOGIN:-sa}
password=${SA_PASSWORD:-sa123456}
sock="$data/mysqld.sock"
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=socket >/dev/null
  fi
  (mariadbd --user=root --datadir="$data" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
     --pid-file="$data/mysqld.pid" --character-set-server=utf8mb4 --log-error="$data/error.log" >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break; sleep 0.5; done
fi
mariadb --socket="$sock" -u root <<SQL
CREATE USER IF NOT EXISTS '$login'@'127.0.0.1' IDENTIFIED BY '$password';
CREATE USER IF NOT EXISTS '$login'@'localhost' IDENTIFIED BY '$password';
GRANT ALL PRIVILEGES ON *.* TO '$login'@'127.0.0.1' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO '$login'@'localhost' WITH GRANT OPTION;
SQL
if ! (exec 3<>"/dev/tcp/127.0.0.1/$tds") 2>/dev/null; then
  (MARIADB_PORT=$port TDS_PORT=$tds setsid /usr/bin/python3 "$here/tds_server.py" >"$data/tds.log" 2>&1 &)
  for _ in $(seq 40); do (exec 3<>"/dev/tcp/127.0.0.1/$tds") 2>/dev/null && break; sleep 0.25; done
fi
echo "SQL Server stand-in on 127.0.0.1,$tds (MariaDB on $port)"
