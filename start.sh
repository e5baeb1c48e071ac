#!/usr/bin/env bash
# Builds the app and the movies service stand-in, starts the stand-in, fastcgi-mono-server4 and nginx,
# and serves http://127.0.0.1:8080/ until it is stopped (Ctrl-C or kill), which ends all three.
set -e
cd "$(dirname "$0")"
dotnet build src/MoviesWebApp.csproj
dotnet build stubs/MoviesWS/MoviesWS.csproj
trap 'kill $pids 2>/dev/null' EXIT
trap 'exit 130' INT TERM
mono stubs/MoviesWS/bin/Debug/net48/MoviesWS.exe & pids=$!
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 & pids="$pids $!"
nginx -p "$PWD" -c nginx.conf & pids="$pids $!"
echo "Movies web app on http://127.0.0.1:8080/"
wait
