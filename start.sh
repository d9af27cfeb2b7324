#!/usr/bin/env bash
# Serves the Shop Bridge web app on http://127.0.0.1:8085/ (nginx in front of Mono's FastCGI server)
# with the items API stand-in on 127.0.0.1:5055. Build first (README). Ctrl-C stops all three.
cd "$(dirname "$0")"
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/ItemsApi/bin/ItemsApi.dll --urls http://127.0.0.1:5055 &
fastcgi-mono-server4 /applications=/:$PWD/src/StoreBridge/ /socket=tcp:127.0.0.1:9085 &
cat > $run/nginx.conf <<CONF
pid nginx.pid;
error_log stderr;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8085;
    root $PWD/src/StoreBridge;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9085;
    }
  }
}
CONF
nginx -p $run -c $run/nginx.conf -g 'daemon off;' &
wait
