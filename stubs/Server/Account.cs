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
        public string AccessToken;       // "Authorization: das TOKEN"
        public long ViewerId;            // the platform's viewer id (/api/viewerid/set)

        // the player record (/api/player/gets)
        public string Name = "";
        public int Sex;
        public string Message = "";
        public string Birthday = "";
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
        public readonly Dictionary<string, long> Items = new Dictionary<string, long>();    // item_id -> quantity

        // progress
        public readonly HashSet<string> Tutorials = new HashSet<string>();   // tutorial progress ids done

        long m_NextPossession;
        /// <summary>A new possession id, unique within the account.</summary>
        public string NewPossessionId() { return PlayerId + "-" + (++m_NextPossession); }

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

        /// <summary>The entry answer: the API server's base address, which is this server.</summary>
        [Api("/pass/entry/index", Auth = false)]
        object Entry(Request r) { return new JsonObject { ["url"] = Url }; }

        /// <summary>The fields every answer to a signed-in request carries (CNetworkRequest._CommonHeaderResponse).</summary>
        void Common(Account a, JsonObject answer)
        {
            if (answer["common_info"] == null) answer["common_info"] = CommonInfo();
        }

        /// <summary>common_info: the server time and where master data, assets, sounds and movies are fetched.</summary>
        JsonObject CommonInfo()
        {
            return new JsonObject {
                ["date_time"] = Now().ToString("yyyy-MM-dd HH:mm:ss"),
            };
        }
    }
}
