#!/bin/bash
# The fragment runs: part 1 from the start on a fresh data root (sign-up, four fragments from the exchange shop),
# part 2 on the same root and state (one equipped in the first party, then used up as an enhancement material); its
# rows are named by the fragments' possession ids, which hold the player id the stand-in gave at sign-up (read from
# the state). Usage: run.sh DIR (a fresh dir).
D=$(realpath "$1"); mkdir -p $D
H=$(cd "$(dirname "$0")" && pwd)
cd "$H/../../.."
# the coins, the first party's fragments and the fragments (protection: none locked as they came, the game's default
# options) the state holds after each part (after part 2 the material spent by the enhancement, equipped, is gone)
STATE='import json,sys; a=json.load(open(sys.argv[1]))[0]; print("coins", a["Coins"], "party", [s["frg_poss_id"] for s in a["Parties"]["0"]["formation"]]); [print(k, "lv", f["fragm_lv"], "exp", f["fragm_exp"], "lvmax", f["fragm_lvmax"], "release", f["fragm_release"], "prtc", f["prtc_flag"]) for k, f in a["Fragments"].items()]'
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $H/fragment-1.txt > $D/part1.out 2>&1
python3 -c "$STATE" $D/st/accounts.json > $D/state1.txt
PID=$(python3 -c "import json,sys; print(json.load(open(sys.argv[1]))[0]['PlayerId'])" $D/st/accounts.json)
sed "s/PID/$PID/g" $H/fragment-2.txt > $D/fragment-2.txt
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $D/fragment-2.txt > $D/part2.out 2>&1
python3 -c "$STATE" $D/st/accounts.json > $D/state.txt
