#!/usr/bin/env bash
# Builds the site, starts it with start.sh on a fresh database in a scratch folder and checks its jobs over HTTP
# with curl and a cookie jar a user. Last line: "N passed, N failed"; exits non-zero on a failure.
set -u; shopt -s nocasematch
cd "$(dirname "$0")"
dotnet build src -nologo -v q -clp:ErrorsOnly || exit 1
T=$(mktemp -d); cp -r src "$T/site"; rm -f "$T/site/App_Data/"*.sqlite
PORT=8089 SITE="$T/site" RUN="$T/run" ./start.sh > "$T/start.log" 2>&1 &
trap 'kill $!; wait; rm -rf "$T"' EXIT
B=http://127.0.0.1:8089 J=a passed=0 failed=0
for i in $(seq 60); do curl -s -o /dev/null "$B/" && break; sleep 1; done

get() { curl -s -b "$T/$J" -c "$T/$J" "$B/$1" "${@:2}"; }
to() { get "$1" -o /dev/null -w '%{http_code} %{redirect_url}' "${@:2}"; }
check() { # what, regular expression, answer
    if [[ $3 =~ $2 ]]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1: ${3:0:400}"; fi
}

# the start
check "Index in the layout" "<title>Home - .*<nav>.*Login" "$(get Home/Index)"
check "pages behind the login" "302 .*/Account/Login" "$(to Home/SearchExistPatient)"
check "an action that throws" "<title>Error - .*an error occurred" "$(get Admin/specificTest)"
check "Web API under /api/" '^\{"Message":"No HTTP resource' "$(get api/nothing)"

echo "$passed passed, $failed failed"
[ $failed = 0 ]
