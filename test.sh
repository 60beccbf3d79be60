#!/usr/bin/env bash
# Builds the site, starts it with start.sh on a fresh database in a scratch folder and checks its jobs over HTTP
# with curl and a cookie jar a user. Last line: "N passed, N failed"; exits non-zero on a failure.
set -u; shopt -s nocasematch
cd "$(dirname "$0")"
dotnet build src -nologo -v q -clp:ErrorsOnly || exit 1
T=$(mktemp -d); cp -r src "$T/site"; rm -f "$T/site/App_Data/"*.sqlite
sed -i 's/port="2525"/port="3525"/; s/"admin_passwd" value="admin"/"admin_passwd" value="s3cret"/' "$T/site/Web.config"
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
check "the database is hidden" "^404 $" "$(to App_Data/Database1.sqlite)"
check "Web API under /api/" '^\{"Message":"No HTTP resource' "$(get api/nothing)"
for p in account/login Account/SignUp Home/SignUp Home/Login Account/ForgetPassword Account/UpdatePassword \
    Account/ContactUs Patient/Index; do
    check "page $p" "^200 $" "$(to $p)"
done

# accounts
check "sign up: wrong admin password" "^\"Administrator Password is Incorrect.\"$" "$(get "Account/addAdmin?name=Ann&user=ann&pass=p1&color=red&admin_passwd=admin")"
check "sign up: no user then" "^true$" "$(get "Account/ifUsernameAvailable?user=ann")"
check "sign up" "^true$" "$(get "Account/addAdmin?name=Ann&user=ann&pass=p1&color=red&admin_passwd=s3cret")"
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
check "passwords are stored hashed" "^0$" "$(sqlite3 "$T/site/App_Data/Database1.sqlite" "select count(*) from users where password in ('p1', 'p3')")"
check "contact us" "^true$" "$(get "Account/sendEmail?name=Ann&emailfrom=ann@example.org&subject=Hi&message=Results%20ready%3F")"
sleep 1
check "contact us: mail received" "Results ready\?.*ann@example.org" "$(cat "$T/run/mail.log")"

# laboratory tests
J=n
check "lab tests: nobody logged in changes none" "^false false false$" "$(get "Admin/Add_Test?testname=X&testrate=1") $(get "Admin/updateTest?testid=1&testname=X&testrate=1") $(get "Admin/deleteTest?testid=1")"
J=a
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
for p in Admin/AddNewTest Home/AllTestRates; do
    check "page $p" "^200 $" "$(to $p)"
done
check "pages list the tests" "Blood count.*Blood count.*Blood count" "$(get Admin/EditExistTest; get Admin/DeleteExistTest; get Admin/AllTestRates)"

# patients
P="patient_gender=Male&patient_age=30&patient_phone=03001234567"
check "add: the form sends an id that binds" 'name="patient_Id" type="hidden" value="0"' "$(get Home/AddNewPatient)"
check "add a patient" "302 .*/Home/addnewpatienttests\?patient_id=1&patient_name=Aa$" "$(to Home/AddNewPatient -d "patient_name=Aa&$P")"
check "add: stored by the user" '^\[\{"patient_Id":1,"patient_name":"Aa",.*"addedby":1\}\]$' "$(get "Home/getPatient?patient_name=")"
check "add: name required" "Patient(&#39;|')s Name is required" "$(get Home/AddNewPatient -d "patient_name=&$P")"
to Home/AddNewPatient -d "patient_name=Ab&patient_age=30&patient_phone=0300123" > /dev/null
to Home/AddNewPatient -d "patient_name=Ac&patient_age=151&patient_phone=03001234567" > /dev/null
check "add: nothing stored on bad input" '^\[\{"patient_Id":1,[^]]*\]$' "$(get "Home/getPatient?patient_name=")"
to Home/AddNewPatient -d "patient_name=Bb&$P" > /dev/null
get "Admin/Add_Test?testname=Urine&testrate=250" > /dev/null
get "Admin/Add_Test?testname=Iron&testrate=40" > /dev/null
check "assign a test" "^true$" "$(get "Home/addTestForPatient?patient_id=1&testid=1")"
for pt in 2:4 1:3 1:2; do get "Home/addTestForPatient?patient_id=${pt%:*}&testid=${pt#*:}" > /dev/null; done
check "assign: the patient's tests" '^\[\{"test_id":1,"test_name":"Blood count","test_rate":100\},\{"test_id":3,"test_name":"Urine","test_rate":250\},\{"test_id":2,"test_name":"Glucose","test_rate":50\}\]$' "$(get "Home/getPatientTests?patient_id=1")"
check "assign: by prefix" '^\[\{"test_id":3,"test_name":"Urine","test_rate":250\}\]$' "$(get "Home/getPatientSpecificTests?patient_id=1&testname=ur")"
check "remove a test" "302 .*/Home/editnewpatient\?patient_id=1$" "$(to "Home/deletePatientTest?testid=4&patientid=1")"
check "remove: that row only" '^\[\{"test_id":1,[^]]*\},\{"test_id":3,[^]]*\}\]$' "$(get "Home/getPatientTests?patient_id=1")"
check "edit a patient" "302 .*/Home/editnewpatient\?patient_id=2$" "$(to Home/EditNewPatient -d "patient_Id=2&patient_name=Bob&patient_gender=Female&patient_age=41&patient_phone=03007654321")"
check "edit: stored" '"patient_name":"Bob","patient_gender":"Female","patient_age":41,"patient_phone":"03007654321"' "$(get "Home/getPatient?patient_name=bo")"
check "edit page" 'value="Bob".*<td>Iron</td>.*deletePatientTest\?testid=2&patientid=2' "$(get "Home/editnewpatient?patient_id=2")"
check "dashboard" "Aa</a></td><td>03001234567</td><td>350</td>.*Bob</a></td><td>03007654321</td><td>40</td>" "$(get Home/DashBoard)"
check "dashboard: a patient once" "^2$" "$(get Home/DashBoard | grep -c EditNewPatient)"
for p in "home/addnewpatienttests?patient_id=1" Home/UpdatePatientTests Home/AddPatient Home/AddPatientTests \
    Home/SearchPatient Home/EditPatient Home/EditPatientTests; do
    check "page $p" "^200 $" "$(to "$p")"
done
J=b
get "Account/addAdmin?name=Cy&user=cy&pass=p&color=red&admin_passwd=s3cret" > /dev/null
get "Account/authenticateUser?nam=cy&pwd=p" > /dev/null
check "search: another user sees none" '^\[\]$' "$(get "Home/getPatient?patient_name=")"
check "search page: another user sees none" "^0$" "$(get Home/SearchExistPatient | grep -c Bob)"
check "another user's patient: tests hidden, none added or removed" '^\[\] \[\] false 302 .*/home/SearchExistPatient$' "$(get "Home/getPatientTests?patient_id=1") $(get "Home/getPatientSpecificTests?patient_id=1&testname=") $(get "Home/addTestForPatient?patient_id=1&testid=2") $(to "Home/deletePatientTest?testid=1&patientid=1")"
check "another user's patient: not opened or changed" "^302 .*/home/SearchExistPatient 302 .*/home/SearchExistPatient$" "$(to "Home/EditNewPatient?patient_id=1") $(to Home/EditNewPatient -d "patient_Id=1&patient_name=Cy&$P")"
J=n
check "patients: nobody logged in" "^false false false 302 .*/account/login$" "$(get "Home/getPatientTests?patient_id=1") $(get "Home/getPatientSpecificTests?patient_id=1&testname=") $(get "Home/addTestForPatient?patient_id=1&testid=2") $(to "Home/deletePatientTest?testid=1&patientid=1")"
J=a
check "the owner's patient is unchanged" '^\[\{"test_id":1,[^]]*\},\{"test_id":3,[^]]*\}\] \[\{"patient_Id":1,"patient_name":"Aa"' "$(get "Home/getPatientTests?patient_id=1") $(get "Home/getPatient?patient_name=a")"

echo "$passed passed, $failed failed"
[ $failed = 0 ]
