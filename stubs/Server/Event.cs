// Stand-in for the game's server (see StandInServer.cs): an event's own lists. The event screen (CEventMain, a
// box-gacha-and-exchange event: CEventBoxGacha) asks for the event's gachas (/api/event/gacha/list: its step-up boxes
// with what is left in them) and its exchanges (/api/event/shop/list); its draws, resets and exchanges go through the
// gacha and shop paths (Gacha.cs, Shop.cs). The event's points are items (item_setting rows) held in the possessions,
// earned from its box and spent at its exchange.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        [Api("/api/event/gacha/list")]
        object EventGachaList(Request r) { return new JsonObject { ["gachas"] = GachaGroups(r.Account, true) }; }

        [Api("/api/event/shop/list")]
        object EventShopList(Request r) { return ShopAnswer(r.Account, true); }

        /// <summary>An event of the event table held now (event_sd..event_ed).</summary>
        bool EventOpen(string eventId)
        {
            var e = Master.Row("event.json", "id", eventId);
            return e != null && GachaOpen(e, "event_sd", "event_ed");
        }
    }
}
