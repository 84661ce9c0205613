#!/usr/bin/env bash
# Starts (or, with "stop", stops) the server stand-in: builds the vault and wrench.db from
# seed.sql, then serves WrenchServer.asmx on 127.0.0.1 through nginx and fastcgi-mono-server4.
# Port: WRENCH_PORT (18085). Stops only the processes that it started.
set -eu
cd "$(dirname "$0")"
SITE=$(pwd)
PORT=${WRENCH_PORT:-18085}
FCGI_PORT=${WRENCH_FCGI_PORT:-19001}
RUN=$SITE/run

stop() {
  for f in "$RUN/fastcgi.pid" "$RUN/nginx.pid"; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}

if [ "${1:-start}" = stop ]; then stop; exit 0; fi
stop
rm -rf vault TEMP wrench.db "$RUN"
mkdir -p vault/CLIENT_FILES/X64 vault/CLIENT_FILES/X86 TEMP "$RUN"

# The vault: the client program stand-in for both platforms, the .NET 4 installer stand-in
# and plain data files.
mcs -nologo -out:vault/CLIENT_FILES/X64/WrenchENT.exe WrenchENT.cs
cp vault/CLIENT_FILES/X64/WrenchENT.exe vault/CLIENT_FILES/X86/
mcs -nologo -out:vault/CLIENT_FILES/en_.net_framework_4_full_x86_x64_508940.exe ../Windows/NetFramework4Setup.cs
seq 1 400 | sed 's/^/Readme line /' > vault/CLIENT_FILES/Readme.txt
echo "How to use the client program." > vault/CLIENT_FILES/Guide.txt
echo "ERP integration component" > vault/CLIENT_FILES/ErpLink.dll

sed "s|@URL@|http://127.0.0.1:$PORT/WrenchServer.asmx|g" seed.sql | sqlite3 wrench.db

cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
  access_log $RUN/access.log;
  client_body_temp_path $RUN;
  fastcgi_temp_path $RUN;
  proxy_temp_path $RUN;
  uwsgi_temp_path $RUN;
  scgi_temp_path $RUN;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location ~ \.asmx {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

setsid fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"

for i in $(seq 1 60); do
  if curl -sf "http://127.0.0.1:$PORT/WrenchServer.asmx?wsdl" > /dev/null; then
    echo "Server stand-in at http://127.0.0.1:$PORT/WrenchServer.asmx"; exit 0
  fi
  sleep 1
done
echo "Server stand-in did not answer" >&2; stop; exit 1
