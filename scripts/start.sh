#!/usr/bin/env bash
# Starts the site and the services it runs on, all on 127.0.0.1, and stays in the foreground until stopped:
# the SQL Server stand-in, the vendor-platform stand-in, the mail server (aiosmtpd), the Mono fastcgi server
# and nginx in front of it. Every folder and port can be set from the environment (the tests do so).
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
WEB=${WEB:-$root/web}
DATA=${DATA:-$root/data}
RUN=${RUN:-$DATA/run}
SITE_PORT=${SITE_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SQL_PORT=${SQL_PORT:-1433}
PLATFORM_PORT=${PLATFORM_PORT:-8090}
SMTP_PORT=${SMTP_PORT:-25}
[ -f "$root/web/bin/gzcc.dll" ] && [ -f "$root/stubs/SqlServer/bin/SqlServer.dll" ] || "$root/scripts/build.sh"
mkdir -p "$RUN" "$DATA/sql" "$DATA/platform" "$WEB/temp" "$WEB/go/temp" "$WEB/go/dbbak"
# filebak writes to dbbak under the site root (Server.MapPath("") is the root under Mono, go/ on IIS),
# databak and clearbak use go/dbbak: the root's dbbak is made a link to go/dbbak, taking over what an earlier start left in it
if [ ! -L "$WEB/dbbak" ]; then
  if [ -d "$WEB/dbbak" ]; then find "$WEB/dbbak" -maxdepth 1 -type f -exec mv -f {} "$WEB/go/dbbak/" \; ; rm -rf "$WEB/dbbak"; fi
  ln -s go/dbbak "$WEB/dbbak"
fi
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

dotnet "$root/stubs/SqlServer/bin/SqlServer.dll" "$SQL_PORT" "$DATA/sql" > "$RUN/sql.log" 2>&1 &
python3 "$root/stubs/platform/platform.py" "$PLATFORM_PORT" "$DATA/platform" > "$RUN/platform.log" 2>&1 &
/usr/bin/python3 -u -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" > "$RUN/mail.log" 2>&1 &
MONO_IOMAP=all MONO_MANAGED_WATCHER=1 fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
cat > "$RUN/nginx.conf" <<CONF
user root;
worker_processes 1;
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $WEB;
    location / {
      index default.aspx;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 300;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf" &
echo "site: http://127.0.0.1:$SITE_PORT/go/default.aspx"
wait
