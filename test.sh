#!/usr/bin/env bash
# Startar sidan med start.sh och provar dess jobb genom värden; sista raden: N passed, N failed
cd "$(dirname "$0")"
setsid ./start.sh > /tmp/qvoauth.log 2>&1 &
trap "kill -- -$!" EXIT
passed=0 failed=0

# check <namn> <svar> <det svaret ska innehålla>
check() {
    if [[ $2 == *"$3"* ]]; then ((passed++)); echo "ok: $1"; else ((failed++)); echo "FAIL: $1: got $2"; fi
}

# begin <kakburk>: börjar en inloggning i en ny session och skriver adressen till stand-in
begin() {
    curl -s -c "$1" -o /dev/null -w '%{redirect_url}' localhost:8080/OAuth.aspx
}

# signin <användare>: loggar in hos stand-in i en egen session och följer alla omdirigeringar
signin() {
    local jar=$(mktemp)
    curl -sL -m 30 -b "$jar" --data-urlencode "user=$1" "$(begin "$jar")"
}

# 1. Utan kod: till inloggningen (väntar först på bygget och värden)
for i in $(seq 180); do
    auth=$(curl -s -o /dev/null -w '%{http_code} %{redirect_url}' localhost:8080/OAuth.aspx)
    [[ $auth == 302* ]] && break
    sleep 1
done
check "no code: redirect to the provider" "$auth" "302 http://localhost:8081/auth.aspx?scope=email&redirect_uri=http://localhost:8080/OAuth.aspx&response_type=code&client_id=qvoauth&approval_prompt=auto&state="

# 2. Med kod: token, användare och webticket till QlikView
check "sign-in ends at QlikView" "$(signin alice)" "Signed in as alice: on to /QlikView/"
check "a second sign-in, with a name to escape" "$(signin "O'Brien & Co")" "Signed in as O&#39;Brien &amp; Co:"

# 3. Påhittad kod med sessionens state: ingen webticket
jar=$(mktemp) auth=$(begin "$jar")
check "made-up code" "$(curl -s -m 30 -b "$jar" "localhost:8080/OAuth.aspx?code=madeup&state=${auth##*state=}")" "ERROR: NO WEBTICKET RECIEVED!"

# 4. Kod och state från någon annans inloggning: ingen inloggning, utan eller med egen session
forged=$(curl -s -o /dev/null -w '%{redirect_url}' --data-urlencode "user=mallory" "$(begin /dev/null)")
check "another's code, no session" "$(curl -s -m 30 "$forged")" "ERROR: INVALID STATE!"
check "another's code, own session" "$(curl -s -m 30 -b "$jar" "$forged")" "ERROR: INVALID STATE!"

((failed)) && cat /tmp/qvoauth.log
echo "$passed passed, $failed failed"
((failed == 0))
