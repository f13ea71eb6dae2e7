#!/usr/bin/env bash
# Bygger sidan och serverar src/ på :8080 och stubs/ på :8081 tills den stoppas
set -e
cd "$(dirname "$0")"
dotnet build src --nologo -v q
fastcgi-mono-server4 /applications=*:8080:/:src/,*:8081:/:stubs/ /socket=tcp:127.0.0.1:9000 &
trap "kill $!" EXIT
nginx -p "$PWD/" -e stderr -c nginx.conf
