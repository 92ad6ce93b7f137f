// Stand-in for the game's server (see StandInServer.cs): the in-memory state of one account, and the fields every
// answer carries. Each area file may add its own state to Account (a partial class) beside its handlers.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        // the account and its auth
        public string PlayerId;          // player_id
        public long ShortId;             // player_short_id
        public string DeviceId;          // device_id, kept by the game in its key store
        public readonly List<string> Devices = new List<string>();   // every device_id that signs in to this account
        public string AccessToken;       // "Authorization: das TOKEN"
        public long ViewerId;            // the platform's viewer id (/api/viewerid/set, provider_info)
        public string Password;          // the ID/password link (/dasc/idpw/v1/register); null: none
        public bool SignedUp;            // /api/player/signup done

        // the player record (/api/player/gets)
        public string Name = "";
        public int Sex;
        public string Message = "";
        public string Birthday = "1970-01-01 00:00:00";   // unset, in the form CPlayerProfile reads as unset
        public string PaymentBirthday = "";
        public int Rank = 1;
        public long RankExp;
        public int Ap;
        public DateTime ApUseTime;
        public int GameStones;           // free stones; paid stones are never granted here
        public int ExtraStones;
        public long Coins;
        public long FriendPoints;
        public int LoginContinuousDays;
        public int LoginTotalDays;
        public DateTime LastLogin;
        public JsonObject Options = new JsonObject();

        // possessions, each record in the form the game reads it, keyed by possession_id
        public readonly Dictionary<string, JsonObject> Characters = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, JsonObject> Fragments = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, JsonObject> HeroFragments = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, long> Items = new Dictionary<string, long>();    // item_id -> quantity

        // progress
        public readonly HashSet<string> Tutorials = new HashSet<string>();   // tutorial progress ids done
        public readonly List<string> LoginBonusDays = new List<string>();    // the days (yyyy-MM-dd, server day) a login bonus was given
        public JsonObject Parties = new JsonObject();                        // party number -> party, as /api/party/gets sends it

        public long NextPossession;
        /// <summary>A new possession id, unique within the account.</summary>
        public string NewPossessionId() { return PlayerId + "-" + (++NextPossession); }

        public long Item(string id) { long n; return Items.TryGetValue(id, out n) ? n : 0; }
        public void AddItem(string id, long n)
        {
            long have = Item(id) + n;
            if (have < 0) throw new ApiError("ITEM_SHORTAGE");
            if (have == 0) Items.Remove(id); else Items[id] = have;
        }
    }

    public sealed partial class StandInServer
    {
        readonly Dictionary<string, Account> m_AccountsByDevice = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> m_AccountsByToken = new Dictionary<string, Account>();
        readonly List<Account> m_Accounts = new List<Account>();

        /// <summary>Every account the stand-in holds (other players, for friends and supports).</summary>
        public IReadOnlyList<Account> Accounts { get { return m_Accounts; } }

        Account AccountByToken(string token)
        {
            Account a;
            return token != null && m_AccountsByToken.TryGetValue(token, out a) ? a : null;
        }

        Account AccountByDevice(string device)
        {
            Account a;
            return device != null && m_AccountsByDevice.TryGetValue(device, out a) ? a : null;
        }

        /// <summary>The account with this player_short_id; null if none.</summary>
        public Account AccountByShortId(long shortId)
        {
            return m_Accounts.Find(a => a.ShortId == shortId);
        }

        /// <summary>A new account with its first device (/das/register, /das/torvatra/v1/register). The player
        /// record is seeded at /api/player/signup.</summary>
        Account NewAccount()
        {
            var a = new Account();
            a.ShortId = 100000001 + m_Accounts.Count;
            a.PlayerId = Guid.NewGuid().ToString("N");
            m_Accounts.Add(a);
            NewDevice(a);
            return a;
        }

        /// <summary>A new device id for the account (a second device: /dasc/.../add_device).</summary>
        string NewDevice(Account a)
        {
            a.DeviceId = Guid.NewGuid().ToString("N");
            a.Devices.Add(a.DeviceId);
            m_AccountsByDevice[a.DeviceId] = a;
            return a.DeviceId;
        }

        /// <summary>A new access token for the account; the previous one stops working.</summary>
        string NewToken(Account a)
        {
            if (a.AccessToken != null) m_AccountsByToken.Remove(a.AccessToken);
            a.AccessToken = Guid.NewGuid().ToString("N");
            m_AccountsByToken[a.AccessToken] = a;
            return a.AccessToken;
        }

        /// <summary>The entry answer: the API server's base address, which is this server.</summary>
        [Api("/pass/entry/index", Auth = false)]
        object Entry(Request r) { return new JsonObject { ["url"] = Url }; }

        /// <summary>The fields every answer to a signed-in request carries (CNetworkRequest._CommonHeaderResponse).</summary>
        void Common(Account a, JsonObject answer)
        {
            if (answer["common_info"] == null) answer["common_info"] = CommonInfo();
        }

        /// <summary>common_info: the server time and where master data, assets, sounds and movies are fetched
        /// (Data.cs serves them). Each version is the hash of what is served, so a change to a table or to the
        /// asset list makes the game download again.</summary>
        JsonObject CommonInfo()
        {
            return new JsonObject {
                ["info_code"] = 0,
                ["info_level"] = 0,
                ["info_message"] = "",
                ["date_time"] = Now().ToString("yyyy-MM-dd HH:mm:ss"),
                ["master_md5"] = MasterVersion(),
                ["master_url"] = Url + "/",
                ["master_folder"] = MasterFolder,
                ["master_version"] = MasterVersion(),
                ["resource_url"] = Url + "/",
                ["resource_folder"] = AssetFolder,
                ["resource_version"] = AssetVersion(AssetFolder),
                ["sound_url"] = Url + "/",
                ["sound_folder"] = SoundFolder,
                ["sound_version"] = AssetVersion(SoundFolder),
                ["movie_url"] = Url + "/",
                ["movie_folder"] = MovieFolder,
                ["movie_version"] = AssetVersion(MovieFolder),
            };
        }
    }
}
