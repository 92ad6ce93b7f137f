// Stand-in for the game's server (see StandInServer.cs): the one set of small JSON read helpers the area files use:
// a field of a row or record as text, number or list of texts; "", 0 or an empty list where the field is absent or
// not a number. The values themselves are read by Growth.Str and Growth.Num (Character.cs).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        static string Str(JsonNode n, string key) { return Growth.Str(n?[key]); }
        static long Num(JsonNode n, string key) { return Growth.Num(n?[key]); }
        static int Int(JsonNode n, string key) { return (int)Num(n, key); }
        static List<string> Strs(JsonNode n, string key)
        {
            var list = new List<string>();
            if (n?[key] is JsonArray arr) foreach (var v in arr) if (v != null && v.ToString() != "") list.Add(v.ToString());
            return list;
        }
    }
}
