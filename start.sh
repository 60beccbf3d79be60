#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:$PORT (default 8080): nginx in front of fastcgi-mono-server4, and the local
# SMTP server that stands in for a real one, on the port of the site's Web.config (mail it receives goes to
# $RUN/mail.log). Ctrl-C stops all three.
# SITE is the built site folder (default src), RUN the folder for logs, temp files and mail (default run).
set -e
cd "$(dirname "$0")"
SITE=$(realpath "${SITE:-src}"); RUN=$(mkdir -p "${RUN:-run}/tmp" && realpath "${RUN:-run}"); PORT=${PORT:-8080}
[ -f "$SITE/App_Data/Database1.sqlite" ] || sqlite3 "$SITE/App_Data/Database1.sqlite" < "$SITE/App_Data/schema.sql"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
SMTP=$(grep -o 'port="[0-9]*"' "$SITE/Web.config" | tr -dc 0-9)
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:$SMTP >> "$RUN/mail.log" 2>&1 &
TMPDIR="$RUN/tmp" fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$((PORT + 1000)) > "$RUN/mono.log" 2>&1 &
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$PORT;
    location ~* ^/(bin|obj|App_Data)/ { return 404; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $SITE\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$((PORT + 1000));
    }
  }
}
CONF
nginx -p "$RUN" -c "$RUN/nginx.conf" &
echo "site on http://127.0.0.1:$PORT/ (logs in $RUN)"
wait
