#!/bin/bash
# The protect list's lock marks: part 1 is fragment-1.txt from the start on a fresh data root (four fragments from the
# exchange shop); part 2 (protect-2.txt, on the same root and state) opens the fragment enhancement list, turns on its
# protect (lock) mode, locks three fragments, unlocks one, and leaves the mode (the protects are sent). The rows are
# named by possession ids holding the player id, read from the state. Usage: protect-run.sh DIR (a fresh dir).
D=$(realpath "$1"); mkdir -p $D
H=$(cd "$(dirname "$0")" && pwd)
cd "$H/../../.."
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $H/fragment-1.txt > $D/part1.out 2>&1
PID=$(python3 -c "import json,sys; print(json.load(open(sys.argv[1]))[0]['PlayerId'])" $D/st/accounts.json)
sed "s/PID/$PID/g" $H/protect-2.txt > $D/protect-2.txt
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $D/protect-2.txt > $D/part2.out 2>&1
# each fragment's protect flag as the state holds it after part 2
python3 -c "import json,sys; a=json.load(open(sys.argv[1]))[0]; [print(k, 'protect', f.get('prtc_flag', 0)) for k, f in a['Fragments'].items()]" $D/st/accounts.json > $D/state.txt
