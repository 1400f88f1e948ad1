#!/usr/bin/env bash
# ZenbeRio: bash run.sh test   installs what is missing, builds, loads PostgreSQL and runs the tests
#           bash run.sh start  builds and starts the host stand-in with the plug-in (under Xvfb where there is no display)
set -euo pipefail
cd "$(dirname "$0")"
PGPORT=54329
PGDATA=${ZENBERIO_PGDATA:-/tmp/zenberio-pg}
PSQL="psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $PGPORT -U postgres"

install() {
    local need=()
    command -v mono >/dev/null || need+=(mono-devel)
    command -v xvfb-run >/dev/null || need+=(xvfb xauth)
    ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
    command -v gcc >/dev/null || need+=(gcc)
    fc-list :lang=zh 2>/dev/null | grep -q . || need+=(fonts-wqy-microhei)
    if [ ${#need[@]} -gt 0 ]; then
        apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
    fi
}

database() {
    local bin; bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
    mkdir -p "$PGDATA" && chown -R postgres "$PGDATA"
    if [ ! -f "$PGDATA/PG_VERSION" ]; then
        runuser -u postgres -- "$bin/initdb" -D "$PGDATA" -A trust -U postgres >/dev/null
    fi
    # a server left from an earlier run leaves its pid files behind when the machine stops
    if ! "$bin/pg_isready" -q -h 127.0.0.1 -p $PGPORT; then
        rm -f "$PGDATA/postmaster.pid" "$PGDATA/.s.PGSQL.$PGPORT.lock"
        runuser -u postgres -- "$bin/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w \
            -o "-p $PGPORT -k $PGDATA -c listen_addresses=127.0.0.1" start >/dev/null
    fi
    export ZENBERIO_DB="Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=$1"
    if [ "$1" = zenberio_test ] || ! $PSQL -lqt | cut -d'|' -f1 | grep -qw "$1"; then
        $PSQL -c "DROP DATABASE IF EXISTS $1" -c "CREATE DATABASE $1"
        $PSQL -d "$1" -f src/schema.sql -f stubs/his.sql
    fi
}

install
case "${1:-}" in
    test)
        database zenberio_test
        dotnet build tests/ZenbeRio.Tests.csproj -v q -nologo
        xvfb-run -a dotnet test tests/ZenbeRio.Tests.csproj --no-build -nologo
        ;;
    start)
        database zenberio
        dotnet build stubs/Host/ZnHost.csproj -v q -nologo
        exe=stubs/Host/bin/Debug/net48/ZnHost.exe
        export HISCENTER_CARD=${HISCENTER_CARD-S13010001}
        if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
        ;;
    *) echo "usage: bash run.sh test|start" >&2; exit 2 ;;
esac
