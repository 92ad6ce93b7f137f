// Stand-in for the game's server (see StandInServer.cs): what the game downloads. Master data: every table of
// MasterData/, encoded by the game's own CSecurity.Encry as CMasterData reads it (CSecurity.Decrypt), listed with its
// md5 and length in <master folder>/s3.json (the Title's download check) and /api/data/index, sent by
// <master folder>/<file> and /api/data/gets. Assets: the asset lists the Download scene asks of resource_url,
// sound_url and movie_url (!Galvarex.txt, ...), naming the blank files of Assets.json, and those files (empty:
// the Unity stand-in makes every asset blank anyway).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        const string MasterFolder = "master";
        const string AssetFolder = "assets";
        const string SoundFolder = "sound";
        const string MovieFolder = "movie";

        readonly Dictionary<string, byte[]> m_Encoded = new Dictionary<string, byte[]>();
        JsonObject m_AssetLists;

        /// <summary>A table as the game downloads it: its JSON encoded by CSecurity.Encry.</summary>
        byte[] Encoded(string file)
        {
            byte[] bytes;
            if (!m_Encoded.TryGetValue(file, out bytes)) {
                string text = Master.Text(file);
                bytes = text == null ? null : Encoding.UTF8.GetBytes(SelbeDex.CSecurity.Encry(text));
                m_Encoded[file] = bytes;
            }
            return bytes;
        }

        static string Md5(byte[] bytes) { return SelbeDex.CSecurity.EncodeMD5(bytes); }

        /// <summary>The table list: file, md5 and length of each encoded table.</summary>
        JsonArray MasterList()
        {
            var list = new JsonArray();
            foreach (string file in Master.Files.OrderBy(f => f, StringComparer.Ordinal)) {
                byte[] b = Encoded(file);
                list.Add(new JsonObject {
                    ["file"] = file, ["md5"] = Md5(b),
                    ["data_length"] = b.Length, ["format_length"] = (b.Length + 4095) / 4096 * 4096,
                });
            }
            return list;
        }

        /// <summary>The master data's version: the hash of the table list, so any change to a table changes it.</summary>
        string MasterVersion()
        {
            return Md5(Encoding.UTF8.GetBytes(MasterList().ToJsonString()));
        }

        /// <summary>Assets.json: for each asset list file, the blank files it names.</summary>
        JsonObject AssetLists()
        {
            if (m_AssetLists == null) {
                string path = Path.Combine(AppContext.BaseDirectory, "Assets.json");
                m_AssetLists = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
                m_AssetLists ??= new JsonObject();
            }
            return m_AssetLists;
        }

        /// <summary>An asset list in the form CAssetDownloader reads: {"version", "contents": {name: {md5, size}}}.</summary>
        JsonObject AssetList(string folder, string list)
        {
            var contents = new JsonObject();
            if (AssetLists()[folder]?[list] is JsonArray names)
                foreach (JsonNode n in names) contents[n.ToString()] = new JsonObject { ["md5"] = Md5(new byte[0]), ["size"] = 0 };
            var answer = new JsonObject { ["contents"] = contents };
            answer["version"] = Md5(Encoding.UTF8.GetBytes(answer.ToJsonString()));
            return answer;
        }

        /// <summary>The version of a folder's assets: the hash of its lists.</summary>
        string AssetVersion(string folder)
        {
            var all = new StringBuilder();
            if (AssetLists()[folder] is JsonObject lists)
                foreach (var l in lists) all.Append(l.Key).Append(AssetList(folder, l.Key).ToJsonString());
            return Md5(Encoding.UTF8.GetBytes(all.ToString()));
        }

        [Api("/api/data/index")]
        object DataIndex(Request r) { return new JsonObject { ["lists"] = MasterList() }; }

        [Api("/api/data/gets")]
        object DataGets(Request r)
        {
            var data = new JsonArray();
            foreach (string file in r.Strs("files")) {
                byte[] b = Encoded(file);
                if (b == null) throw new ApiError("GHR.DATA.NOT_FOUND", 404);
                data.Add(new JsonObject { ["name"] = file, ["contents"] = Encoding.UTF8.GetString(b) });
            }
            return new JsonObject { ["data"] = data };
        }

        /// <summary>The master folder: s3.json (the table list) and each table, its name with or without "_md5".</summary>
        [Api("/" + MasterFolder + "/", Auth = false)]
        object MasterFile(Request r)
        {
            string file = r.Path.Substring(MasterFolder.Length + 2);
            if (file == "s3.json") return Encoding.UTF8.GetBytes(MasterList().ToJsonString());
            byte[] b = Encoded(file);
            int cut = file.LastIndexOf('_');
            if (b == null && cut > 0) b = Encoded(file.Substring(0, cut));
            if (b == null) throw new ApiError("NOT_FOUND", 404);
            return b;
        }

        object AssetFile(Request r, string folder)
        {
            string name = r.Path.Substring(r.Path.LastIndexOf('/') + 1);   // under a platform folder (StandaloneWindows64/) or not
            if (name.StartsWith("!")) {
                if (AssetLists()[folder]?[name] == null) throw new ApiError("NOT_FOUND", 404);
                return Encoding.UTF8.GetBytes(AssetList(folder, name).ToJsonString());
            }
            int cut = name.LastIndexOf('_');
            string bare = cut > 0 && name.Substring(cut + 1).Length == 32 ? name.Substring(0, cut) : name;
            if (AssetLists()[folder] is JsonObject lists)
                foreach (var l in lists)
                    if (l.Value is JsonArray names && names.Any(n => n.ToString() == bare)) return new byte[0];
            throw new ApiError("NOT_FOUND", 404);
        }

        [Api("/" + AssetFolder + "/", Auth = false)]
        object Asset(Request r) { return AssetFile(r, AssetFolder); }

        [Api("/" + SoundFolder + "/", Auth = false)]
        object Sound(Request r) { return AssetFile(r, SoundFolder); }

        [Api("/" + MovieFolder + "/", Auth = false)]
        object Movie(Request r) { return AssetFile(r, MovieFolder); }
    }
}
