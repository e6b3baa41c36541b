#!/usr/bin/env bash
# Builds the site and serves it on http://127.0.0.1:${PORT:-8080}/ : fastcgi-mono-server4 behind nginx.
# Ctrl-C stops both. WEBROOT serves another copy of src/ (the tests use one of their own).
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q >&2
dotnet build stubs/MailPickup -nologo -v q >&2
root=$(cd "${WEBROOT:-src}" && pwd)
port=${PORT:-8080}
fcgi=$((port + 1000))
smtp=$((port + 2000))
run=$(mktemp -d)
mkdir -p "$root/App_Data/mail"
cat > "$root/App_Data/smtp.config" <<CONF
<smtp deliveryMethod="Network"><network host="127.0.0.1" port="$smtp" /></smtp>
CONF
[ -f "$root/App_Data/Pet.db" ] || sqlite3 "$root/App_Data/Pet.db" < "$root/App_Data/schema.sql"
cat > "$run/nginx.conf" <<CONF
daemon off;
user root;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    server {
        listen 127.0.0.1:$port;
        root $root;
        index Default.aspx;
        location / {
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:$fcgi;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
mono stubs/MailPickup/bin/Debug/net48/MailPickup.exe $smtp "$root/App_Data/mail" &
cd "$root"
fastcgi-mono-server4 /applications=/:"$root"/ /socket=tcp:127.0.0.1:$fcgi &
nginx -c "$run/nginx.conf" &
echo "MyPetAppointments: http://127.0.0.1:$port/Default.aspx?resid=1"
wait
