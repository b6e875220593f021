#!/usr/bin/env bash
# Starts SiteBuilder on this machine: builds, creates the database from the schema and the demo data
# when it is absent, starts the SMS gateway stand-in that web.config points at, and serves web/ on
# 127.0.0.1:PORT with nginx in front of Debian's fastcgi-mono-server4 (MONO_IOMAP=all).
# Runs until Ctrl-C; "./start.sh stop" stops what a running start left.
#   ./start.sh [--port 8080] [--root DIR] [--no-build]      DIR holds web/ and data/ (default: here)
#   ./start.sh stop [--root DIR]
set -euo pipefail
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
root=$here port=8080 build=1 action=start
while [ $# -gt 0 ]; do
  case "$1" in
    stop) action=stop ;;
    --port) port=$2; shift ;;
    --root) root=$(cd "$2" && pwd); shift ;;
    --no-build) build=0 ;;
    *) echo "usage: $0 [stop] [--port N] [--root DIR] [--no-build]" >&2; exit 2 ;;
  esac
  shift
done
run=$root/run
stop_all() {
  for f in "$run"/*.pid; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}
if [ $action = stop ]; then stop_all; exit 0; fi
mkdir -p "$run" "$root/data"
if [ $build = 1 ]; then dotnet build "$here/SiteBuilder.sln" -v q -nologo; fi

db=$root/data/SiteBuilder.db
if [ ! -f "$db" ]; then
  sqlite3 "$db" < "$root/web/ReStoreDemoData/schema.sql"
  iconv -f gb2312 -t utf-8 "$root/web/ReStoreDemoData/AutowebDemo.config" | sqlite3 "$db"
fi
[ -d "$root/web/comdata/1000" ] || cp -r "$root/web/comdata/999" "$root/web/comdata/1000"

trap 'stop_all' EXIT
trap 'exit 0' INT TERM
# the SMS gateway stand-in, on the port of web.config's SmsApiUrl, for the demo site's account
sms_port=$(sed -n 's|.*key="SmsApiUrl" value="http://127.0.0.1:\([0-9]*\)/.*|\1|p' "$root/web/web.config")
mono "$here/stubs/SmsGateway/bin/Debug/net48/SmsGateway.exe" --port "$sms_port" --user demo --password demo888 \
  --balance 100 --record "$run/sms-sent.txt" > "$run/sms.log" 2>&1 &
echo $! > "$run/sms.pid"

# no file-change watching: the export copies the site (web.config included) into web/export/, which
# would otherwise restart the application in the middle of the export
MONO_IOMAP=all MONO_MANAGED_WATCHER=disabled fastcgi-mono-server4 /applications=/:"$root/web/" /socket=tcp:127.0.0.1:$((port + 1)) \
  /logfile="$run/fastcgi.log" > "$run/fastcgi.out" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<NGINX
daemon off;
user $(id -un) $(id -gn);
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  include /etc/nginx/mime.types;
  access_log $run/nginx-access.log;
  client_body_temp_path $run/tmp-body;
  fastcgi_temp_path $run/tmp-fastcgi;
  proxy_temp_path $run/tmp-proxy;
  uwsgi_temp_path $run/tmp-uwsgi;
  scgi_temp_path $run/tmp-scgi;
  server {
    listen 127.0.0.1:$port;
    root $root/web;
    location ~* \.(css|gif|jpg|png|js|swf|zip)\$ { }
    location / {
      fastcgi_pass 127.0.0.1:$((port + 1));
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
NGINX
nginx -c "$run/nginx.conf" &
echo $! > "$run/nginx-main.pid"
echo "SiteBuilder: http://127.0.0.1:$port/home/index.aspx  (admin: /admin/login.aspx, logs in $run)"
wait
