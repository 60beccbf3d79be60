#!/usr/bin/env bash
# Builds the site, starts it with start.sh on a fresh database in a scratch folder and checks its jobs over HTTP
# with curl and a cookie jar a user. Last line: "N passed, N failed"; exits non-zero on a failure.
set -u; shopt -s nocasematch
cd "$(dirname "$0")"
dotnet build src -nologo -v q -clp:ErrorsOnly || exit 1
T=$(mktemp -d); cp -r src "$T/site"; rm -f "$T/site/App_Data/"*.sqlite
sed -i 's/port="2525"/port="3525"/' "$T/site/Web.config"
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
for p in Account/Login Account/SignUp Home/SignUp Home/Login Account/ForgetPassword Account/UpdatePassword \
    Account/ContactUs Patient/Index; do
    check "page $p" "^200 $" "$(to $p)"
done

# accounts
check "sign up: wrong admin password" "^\"Administrator Password is Incorrect.\"$" "$(get "Account/addAdmin?name=Ann&user=ann&pass=p1&color=red&admin_passwd=x")"
check "sign up: no user then" "^true$" "$(get "Account/ifUsernameAvailable?user=ann")"
check "sign up" "^true$" "$(get "Account/addAdmin?name=Ann&user=ann&pass=p1&color=red&admin_passwd=admin")"
check "sign up: username taken" "^false$" "$(get "Account/ifUsernameAvailable?user=ann")"
check "log in: wrong password" "^false$" "$(get "Account/authenticateUser?nam=ann&pwd=p2")"
check "log in" "^true$" "$(get "Account/authenticateUser?nam=ann&pwd=p1")"
check "Login sends a logged-in user on" "302 .*/Home/SearchExistPatient$" "$(to Account/Login)"
check "demo log in" "302 .*/Home/DashBoard$" "$(to Home/authenticateUser -d "nam=demo_user&pwd=PASSWORD_PLACEHOLDER")"
check "demo log in: another pair" "302 .*/Account/Login$" "$(to Home/authenticateUser -d "nam=demo_user&pwd=p1")"
to Account/Logout > /dev/null
check "log out" "302 .*/Account/Login$" "$(to Home/SearchExistPatient)"
check "recovery: wrong colour" "^false$" "$(get "Account/confirmRecovery?username=ann&color=blue")"
check "recovery" "^true$" "$(get "Account/confirmRecovery?username=ann&color=red")"
check "recovery: another username" "^false$" "$(get "Account/updatePasswrd?username=bob&pwd=p3")"
check "recovery: new password" "^true$" "$(get "Account/updatePasswrd?username=ann&pwd=p3")"
check "recovery: old password refused" "^false$" "$(get "Account/authenticateUser?nam=ann&pwd=p1")"
check "recovery: new password logs in" "^true$" "$(get "Account/authenticateUser?nam=ann&pwd=p3")"
check "contact us" "^true$" "$(get "Account/sendEmail?name=Ann&emailfrom=ann@example.org&subject=Hi&message=Results%20ready%3F")"
sleep 1
check "contact us: mail received" "Results ready\?.*ann@example.org" "$(cat "$T/run/mail.log")"

# laboratory tests
check "add a test" "^true$" "$(get "Admin/Add_Test?testname=Blood%20count&testrate=100")"
check "add a test: name taken" "^true$" "$(get "Admin/testAlreadyExist?testname=Blood%20count")"
get "Admin/Add_Test?testname=Sugar&testrate=40" > /dev/null
check "edit: by prefix" '^\[\{"test_id":1,"test_name":"Blood count","test_rate":100,[^]]*\]$' "$(get "Admin/Edit_Test?testname=blo")"
check "edit: empty name lists all" '"Blood count".*"Sugar"' "$(get "Admin/Edit_Test?testname=")"
get "Admin/updateTest?testid=2&testname=Glucose&testrate=45" > /dev/null
check "edit" '"test_id":2,"test_name":"Glucose","test_rate":45' "$(get "Admin/specificTest?testid=2")"
check "delete" "^true$" "$(get "Admin/deleteTest?testid=2")"
check "delete: gone" "^false$" "$(get "Admin/specificTest?testid=2")"
check "delete: not in the rates" "^0$" "$(get Admin/AllTestRates | grep -c Glucose)"
check "delete: Home/TestRates keeps it" "<td>Glucose</td><td>45</td>" "$(get Home/TestRates)"
get "Admin/Add_Test?testname=Glucose&testrate=50" > /dev/null
check "add a deleted name again" '"test_id":2,"test_name":"Glucose","test_rate":50' "$(get "Admin/specificTest?testid=2")"
for p in Admin/AddNewTest Admin/EditExistTest Admin/DeleteExistTest Admin/AllTestRates Home/AllTestRates; do
    check "page $p" "^200 $" "$(to $p)"
done
check "pages list the tests" "Blood count.*Blood count.*Blood count" "$(get Admin/EditExistTest; get Admin/DeleteExistTest; get Admin/AllTestRates)"

echo "$passed passed, $failed failed"
[ $failed = 0 ]
