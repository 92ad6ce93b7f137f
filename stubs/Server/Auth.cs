// Stand-in for the game's server (see StandInServer.cs): its device authentication (DAS) and account connection
// (DASC) paths. An account is made by a device register; the device id (kept by the game in its DeviceKit key store)
// gets an access token. The platform account (TORVATRA, provider_info.torvatra_viewer_id) is linked to an account
// only where the game passes a viewer id: 0 is no platform account (the host passes none), so each new device
// registers a new account there. An ID/password (the player's short id and a password set in Home's
// DeviceRegister) brings the account to another device.
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Seconds an access token lasts (the game asks a new one 20 s before).</summary>
        const int TokenSeconds = 3600;

        static long ViewerOf(Request r)
        {
            var p = r.Obj("provider_info");
            long v;
            return p["torvatra_viewer_id"] != null && long.TryParse(p["torvatra_viewer_id"].ToString(), out v) ? v : 0;
        }

        Account AccountByViewer(long viewer)
        {
            return viewer == 0 ? null : m_Accounts.Find(a => a.ViewerId == viewer);
        }

        static JsonObject DeviceAnswer(Account a, string device)
        {
            return new JsonObject { ["device_id"] = device, ["player_id"] = a.PlayerId };
        }

        JsonObject TokenAnswer(string device)
        {
            Account a = AccountByDevice(device);
            if (a == null) throw new ApiError("DAS.AUTHENTICATION.DEVICE_NOT_FOUND", 401);
            return new JsonObject { ["access_token"] = NewToken(a), ["expires_in"] = TokenSeconds };
        }

        /// <summary>A new device with a new account (WebRequest.RegisterDevice).</summary>
        [Api("/das/register", Auth = false)]
        object Register(Request r)
        {
            Account a = NewAccount();
            return DeviceAnswer(a, a.DeviceId);
        }

        [Api("/das/access_token", Auth = false)]
        object AccessToken(Request r) { return TokenAnswer(r.Str("device_id")); }

        /// <summary>A new device and account for the platform account; refused when the platform account has one
        /// (the game then adds this device to it).</summary>
        [Api("/das/torvatra/v1/register", Auth = false)]
        object TorvatraRegister(Request r)
        {
            long viewer = ViewerOf(r);
            if (AccountByViewer(viewer) != null) throw new ApiError("DAS.PROVIDER.PLAYER_EXISTS", 409);
            Account a = NewAccount();
            a.ViewerId = viewer;
            return DeviceAnswer(a, a.DeviceId);
        }

        [Api("/das/torvatra/v1/access_token", Auth = false)]
        object TorvatraAccessToken(Request r) { return TokenAnswer(r.Str("device_id")); }

        /// <summary>This device joins the platform account's game account; none: DEVICE_DOES_NOT_EXIST, which the
        /// game takes as "sign up".</summary>
        [Api("/dasc/torvatra/v1/torvatra/v1/add_device", Auth = false)]
        object TorvatraAddDevice(Request r)
        {
            Account a = AccountByViewer(ViewerOf(r));
            if (a == null) throw new ApiError("DAS.CONNECT.DEVICE_DOES_NOT_EXIST", 404);
            return DeviceAnswer(a, NewDevice(a));
        }

        /// <summary>The ID/password the player sets in Home's DeviceRegister: the player's short id and a password.</summary>
        [Api("/dasc/idpw/v1/register")]
        object IdPwRegister(Request r)
        {
            string password = r.Str("user_secret");
            if (r.Str("user_id") != r.Account.ShortId.ToString()) throw new ApiError("DASC.IDPW.INVALID_USER", 400);
            if (password.Length == 0) throw new ApiError("DASC.IDPW.INVALID_SECRET", 400);
            r.Account.Password = password;
            return new JsonObject();
        }

        /// <summary>The account of an ID/password; a wrong pair is refused.</summary>
        Account AccountByIdPw(Request r)
        {
            JsonObject c = r.Obj("connect_info");
            long id;
            Account a = long.TryParse(c["user_id"]?.ToString(), out id) ? AccountByShortId(id) : null;
            if (a == null || a.Password == null || a.Password != c["user_secret"]?.ToString())
                throw new ApiError("DASC.IDPW.AUTHENTICATION_FAILED", 401);
            return a;
        }

        /// <summary>Recover: this device joins the account of the ID/password.</summary>
        [Api("/dasc/torvatra/v1/idpw/v1/add_device", Auth = false)]
        object IdPwAddDevice(Request r)
        {
            Account a = AccountByIdPw(r);
            long viewer = ViewerOf(r);
            if (viewer != 0 && a.ViewerId == 0 && AccountByViewer(viewer) == null) a.ViewerId = viewer;
            return DeviceAnswer(a, NewDevice(a));
        }

        /// <summary>Links the platform account and this device to the account of the ID/password.</summary>
        [Api("/dasc/torvatra/v1/idpw/v1/connect", Auth = false)]
        object IdPwConnect(Request r)
        {
            Account a = AccountByIdPw(r);
            long viewer = ViewerOf(r);
            Account other = AccountByViewer(viewer);
            if (other != null && other != a) throw new ApiError("DAS.PROVIDER.PLAYER_EXISTS", 409);
            if (viewer != 0) a.ViewerId = viewer;
            string device = r.Str("device_id");
            if (device.Length > 0 && AccountByDevice(device) == null) { a.Devices.Add(device); m_AccountsByDevice[device] = a; }
            return new JsonObject();
        }

        /// <summary>Unlinks the platform account from the account of the ID/password.</summary>
        [Api("/dasc/torvatra/v1/idpw/v1/disconnect", Auth = false)]
        object IdPwDisconnect(Request r)
        {
            Account a = AccountByIdPw(r);
            a.ViewerId = 0;
            return new JsonObject();
        }
    }
}
