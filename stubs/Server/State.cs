// Stand-in for the game's server (see StandInServer.cs): the accounts kept across runs. Where GALVAREX_SERVER_STATE
// names a folder, the stand-in reads its accounts from accounts.json there when it starts and writes them back after
// each request that went through, so a second host run (a new stand-in) knows the first run's accounts: the same data
// root logs in again, and an ID/password brings the account to a fresh data root. Every field of Account (those the
// area files add too) is kept, each written as System.Text.Json writes its type. The port is kept beside them (port),
// and the next run listens on it again while it is free, so the master and asset URLs of common_info stay the same and
// a game that skips the Download scene (a battle resumed at the start) finds its data current. Without the variable, the
// state lives as long as the stand-in.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>The file the accounts are kept in; null: memory only.</summary>
        public string StateFile;

        /// <summary>Fields of the area files' own record classes (e.g. a search run) are written too.</summary>
        static readonly JsonSerializerOptions StateJson = new JsonSerializerOptions { IncludeFields = true };

        static readonly FieldInfo[] AccountFields =
            typeof(Account).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>Reads the accounts of GALVAREX_SERVER_STATE, if set.</summary>
        void LoadState()
        {
            string folder = Environment.GetEnvironmentVariable("GALVAREX_SERVER_STATE");
            if (string.IsNullOrEmpty(folder)) return;
            Directory.CreateDirectory(folder);
            StateFile = Path.Combine(folder, "accounts.json");
            if (!File.Exists(StateFile)) return;
            foreach (JsonNode node in JsonNode.Parse(File.ReadAllText(StateFile)).AsArray()) {
                var a = new Account();
                foreach (FieldInfo f in AccountFields)
                    if (node[f.Name] != null) f.SetValue(a, node[f.Name].Deserialize(f.FieldType, StateJson));
                m_Accounts.Add(a);
                foreach (string d in a.Devices) m_AccountsByDevice[d] = a;
                if (a.AccessToken != null) m_AccountsByToken[a.AccessToken] = a;
            }
        }

        /// <summary>The port the state's last run listened on; 0 if none.</summary>
        int KeptPort()
        {
            int port;
            return StateFile != null && File.Exists(PortFile) && int.TryParse(File.ReadAllText(PortFile), out port) ? port : 0;
        }

        void KeepPort(string url)
        {
            if (StateFile != null) File.WriteAllText(PortFile, new Uri(url).Port.ToString());
        }

        string PortFile { get { return Path.Combine(Path.GetDirectoryName(StateFile), "port"); } }

        /// <summary>Writes every account to the state file, if there is one.</summary>
        void SaveState()
        {
            if (StateFile == null) return;
            var list = new JsonArray();
            foreach (Account a in m_Accounts) {
                var o = new JsonObject();
                foreach (FieldInfo f in AccountFields) o[f.Name] = JsonSerializer.SerializeToNode(f.GetValue(a), f.FieldType, StateJson);
                list.Add(o);
            }
            File.WriteAllText(StateFile + ".new", list.ToJsonString());
            File.Move(StateFile + ".new", StateFile, true);
        }
    }
}
