#!/bin/bash
# The fragment runs: part 1 (fragment-1.txt) from the start on a fresh data root (sign-up, four fragments from the
# exchange shop), part 2 (PART2, on the same root and state): fragment-2.txt (the default) equips one in the first
# party, then uses it up as an enhancement material; protect-2.txt opens the fragment enhancement list, turns on its
# protect (lock) mode, locks three fragments, unlocks one, and leaves the mode (the protects are sent). Part 2's rows
# are named by the fragments' possession ids, which hold the player id the stand-in gave at sign-up (read from the
# state). Usage: fragment-run.sh DIR [PART2] (DIR a fresh dir).
D=$(realpath "$1"); mkdir -p $D
H=$(cd "$(dirname "$0")" && pwd)
PART2=${2:-fragment-2.txt}
FIELDS="fragm_lv fragm_exp fragm_lvmax fragm_release prtc_flag"
cd "$H/../../.."
# the coins, the first party's fragments and each fragment's FIELDS (its level, exp, level cap, release and protection)
# the state holds after each part (state1.txt, state.txt)
STATE='import json,sys; a=json.load(open(sys.argv[1]))[0]; print("coins", a["Coins"], "party", [s["frg_poss_id"] for s in a["Parties"]["0"]["formation"]]); [print(k, *[x for n in sys.argv[2:] for x in (n, f[n])]) for k, f in a["Fragments"].items()]'
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $H/fragment-1.txt > $D/part1.out 2>&1
python3 -c "$STATE" $D/st/accounts.json $FIELDS > $D/state1.txt
PID=$(python3 -c "import json,sys; print(json.load(open(sys.argv[1]))[0]['PlayerId'])" $D/st/accounts.json)
sed "s/PID/$PID/g" $H/$PART2 > $D/$PART2
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $D/$PART2 > $D/part2.out 2>&1
python3 -c "$STATE" $D/st/accounts.json $FIELDS > $D/state.txt
