#!/bin/bash
# A battle quit mid-turn and resumed at the next start: resume-1.txt from the start on a fresh data root (the first
# quest's battle, one all-attack, then quit), resume-2.txt on the same root and state (the Title's "中断したデータが
# あります" taken, the battle won, Home), resume-3.txt started again on them (the quest won there skipped with a
# ticket: its cleared battles are kept in the state). The stand-in listens on the port its state kept, so the master
# and asset URLs are those the first run downloaded from. Usage: resume-run.sh DIR (a fresh dir).
D=$(realpath "$1"); mkdir -p $D
H=$(cd "$(dirname "$0")" && pwd)
cd "$H/../../.."
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $H/resume-1.txt > $D/part1.out 2>&1
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $H/resume-2.txt > $D/part2.out 2>&1
GALVAREX_SERVER_LOG=1 GALVAREX_SERVER_STATE=$D/st dotnet run --no-build --project host -- --data $D/data --until Title < $H/resume-3.txt > $D/part3.out 2>&1
