#!/bin/bash
# A battle with another player's support: alice (fresh data root, her host starts the stand-in) signs up and stays in
# Home; bob (fresh data root, --server of alice's host) plays the first quest with alice as his support (the list's
# other-player row, List_Support_Friend), then alice quits. Usage: support-run.sh DIR (a fresh dir).
D=$(realpath "$1"); mkdir -p $D/st; mkfifo $D/fa
cd "$(dirname "$0")/../../.."
H=tests/Quest/host
GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/a --until Title < $D/fa > $D/alice.out 2>&1 &
AP=$!
exec 3>$D/fa
cat $H/support-alice.txt >&3
for i in $(seq 1 120); do sleep 1; grep -q "server:" $D/alice.out && break; done
URL=$(grep -o "http://[0-9.:]*" $D/alice.out | head -1)
echo "url $URL"
n1=$(grep -c "^frames" $H/support-alice.txt)
for i in $(seq 1 300); do sleep 1; [ $(grep -c "^frame " $D/alice.out) -ge $n1 ] && break; done
echo "alice done"
GALVAREX_SERVER_LOG=1 dotnet run --no-build --project host -- --data $D/b --server $URL --until Title < $H/support-bob.txt > $D/bob.out 2>&1
echo "bob done"
echo quit >&3
exec 3>&-
wait $AP
