// Stand-in for the game's server (see StandInServer.cs): notices (/api/info/list, /api/info/read). The notices are
// the rows of info_list.json shown now (disp_sd..disp_ed), by priority; each has a page under /info/ on this server
// (the game shows it in its web view) and a read mark kept per account.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Notices read, by info_list id.</summary>
        public readonly HashSet<string> InfoRead = new HashSet<string>();
    }

    public sealed partial class StandInServer
    {
        JsonObject InfoEntry(Account a, JsonObject row)
        {
            string id = Str(row, "id");
            return new JsonObject {
                ["id"] = id,
                ["category"] = Str(row, "category"),
                ["priority"] = Num(row, "priority"),
                ["title"] = Str(row, "title"),
                ["disp_sd"] = Str(row, "disp_sd"),
                ["url"] = Url + "/info/" + id,
                ["is_read"] = a.InfoRead.Contains(id),
            };
        }

        List<JsonObject> InfoShown()
        {
            var rows = new List<JsonObject>();
            foreach (JsonNode n in Master.Rows("info_list.json"))
                if (n is JsonObject row && Within(row, "disp_sd", "disp_ed")) rows.Add(row);
            rows.Sort((x, y) => Num(x, "priority").CompareTo(Num(y, "priority")));
            return rows;
        }

        [Api("/api/info/list")]
        object InfoList(Request r)
        {
            var list = new JsonArray();
            foreach (JsonObject row in InfoShown()) list.Add(InfoEntry(r.Account, row));
            return new JsonObject { ["info_list"] = list };
        }

        /// <summary>Marks the notice read and answers it; an unknown or hidden notice is refused.</summary>
        [Api("/api/info/read")]
        object InfoRead(Request r)
        {
            string id = r.Str("info_id");
            JsonObject row = InfoShown().Find(x => Str(x, "id") == id);
            if (row == null) throw new ApiError("GHR.INFO.NOT_FOUND");
            r.Account.InfoRead.Add(id);
            return new JsonObject { ["info"] = InfoEntry(r.Account, row) };
        }

        /// <summary>A notice's page, as the web view would load it: its title as plain HTML.</summary>
        [Api("/info/", Auth = false)]
        object InfoPage(Request r)
        {
            JsonObject row = Master.Row("info_list.json", "id", r.Path.Substring("/info/".Length));
            if (row == null) throw new ApiError("NOT_FOUND", 404);
            return Encoding.UTF8.GetBytes("<html><body><h1>" + System.Net.WebUtility.HtmlEncode(Str(row, "title")) + "</h1></body></html>");
        }
    }
}
