// TEMPORARY (not committed): what the core (issue 13) adds, until it is merged into main.
using System;
using System.Text.Json.Nodes;
namespace GameServer
{
    public sealed partial class Account { public JsonObject Parties = new JsonObject(); }
    public sealed partial class StandInServer
    {
        long Const(string id) { long v; JsonObject row = Master.Row("environment_parameter.json", "id", id); return row != null && long.TryParse(row["value"]?.ToString(), out v) ? v : 0; }
        public int ApMax(Account a) { var row = Master.Row("hero_rank.json", "rank", a.Rank.ToString()); return row == null ? 0 : int.Parse(row["ap"].ToString()); }
        public int ApNow(Account a) { return a.Ap; }
        public void UseAp(Account a, int n) { if (a.Ap < n) throw new ApiError("GHR.AP.SHORTAGE"); a.Ap -= n; a.ApUseTime = Now(); }
        public JsonObject PlayerRecord(Account a) { return new JsonObject { ["ap_recover_time"] = Now().ToString("yyyy-MM-dd HH:mm:ss") }; }
    }
}
