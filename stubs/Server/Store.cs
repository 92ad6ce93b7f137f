// Stand-in for the game's server (see StandInServer.cs): the platform store's purchase list that the start asks
// (CUserCheck resumes unfinished purchases). Purchases stay closed here: no payment is ever made, so the list of
// payments waiting to be fulfilled is always empty.
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        [Api("/pas/dmmgamesstore/v1/purchase/list")]
        object StorePurchaseList(Request r) { return new JsonObject { ["purchase_infos"] = new JsonArray() }; }
    }
}
