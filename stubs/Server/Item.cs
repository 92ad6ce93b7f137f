// Stand-in for the game's server (see StandInServer.cs): items used from the AP recovery dialogs (/api/item/cure).
// Rules, from the dialogs and the master data: an AP item (item_setting, item_cat_slct "ap_rcvr...") gives its qty
// of AP per item used; stones give the constant stone_ap_cure of AP per step of CAPRecovery.NEED_STONE stones, the
// step the stone dialog (CAPRecoveryDialog3) counts and previews; a count that is no whole number of steps is refused
// (free stones only: paid stones are never granted here). AP may rise past the max, as the dialogs show it.
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        [Api("/api/item/cure")]
        object ItemCure(Request r)
        {
            Account a = r.Account;
            int stones = r.Int("stones");
            int gain = 0;
            foreach (JsonNode use in r.List("items")) {
                string id = Str(use, "id");
                int n = Int(use, "number");
                JsonObject item = Master.Row("item_setting.json", "id", id);
                if (n <= 0 || item == null || !Str(item, "item_cat_slct").StartsWith("ap_rcvr")) throw new ApiError("GHR.ITEM.NG");
                if (a.Item(id) < n) throw new ApiError("GHR.ITEM.SHORTAGE");
                gain += Int(item, "qty") * n;
            }
            int step = Galvarex.Home.CAPRecovery.NEED_STONE;
            if (stones < 0 || stones % step != 0) throw new ApiError("GHR.ITEM.NG");
            if (stones > a.GameStones + a.ExtraStones) throw new ApiError("GHR.STONE.SHORTAGE");
            foreach (JsonNode use in r.List("items")) a.AddItem(Str(use, "id"), -Int(use, "number"));
            int fromExtra = System.Math.Min(a.ExtraStones, stones);
            a.ExtraStones -= fromExtra;
            a.GameStones -= stones - fromExtra;
            gain += stones / step * (int)Const("stone_ap_cure");
            a.Ap = ApNow(a) + gain;
            a.ApUseTime = Now();
            return new JsonObject {
                ["player_id"] = a.PlayerId, ["player_short_id"] = a.ShortId,
                ["ap"] = ApNow(a), ["ap_max"] = ApMax(a),
                ["ap_use_datetime"] = a.ApUseTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ["ap_recover_time"] = PlayerRecord(a)["ap_recover_time"].ToString(),
            };
        }
    }
}
