#!/usr/bin/env bash
# The site's one entry point.
#   ./run.sh start   install what is missing, make the database if it is missing, build, serve http://127.0.0.1:8080/ in the foreground
#   ./run.sh test    install what is missing, make a fresh database, build, start the site, run the tests, stop all it started
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/.run
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9080}
mkdir -p "$RUN"

install() {
  local pkgs="mono-complete mono-fastcgi-server4 nginx-light libmono-microsoft-web-infrastructure1.0-cil postgresql"
  if ! dpkg -s $pkgs >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $pkgs
  fi
}

psql_admin() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }

database() {  # $1 = fresh: drop and make again; else make only if missing
  pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main
  pg_lsclusters -h | grep -q '^15 *main.*online' || pg_ctlcluster 15 main start
  psql_admin -tc "SELECT 1 FROM pg_roles WHERE rolname = 'itsm'" | grep -q 1 \
    || psql_admin -c "CREATE ROLE itsm LOGIN PASSWORD 'itsm'"
  if [ "${1:-}" = fresh ]; then psql_admin -c "DROP DATABASE IF EXISTS itsm"; fi
  if ! psql_admin -tc "SELECT 1 FROM pg_database WHERE datname = 'itsm'" | grep -q 1; then
    psql_admin -c "CREATE DATABASE itsm OWNER itsm"
    for f in stubs/erp-hr.sql src/App_Data/schema.sql; do
      PGPASSWORD=itsm psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U itsm -d itsm -f "$f"
    done
  fi
}

build() { dotnet build src/ITSM.csproj -nologo -v q; }

nginx_conf() {
  cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
  include /etc/nginx/mime.types;
  access_log off;
  client_max_body_size 20m;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT/src;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
}

start_fcgi() {
  fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
}

stop_all() {
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  [ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
  rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"
}

case "${1:-}" in
  start)
    install; database; build; nginx_conf; start_fcgi
    trap stop_all EXIT
    echo "ITSM at http://127.0.0.1:$PORT/"
    nginx -c "$RUN/nginx.conf" -g 'daemon off;'
    ;;
  test)
    install; database fresh; build; nginx_conf; start_fcgi
    trap stop_all EXIT
    nginx -c "$RUN/nginx.conf"
    for i in $(seq 1 120); do
      curl -s -o /dev/null "http://127.0.0.1:$PORT/login" && break
      sleep 1
    done
    status=0
    ITSM_URL="http://127.0.0.1:$PORT/" ITSM_ROOT="$ROOT" dotnet test tests/ITSM.Tests -nologo 2>&1 | tee "$RUN/test.log" || status=$?
    sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$RUN/test.log"
    exit $status
    ;;
  *) echo "usage: $0 start|test" >&2; exit 2 ;;
esac
