#!/usr/bin/env bash
# Builds the solution, sets up the database, copies the front-end libraries into the site and serves
# Obbevo.Ems.Web.Sites.VirtualEms/site on http://127.0.0.1:8080/ (Mono's FastCGI server behind nginx). Re-runnable: an
# instance already running from the same run folder is stopped first.
#   --no-build  only (re)start the servers      --stop  only stop them
# SITE_DIR, SITE_PORT, FCGI_PORT and RUN_DIR choose another site folder, ports and run folder (tests
# serve a copy of the site this way).
set -eo pipefail
cd "$(dirname "$0")"
site=$(realpath "${SITE_DIR:-Obbevo.Ems.Web.Sites.VirtualEms/site}")
port=${SITE_PORT:-8080}
fcgi=${FCGI_PORT:-9000}
run=${RUN_DIR:-/tmp/obbevo-site}
export MONO_IOMAP=all

stop() {
    for f in "$run/nginx.pid" "$run/fastcgi.pid" "$run/ordering.pid" "$run/calendar.pid"; do
        if [ -s "$f" ]; then
            kill "$(cat "$f")" 2>/dev/null || true
            rm -f "$f"
        fi
    done
    for i in $(seq 20); do
        (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null || (echo >"/dev/tcp/127.0.0.1/$fcgi") 2>/dev/null || break
        sleep 0.5
    done
}

if [ "$1" = "--stop" ]; then stop; exit 0; fi

if [ "$1" != "--no-build" ]; then
    dotnet build Obbevo.sln -nologo -clp:ErrorsOnly
    bash db/setup.sh
    # Front-end libraries (package.json) under the names BundleConfig gives them.
    npm ci --prefer-offline --no-audit --no-fund
    n=node_modules s=Obbevo.Ems.Web.Sites.VirtualEms/site
    ver() { node -p "require('./$n/$1/package.json').version"; }
    mkdir -p $s/Scripts/jqueryui.1.11.4 $s/Content/jqueryui.1.11.4 $s/fonts
    cp $n/jquery/dist/jquery.js "$s/Scripts/jquery-$(ver jquery).js"
    cp $n/jquery-migrate/dist/jquery-migrate.js "$s/Scripts/jquery-migrate-$(ver jquery-migrate).js"
    cp $n/jquery-ui-dist/jquery-ui.js $s/Scripts/jqueryui.1.11.4/
    cp -r $n/jquery-ui-dist/jquery-ui.css $n/jquery-ui-dist/images $s/Content/jqueryui.1.11.4/
    cp $n/bootstrap/dist/js/bootstrap.js $s/Scripts/
    cp $n/bootstrap/dist/css/bootstrap.css $s/Content/
    cp $n/bootstrap/dist/fonts/* $n/font-awesome/fonts/* $s/fonts/
    cp $n/font-awesome/css/font-awesome.min.css $s/Content/
    cp $n/moment/min/moment-with-locales.js $s/Scripts/
    cp $n/knockout/build/output/knockout-latest.js "$s/Scripts/knockout-$(ver knockout).js"
    cp $n/knockout-mapping/dist/knockout.mapping.js $s/Scripts/knockout.mapping-latest.js
fi

mkdir -p "$run/mail"
stop
sed -e "s|@SITE@|$site|g; s|@RUN@|$run|g; s|@PORT@|$port|g; s|@FCGI@|$fcgi|g" Obbevo.Ems.Web.Sites.VirtualEms/nginx.conf >"$run/nginx.conf"
nohup fastcgi-mono-server4 "/applications=/:$site" "/socket=tcp:127.0.0.1:$fcgi" </dev/null >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"
nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx-error.log" </dev/null >/dev/null 2>>"$run/nginx-error.log" ||
    { cat "$run/nginx-error.log" >&2; exit 1; }

# The outside ordering service's stand-in (stubs/ExternalOrdering, README) on the port of the provider's addCallAction in
# the site's web.config, unless something answers there already.
order=$(grep -o 'addCallAction="http://127.0.0.1:[0-9]*' "$site/web.config" | grep -o '[0-9]*$' || true)
if [ -n "$order" ] && ! (echo >"/dev/tcp/127.0.0.1/$order") 2>/dev/null; then
    nohup mono stubs/ExternalOrdering/bin/Debug/net48/ExternalOrdering.exe --port "$order" --config "$site/web.config" </dev/null >"$run/ordering.log" 2>&1 &
    echo $! >"$run/ordering.pid"
fi

# The calendar-invitation service's stand-in (stubs/PlanAMeeting, README) on the port of the setting PAM_WebServiceURL,
# unless something answers there already.
calendar=$(mariadb -uobbevo -pobbevo -N -B dbo -e "SELECT Text FROM tblRegistry WHERE KeyValue = 'PAM_WebServiceURL'" 2>/dev/null |
    grep -o '^http://127.0.0.1:[0-9]*' | grep -o '[0-9]*$' || true)
if [ -n "$calendar" ] && ! (echo >"/dev/tcp/127.0.0.1/$calendar") 2>/dev/null; then
    nohup mono stubs/PlanAMeeting/bin/Debug/net48/PlanAMeeting.exe --port "$calendar" --directory stubs/PlanAMeeting/directory.xml </dev/null >"$run/calendar.log" 2>&1 &
    echo $! >"$run/calendar.pid"
fi

# The first request compiles Global.asax and the pages: wait until the site answers.
for i in $(seq 120); do
    code=$(curl -s -o /dev/null -m 120 -w '%{http_code}' "http://127.0.0.1:$port/" || true)
    [ "$code" != "000" ] && [ "$code" != "502" ] && [ "$code" != "504" ] && break
    sleep 1
done
echo "site $site on http://127.0.0.1:$port/ (answered $code; logs in $run)"
