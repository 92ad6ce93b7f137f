// Stand-in for the game's server (see StandInServer.cs): friends (/api/friend/list, search, request, accept, reject,
// release) between the players the stand-in holds, each found by its short id. A request waits on the other
// player's list ("requests") until accepted (both become friends) or rejected. Refusals: an unknown id, oneself,
// a player already a friend or already asked, a full friend list (the friend limit of either side: hero_rank.json's
// frnd_reg_num for the rank where the row has one, else 20).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>Friends, by short id.</summary>
        public readonly HashSet<long> Friends = new HashSet<long>();
        /// <summary>Requests received and waiting, by the asker's short id, in order.</summary>
        public readonly List<long> FriendRequests = new List<long>();
    }

    public sealed partial class StandInServer
    {
        /// <summary>The friend limit of a player: hero_rank.json's frnd_reg_num for the rank, else 20.</summary>
        int FriendMax(Account a)
        {
            JsonObject row = Master.Row("hero_rank.json", "rank", a.Rank.ToString());
            long max = row == null ? 0 : Num(row, "frnd_reg_num");
            return max > 0 ? (int)max : 20;
        }

        JsonObject FriendAnswer(Account a)
        {
            var friends = new JsonArray();
            foreach (Account o in Accounts) if (a.Friends.Contains(o.ShortId)) friends.Add(PlayerEntry(o, "friend"));
            var requests = new JsonArray();
            foreach (long id in a.FriendRequests) {
                Account o = AccountByShortId(id);
                if (o != null) requests.Add(PlayerEntry(o, "request"));
            }
            return new JsonObject { ["friends"] = friends, ["requests"] = requests };
        }

        Account FriendTarget(Request r)
        {
            Account other = AccountByShortId(r.Long("player_id"));
            if (other == null || other == r.Account) throw new ApiError("GHR.FRIEND.NOT_FOUND");
            return other;
        }

        [Api("/api/friend/list")]
        object FriendList(Request r) { return FriendAnswer(r.Account); }

        /// <summary>The player of the short id, or no "player" when there is none (the game shows "no such id").</summary>
        [Api("/api/friend/search")]
        object FriendSearch(Request r)
        {
            Account other = AccountByShortId(r.Long("player_id"));
            var answer = new JsonObject();
            if (other != null && other != r.Account)
                answer["player"] = PlayerEntry(other, r.Account.Friends.Contains(other.ShortId) ? "friend" : "other");
            return answer;
        }

        [Api("/api/friend/request")]
        object FriendRequest(Request r)
        {
            Account a = r.Account, other = FriendTarget(r);
            if (a.Friends.Contains(other.ShortId)) throw new ApiError("GHR.FRIEND.ALREADY_FRIEND");
            if (other.FriendRequests.Contains(a.ShortId) || a.FriendRequests.Contains(other.ShortId)) throw new ApiError("GHR.FRIEND.ALREADY_REQUESTED");
            if (a.Friends.Count >= FriendMax(a)) throw new ApiError("GHR.FRIEND.LIMIT_MINE");
            if (other.Friends.Count >= FriendMax(other)) throw new ApiError("GHR.FRIEND.LIMIT_OPPONENT");
            other.FriendRequests.Add(a.ShortId);
            return new JsonObject();
        }

        [Api("/api/friend/accept")]
        object FriendAccept(Request r)
        {
            Account a = r.Account, other = FriendTarget(r);
            if (!a.FriendRequests.Remove(other.ShortId)) throw new ApiError("GHR.FRIEND.NOT_FOUND");
            if (a.Friends.Count >= FriendMax(a)) throw new ApiError("GHR.FRIEND.LIMIT_MINE");
            if (other.Friends.Count >= FriendMax(other)) throw new ApiError("GHR.FRIEND.LIMIT_OPPONENT");
            a.Friends.Add(other.ShortId);
            other.Friends.Add(a.ShortId);
            return FriendAnswer(a);
        }

        [Api("/api/friend/reject")]
        object FriendReject(Request r)
        {
            Account a = r.Account, other = FriendTarget(r);
            if (!a.FriendRequests.Remove(other.ShortId)) throw new ApiError("GHR.FRIEND.NOT_FOUND");
            return FriendAnswer(a);
        }

        [Api("/api/friend/release")]
        object FriendRelease(Request r)
        {
            Account a = r.Account, other = FriendTarget(r);
            if (!a.Friends.Remove(other.ShortId)) throw new ApiError("GHR.FRIEND.NOT_FOUND");
            other.Friends.Remove(a.ShortId);
            return FriendAnswer(a);
        }
    }
}
