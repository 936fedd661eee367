#!/usr/bin/env bash
# Starts the game server stand-in on a loopback port, then the host; stops the server when the host ends.
# Usage: ./run.sh [data-folder]   (a fresh folder is a new player; default: ./.playerdata)
set -e
cd "$(dirname "$0")"
dotnet build FlatArmy.sln -v q -nologo >/dev/null
PORT=${FLATARMY_PORT:-5123}
DATA=${1:-$PWD/.playerdata}
mkdir -p "$DATA"
# The support mail (InGameLog's reports) goes to the server stand-in's mail sink, kept in $DATA/server/mail.
export FLATARMY_SMTP="smtp://127.0.0.1:$((PORT + 1))"
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "http://127.0.0.1:$PORT/" "$DATA/server" &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for i in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break
    sleep 0.2
done
FLATARMY_SERVER="http://127.0.0.1:$PORT/" FLATARMY_DATA="$DATA/client" dotnet host/bin/Debug/net10.0/Host.dll
