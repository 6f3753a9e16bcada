#!/bin/sh
# Starts the launcher against the local stand-ins for the hosts this machine lacks: the resource
# mirror with DoH and analytics (mirror/serve.py) and the LOCAL/TEST game servers
# (servers/samp_responder.py). Uses a temporary HOME unless HOME_DIR is given; an X server
# (Xvfb :99) is started when there is no DISPLAY.
set -e
STUBS=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$STUBS")
PIDS=""
trap 'kill $PIDS 2>/dev/null' EXIT
trap 'exit 130' INT TERM

if [ -z "$DISPLAY" ]; then
    command -v Xvfb >/dev/null || { apt-get update -qq && apt-get install -y -qq xvfb libfontconfig1 >/dev/null; }
    Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
    PIDS="$PIDS $!"
    export DISPLAY=:99
fi

# dotnet keeps its NuGet config and package cache in the real home, so restore stays offline.
export DOTNET_CLI_HOME="${DOTNET_CLI_HOME:-$HOME}" NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
export HOME="${HOME_DIR:-$(mktemp -d)}"
export XDG_CONFIG_HOME="$HOME/.config"
# Links open through the xdg-open stand-in, which records them in $HOME/opened-urls.log.
export PATH="$STUBS/bin:$PATH"
APP="$XDG_CONFIG_HOME/EVLAREL Launcher"
mkdir -p "$APP" "$HOME/Desktop"
cat > "$APP/endpoints.json" <<JSON
{"mirrors":["http://127.0.0.1:8765"],"dnsOverHttps":"http://127.0.0.1:8765/resolve","analytics":"http://127.0.0.1:8765/mp/collect"}
JSON
printf 'test_ip=127.0.0.1\ntest_port=7778\n' > "$APP/secret.cfg"
echo "HOME=$HOME (app folder: $APP, analytics log: $HOME/analytics.log, opened links: $HOME/opened-urls.log)"

python3 "$STUBS/mirror/make_content.py" --out "$STUBS/mirror/www" >/dev/null
python3 "$STUBS/mirror/serve.py" --dir "$STUBS/mirror/www" --port 8765 --log "$HOME/analytics.log" &
PIDS="$PIDS $!"
python3 "$STUBS/servers/samp_responder.py" --port 7777 --name LOCAL --password 0 --players 12 &
PIDS="$PIDS $!"
python3 "$STUBS/servers/samp_responder.py" --port 7778 --name TEST --password 1 --players 3 &
PIDS="$PIDS $!"

cd "$ROOT"
sleep 1
# In the background with wait, so a signal to this script alone also reaches the trap.
dotnet run --project src "$@" &
PIDS="$PIDS $!"
wait $!
