#!/usr/bin/env bash
# Builds src, starts the roll20.net stand-in (stubs/roll20.py) on a free loopback port,
# runs each job against it and compares its whole output with the expected lines.
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -nologo -v q || exit 1

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 stubs/roll20.py "$port" &
stub=$!
trap 'kill $stub' EXIT
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
export ROLL20_URL="http://127.0.0.1:$port"

passed=0 failed=0
check() { # check <expected lines> <program arguments...>
  local expected=$1 actual
  shift
  actual=$(dotnet src/bin/Release/net10.0/ZenraTec.dll "$@")
  if [ "$actual" == "$expected" ]; then
    passed=$((passed + 1))
  else
    failed=$((failed + 1))
    echo "FAIL: $*"
    diff <(echo "$expected") <(echo "$actual")
  fi
}

# exact hit plus keyword hits, the repeat dropped, sorted
check $'Goblin\nGoblin Boss\nHobgoblin' LIST Goblin
# no exact hit; the Items entry left out
check $'Adult Red Dragon\nRed Dragon Wyrmling' LIST dragon
check $'HP=256\nAC=19\nSpeed=40\nSTR=27\nSTRMod=8\nDEX=10\nDEXMod=0\nCON=25\nCONMod=7\nINT=16\nINTMod=3\nWIS=13\nWISMod=1\nCHA=21\nCHAMod=5' STATS Adult Red Dragon
# a book the visitor doesn't own: no stat block in the page
check 'ERROR=You do not own the reference book on Roll20 or have not logged in.' STATS Goblin Boss
# no such page
check '' STATS Owlbear

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
