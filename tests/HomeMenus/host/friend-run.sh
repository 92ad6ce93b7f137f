#!/bin/bash
# The friend run: alice (fresh data root, her host starts the stand-in) and bob (fresh data root, --server of
# alice's host) fed their command files in turn through two fifos. Usage: friend-run.sh DIR (a fresh dir).
D=$(realpath "$1"); mkdir -p $D/st; mkfifo $D/fa $D/fb
cd "$(dirname "$0")/../../.."
H=tests/HomeMenus/host
GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/a --until Title < $D/fa > $D/alice.out 2>&1 &
AP=$!
exec 3>$D/fa
cat $H/friend-alice-1.txt >&3
# wait for alice to finish part 1: last line frames 300 done -> wait for its output to settle
for i in $(seq 1 120); do sleep 1; grep -q "server:" $D/alice.out && break; done
URL=$(grep -o "http://[0-9.:]*" $D/alice.out | head -1)
echo "url $URL"
# wait until alice processed all commands of part1 (count frame lines)
n1=$(grep -c "^frames" $H/friend-alice-1.txt)
while kill -0 $AP 2>/dev/null; do sleep 1; [ $(grep -c "^frame " $D/alice.out) -ge $n1 ] && break; done
echo "alice part1 done"
dotnet run --no-build --project host -- --data $D/b --server $URL --until Title < $D/fb > $D/bob.out 2>&1 &
BP=$!
exec 4>$D/fb
cat $H/friend-bob.txt | grep -v '^quit$' >&4
nb=$(grep -c "^frames" $H/friend-bob.txt)
while kill -0 $BP 2>/dev/null; do sleep 1; [ $(grep -c "^frame " $D/bob.out) -ge $nb ] && break; done
echo "bob part1 done"
grep -v '^quit$' $H/friend-alice-2.txt >&3
n2=$(cat $H/friend-alice-1.txt $H/friend-alice-2.txt | grep -c "^frames")
while kill -0 $AP 2>/dev/null; do sleep 1; [ $(grep -c "^frame " $D/alice.out) -ge $n2 ] && break; done
echo "alice part2 done"
cat $H/friend-bob-2.txt >&4
exec 4>&-
wait $BP
echo "bob done"
echo quit >&3
exec 3>&-
wait $AP
echo "alice done"
