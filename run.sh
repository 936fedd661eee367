#!/usr/bin/env bash
# Starts the game server stand-in (with the Photon cloud) on a loopback port, then the host; stops the server when the host ends.
# A second player's run.sh on the same FLATARMY_PORT uses the server already running there.
# Usage: ./run.sh [data-folder]   (a fresh folder is a new player; default: ./.playerdata)
set -e
cd "$(dirname "$0")"
dotnet build FlatArmy.sln -v q -nologo >/dev/null
PORT=${FLATARMY_PORT:-5123}
DATA=${1:-$PWD/.playerdata}
mkdir -p "$DATA"
# The support mail (InGameLog's reports) goes to the server stand-in's mail sink, kept in $DATA/server/mail.
export FLATARMY_SMTP="smtp://127.0.0.1:$((PORT + 1))"
# The play-games cloud (FLATARMY_PLAYGAMES_USER's snapshots): one folder for every device on this machine that uses this server.
export FLATARMY_PLAYGAMES_CLOUD=${FLATARMY_PLAYGAMES_CLOUD:-${TMPDIR:-/tmp}/flatarmy-playgames-$PORT}
# The Photon cloud and chat server stand-in runs in the game server's process; every game on the machine reaches it there.
export FLATARMY_PHOTON="127.0.0.1:$((PORT + 2))"
if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    # Another player's run.sh already serves this port: this game uses its server, mail sink and cloud, which stop with the
    # first run (this game then goes on without them).
    echo "run.sh: using the game server already running on port $PORT"
else
    # The server prints "GameServer ready" once it listens; nothing connects before (HttpListener.Start fails on a
    # connection that comes while it starts), and the game starts only then.
    : > "$DATA/server.log"
    dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "http://127.0.0.1:$PORT/" "$DATA/server" >> "$DATA/server.log" 2>&1 &
    SERVER=$!
    trap 'kill $SERVER 2>/dev/null' EXIT
    until grep -q "GameServer ready" "$DATA/server.log"; do
        kill -0 $SERVER 2>/dev/null || { cat "$DATA/server.log" >&2; echo "run.sh: the game server stand-in died (its log above, in $DATA/server.log)" >&2; exit 1; }
        sleep 0.1
    done
    cat "$DATA/server.log"
fi
FLATARMY_SERVER="http://127.0.0.1:$PORT/" FLATARMY_DATA="$DATA/client" dotnet host/bin/Debug/net10.0/Host.dll
