#!/usr/bin/env bash
# Starts the example site: builds the module, starts PostgreSQL with the schema (db.sh), then
# fastcgi-mono-server4 and nginx, both bound to 127.0.0.1, and prints the site's URL.
# "start.sh stop" stops the processes that it started, by their process ids.
# PORT (default 8080) and FASTCGI_PORT (default 9080) choose the ports.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
root="$(cd "$here/.." && pwd)"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9080}"
run="${FORUMS_RUN_DIR:-/tmp/forums-example-$PORT}"

stop() {
	for name in nginx fastcgi; do
		if [ -f "$run/$name.pid" ]; then
			kill "$(cat "$run/$name.pid")" 2>/dev/null || true
			rm -f "$run/$name.pid"
		fi
	done
}

if [ "${1:-}" = "stop" ]; then
	stop
	exit 0
fi

stop
mkdir -p "$run"
dotnet build "$root/src/Telerik.Forums.csproj" -nologo -v q >/dev/null
mkdir -p "$here/bin"
cp "$root"/src/bin/Debug/net48/*.dll "$here/bin/"
# The views ship in src/ at the code's default virtual paths; the site serves them from there.
mkdir -p "$here/Sitefinity/Admin"
ln -sfn "$root/src/Sitefinity/ControlTemplates" "$here/Sitefinity/ControlTemplates"
ln -sfn "$root/src/Sitefinity/Admin/ControlTemplates" "$here/Sitefinity/Admin/ControlTemplates"
bash "$here/db.sh" >/dev/null

export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
	/printlog=false >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"

cat >"$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.master.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
	access_log off;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi_temp;
	proxy_temp_path $run/proxy;
	uwsgi_temp_path $run/uwsgi;
	scgi_temp_path $run/scgi;
	server {
		listen 127.0.0.1:$PORT;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
		}
		root $here;
	}
}
CONF
nohup nginx -c "$run/nginx.conf" >"$run/nginx.log" 2>&1 &
echo $! >"$run/nginx.pid"

# Wait until the site answers (the first request compiles it).
for _ in $(seq 1 120); do
	if curl -sf -o /dev/null -m 60 "http://127.0.0.1:$PORT/Login.aspx"; then
		echo "Example site: http://127.0.0.1:$PORT/Forums.aspx"
		exit 0
	fi
	sleep 1
done
echo "The example site did not answer; see $run" >&2
exit 1
