#!/usr/bin/env bash
# Starts the web replacement on its sample data, then the app's host program pointed at it by
# settings alone (HTTP_PROXY, HTTPS_PROXY, SSL_CERT_FILE), and prints what Home shows.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${FOLLOWERMONITOR_WEB_PORT:-18080}
ca=$(mktemp -d)/ca.pem
dotnet build stubs/WebServer/WebServer.csproj -nologo -v q > /dev/null
dotnet build example/Example.csproj -nologo -v q > /dev/null
dotnet stubs/WebServer/bin/Debug/net10.0/WebServer.dll "$port" "$ca" &
server=$!
trap 'kill $server 2> /dev/null' EXIT
until [ -s "$ca" ]; do kill -0 $server; sleep 0.2; done
HTTP_PROXY="http://127.0.0.1:$port" HTTPS_PROXY="http://127.0.0.1:$port" NO_PROXY= SSL_CERT_FILE="$ca" \
  dotnet example/bin/Debug/net10.0/Example.dll
