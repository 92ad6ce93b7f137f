// Stand-in for the game's server (see StandInServer.cs): the master data it serves and reads its rules from. Every
// table that CMasterData lists is a plain JSON file under MasterData/ (copied beside the server's assembly), named
// as CMasterData names it (e.g. "heroine.json"), holding a list of rows in the form its D* class reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class MasterData
    {
        readonly Dictionary<string, string> m_Text = new Dictionary<string, string>();
        readonly Dictionary<string, JsonArray> m_Rows = new Dictionary<string, JsonArray>();

        /// <summary>The folder the tables are read from.</summary>
        public readonly string Folder;

        public MasterData(string folder)
        {
            Folder = folder;
            if (!Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*.json")) {
                string text = File.ReadAllText(file);
                m_Text[Path.GetFileName(file)] = text;
            }
        }

        /// <summary>The table files, by file name.</summary>
        public IEnumerable<string> Files { get { return m_Text.Keys; } }

        /// <summary>A table's text as it stands in its file; null if there is no such table.</summary>
        public string Text(string file) { string t; return m_Text.TryGetValue(file, out t) ? t : null; }

        /// <summary>A table's rows; an empty list if there is no such table.</summary>
        public JsonArray Rows(string file)
        {
            JsonArray rows;
            if (!m_Rows.TryGetValue(file, out rows)) {
                string text = Text(file);
                rows = text == null ? new JsonArray() : JsonNode.Parse(text) as JsonArray ?? new JsonArray();
                m_Rows[file] = rows;
            }
            return rows;
        }

        /// <summary>The first row of a table whose key field has the value; null if none.</summary>
        public JsonObject Row(string file, string key, string value)
        {
            foreach (JsonNode row in Rows(file))
                if (row is JsonObject o && o[key] != null && o[key].ToString() == value) return o;
            return null;
        }

        /// <summary>Every row of a table whose key field has the value.</summary>
        public List<JsonObject> Where(string file, string key, string value)
        {
            var list = new List<JsonObject>();
            foreach (JsonNode row in Rows(file))
                if (row is JsonObject o && o[key] != null && o[key].ToString() == value) list.Add(o);
            return list;
        }
    }

    public sealed partial class StandInServer
    {
        /// <summary>The master data, from MasterData/ beside the server's assembly.</summary>
        public readonly MasterData Master = new MasterData(Path.Combine(AppContext.BaseDirectory, "MasterData"));
    }
}
