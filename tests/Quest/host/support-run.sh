#!/bin/bash
# A battle with another player's support: alice (fresh data root, her host starts the stand-in) signs up and stays in
# Home; bob (fresh data root, --server of alice's host) signs up, asks alice to be his friend and plays the first quest
# with alice as his support (the list's other-player row, List_Support_Friend); alice accepts; bob, started again,
# plays it with alice, now his friend; then alice quits. Each file's parts end at a quit. Bob's friend points (the
# state's) are printed before and after each battle. Usage: support-run.sh DIR (a fresh dir).
D=$(realpath "$1"); mkdir -p $D/st; mkfifo $D/fa
cd "$(dirname "$0")/../../.."
H=tests/Quest/host
part() { if [ $2 = 1 ]; then sed '/^quit$/,$d' $1; else sed '1,/^quit$/d' $1; fi; }
fp() { python3 -c "import json,sys; print('bob friend points', [a['FriendPoints'] for a in json.load(open(sys.argv[1])) if a['Name'] == 'Bob'])" $D/st/accounts.json; }
wait_frames() { while kill -0 $AP 2>/dev/null; do sleep 1; [ $(grep -c "^frame " $D/alice.out) -ge $1 ] && break; done; }
GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/a --until Title < $D/fa > $D/alice.out 2>&1 &
AP=$!
exec 3>$D/fa
part $H/support-alice.txt 1 >&3
for i in $(seq 1 120); do sleep 1; grep -q "server:" $D/alice.out && break; done
URL=$(grep -o "http://[0-9.:]*" $D/alice.out | head -1)
echo "url $URL"
wait_frames $(part $H/support-alice.txt 1 | grep -c "^frames")
echo "alice done"
part $H/support-bob.txt 1 | GALVAREX_SERVER_LOG=1 dotnet run --no-build --project host -- --data $D/b --server $URL --until Title > $D/bob.out 2>&1
fp
part $H/support-alice.txt 2 >&3
wait_frames $(grep -c "^frames" $H/support-alice.txt)
echo "alice accepted"
part $H/support-bob.txt 2 | GALVAREX_SERVER_LOG=1 dotnet run --no-build --project host -- --data $D/b --server $URL --until Title > $D/bob2.out 2>&1
fp
echo "bob done"
echo quit >&3
exec 3>&-
wait $AP
