#!/usr/bin/env bash
# Starts the web application of this folder: fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on
# 127.0.0.1:8089 in front of it, after building it. Waits until
# /Service.asmx answers 200 and prints its URL. Running it again while the app is up does nothing.
# Run files and logs go to .run/ in this folder; stop.sh stops both servers.
set -u
APP=$(cd "$(dirname "$0")" && pwd)
# The Reporting Services stand-in, served beside the app as /ReportServer.
RS=$(cd "$APP/../stubs/ReportServer" && pwd)
RUN=$APP/.run
PORT=${PORT:-8089}
FCGI_PORT=${FCGI_PORT:-9000}
URL=http://127.0.0.1:$PORT/Service.asmx
TIMEOUT=${START_TIMEOUT:-120}

status() { curl -s -o /dev/null -w '%{http_code}' "$URL" 2>/dev/null; }
alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

if alive "$RUN/fastcgi.pid" && alive "$RUN/nginx.pid" && [ "$(status)" = 200 ]; then
  echo "$URL"
  exit 0
fi
# A half-started or stale run is stopped before starting again.
"$APP/stop.sh" >/dev/null 2>&1

dotnet build "$APP/Jalrelix.Web.csproj" -nologo -v q > /dev/null &&
  dotnet build "$RS/ReportServer.csproj" -nologo -v q > /dev/null ||
  { echo "start.sh: the build failed; see: cd $APP && dotnet build" >&2; exit 1; }

mkdir -p "$RUN"
# The worker runs as the user who starts it, so it can write request bodies under $RUN wherever
# the checkout lies.
cat > "$RUN/nginx.conf" <<CONF
user $(id -un) $(id -gn);
daemon off;
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 64; }
http {
  access_log $RUN/access.log;
  client_body_temp_path $RUN/body; fastcgi_temp_path $RUN/fcgi;
  proxy_temp_path $RUN/proxy; uwsgi_temp_path $RUN/uwsgi; scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $APP;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF

# NLIConfig builds its paths with backslashes: MONO_IOMAP=all maps them.
MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$APP",/ReportServer:"$RS" /socket=tcp:127.0.0.1:$FCGI_PORT \
  < /dev/null > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
setsid nginx -c "$RUN/nginx.conf" -p "$RUN/" < /dev/null > "$RUN/nginx.log" 2>&1 &
echo $! > "$RUN/nginx.pid"

# nginx answers 502 until fastcgi listens: wait for a 200 from the application itself.
for ((i = 0; i < TIMEOUT * 5; i++)); do
  if [ "$(status)" = 200 ]; then
    echo "$URL"
    exit 0
  fi
  if ! alive "$RUN/fastcgi.pid" || ! alive "$RUN/nginx.pid"; then
    break
  fi
  sleep 0.2
done
echo "start.sh: $URL did not answer 200 (last: $(status)); logs in $RUN" >&2
tail -n 20 "$RUN/fastcgi.log" "$RUN/error.log" >&2 2>/dev/null
"$APP/stop.sh" >/dev/null 2>&1
exit 1
