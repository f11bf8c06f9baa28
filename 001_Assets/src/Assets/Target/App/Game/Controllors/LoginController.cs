/*
 * Sends a login command through the shared HttpClient, turns the JSON reply into a LoginResult,
 * and on success copies the user's fields, maps and roles into HttpClient.singleton.Session. Login
 * stores the caller's callback and sends the command. The client later calls
 * onHandleLoginResponse, which runs handleResponse, updates the session only when the result is
 * Done, and hands the result to the stored callback once. handleResponse checks in this order:
 * connection failure, then a forced upgrade (which returns early), then an optional upgrade tip,
 * then each user field. The static HandleUserMapArray, HandleUserRole and HandleUserRoleArray
 * helpers turn JSON arrays into session records and can be used on their own.
 */
using DALRITRO.Basic.Logging;
using System;
using DALRITRO.Network.Http;

namespace Assets.Target.App.Game.Controllors
{
    public class LoginController
    {
        // Singleton
        //--------------------------------------
        static private LoginController m_Singleton;

        /// <summary>
        /// Holds the callback for the login in flight and is cleared after one call. A second Login
        /// before the reply arrives replaces it, so only the latest caller is notified.
        /// </summary>
        protected Action<LoginResult> mCallbackWhichOnlyCallOnce;
        // constructor =============================
        public LoginController()
        {
        }
        // property =============================
        static public LoginController singleton {
            // Created lazily on first read. The public constructor still allows separate
            // instances, and each one keeps its own stored callback.
            get {
                if (m_Singleton == null) {
                    m_Singleton = new LoginController();
                }
                return m_Singleton;
            }
        }
        // method ===============================
        private void Log(string format, params object[] para)
        {
            // The message is formatted only when the login log toggle is on. It is then wrapped in
            // a cyan rich-text color tag with the class name.
            if (Common.Tools.DebugToggles.LoginLogEnabled)
            {
                SCLogger.Log("<color=#00FFFF>{0}:{1}</color>", GetType().Name, string.Format(format, para));
            }
        }

        public void Login(Action<LoginResult> callback)
        {
            var cmd = new HttpCommand();
            cmd.Name = "ul";
            // Params are filled in this order: the session user token as deviceId, the sync client
            // version as blv, then every device info pair. A device info key equal to an earlier
            // one overwrites it because that loop runs last.
            cmd.Params["deviceId"] = HttpClient.singleton.Session.UserToken;
            cmd.Params["blv"] = DALRITRO.Sync.SyncConfig.SYNC_CLIENT_VERSION;
            foreach (var pair in DALRITRO.UnityExtention.DeviceExtension.GetDeviceInfo())
            {
                cmd.Params[pair.Key] = pair.Value;
            }
            cmd.OnResponse = onHandleLoginResponse;
            cmd.Timeout = 10;
            // The callback is stored before sending, so it is already in place however soon the
            // response handler runs.
            mCallbackWhichOnlyCallOnce = callback;
            HttpClient.singleton.SendCommand(cmd);
        }

        // return url if force upgrade
        protected string handleForceUpgrade(DALRITRO.Basic.Json.JSONObject data)
        {
            // A forced upgrade is read only from the first entry of the "rs" array. That entry
            // needs force_update true and a non-empty url, otherwise null is returned, so a
            // missing or empty array means no forced upgrade.
            var rs = data.GetField("rs");
            if (rs != null)
            {
                if (rs.IsArray)
                {
                    if (rs.list.Count > 0)
                    {
                        var server = rs[0];
                        if (server == null) {
                            return null;
                        }
                        var forceUpdate = server["force_update"];
                        if (!forceUpdate.ValueAsBool()) {
                            return null;
                        }
                        var url = server["url"];
                        var urlText = url.ValueAsString();
                        if (!string.IsNullOrEmpty(urlText))
                        {
                            return urlText;
                        }
                    }
                }
            }
            return null;
        }

        protected string handleTipsUpgrade(DALRITRO.Basic.Json.JSONObject data)
        {
            // Unlike the forced check, the tip flag and its url sit at the top level of the reply.
            // Both must be present, with the flag true and the url non-empty, or null comes back.
            var tipUpdate = data.GetField("tip_update");
            var url = data.GetField("url");
            if (tipUpdate != null && url != null)
            {
                if (tipUpdate.ValueAsBool())
                {
                    var urlText = url.ValueAsString();
                    if (!string.IsNullOrEmpty(urlText))
                    {
                        return urlText;
                    }
                }
            }
            return null;
        }

        public static HttpSession.UserMap[] HandleUserMapArray(DALRITRO.Basic.Json.JSONObject data)
        {
            // The result has one entry per JSON element, and a key missing from an element leaves
            // that field at its UserMap default. Numbers are read as floats and then cast, so a
            // uid of 12.0 becomes 12 and pos is narrowed to short.
            var um = new HttpSession.UserMap[data.Count];
            for (int i = 0; i<data.Count; ++i)
            {
                var um_ = data[i];
                um[i] = new HttpSession.UserMap();
                var uid = um_["uid"];
                if (uid != null)
                {
                    um[i].Uid = (int)uid.ValueAsFloat();
                }
                var pos = um_["pos"];
                if (pos != null)
                {
                    um[i].Pos = (short)pos.ValueAsFloat();
                }
                var mapid = um_["mapid"];
                if (mapid != null)
                {
                    um[i].Mapid = (int)mapid.ValueAsFloat();
                }
                var endTime = um_["end_time"];
                if (endTime != null)
                {
                    um[i].EndTime = endTime.ValueAsLong();
                }
                var maxScore = um_["max_score"];
                if (maxScore != null)
                {
                    um[i].MaxScore = maxScore.ValueAsFloat();
                }
                var score = um_["score"];
                if (score != null)
                {
                    um[i].Score = score.ValueAsFloat();
                }
            }
            return um;
        }

        public static HttpSession.UserRole HandleUserRole(DALRITRO.Basic.Json.JSONObject data)
        {
            // Every key is optional. Integer fields go through ValueAsFloat and a cast, while
            // create_time and update_time are read as longs.
            var ur = new HttpSession.UserRole();
            var id = data["id"];
            if (id != null)
            {
                ur.Id = (int)id.ValueAsFloat();
            }
            var uid = data["uid"];
            if (uid != null)
            {
                ur.Uid = (int)uid.ValueAsFloat();
            }
            var roleid = data["roleid"];
            if (roleid != null)
            {
                ur.Roleid = (int)roleid.ValueAsFloat();
            }
            var attackLevel = data["attack_level"];
            if (attackLevel != null)
            {
                ur.AttackLevel = (int)attackLevel.ValueAsFloat();
            }
            var lifeLevel = data["life_level"];
            if (lifeLevel != null)
            {
                ur.LifeLevel = (int)lifeLevel.ValueAsFloat();
            }
            var powerLevel = data["power_level"];
            if (powerLevel != null)
            {
                ur.PowerLevel = (int)powerLevel.ValueAsFloat();
            }
            var createTime = data["create_time"];
            if (createTime != null)
            {
                ur.CreateTime = createTime.ValueAsLong();
            }
            var updateTime = data["update_time"];
            if (updateTime != null)
            {
                ur.UpdateTime = updateTime.ValueAsLong();
            }
            return ur;
        }

        public static HttpSession.UserRole[] HandleUserRoleArray(DALRITRO.Basic.Json.JSONObject data)
        {
            // Element i maps to entry i, so the array keeps the server's order and length.
            var ur = new HttpSession.UserRole[data.Count];
            for (int i = 0; i<data.Count; ++i)
            {
                ur[i] = HandleUserRole(data[i]);
            }
            return ur;
        }

        protected LoginResult handleResponse(HttpResponse response)
        {
            var rst = new LoginResult();
            // An HTTP error, or a missing or empty body, sets only ConnectFailed and leaves Done
            // false.
            if (response.IsHttpError || response.Data == null || response.Data.Count == 0)
            {
                rst.ConnectFailed = true;
                return rst;
            }
            // handle upgrade
            var urlForceUpgrade = handleForceUpgrade(response.Data);
            // A forced upgrade returns at once with Done false, so no user data is read and the
            // session is left as it was.
            if (!string.IsNullOrEmpty(urlForceUpgrade))
            {
                rst.NeedForceUpgrade = true;
                rst.UpgradeUrl = urlForceUpgrade;
                return rst;
            }
            var urlTipsUpgrade = handleTipsUpgrade(response.Data);
            // A tip upgrade only flags the result and parsing goes on, so the login can still
            // finish with Done true.
            if (!string.IsNullOrEmpty(urlTipsUpgrade))
            {
                rst.NeedTipsUpgrade = true;
                rst.UpgradeUrl = urlTipsUpgrade;
            }
            // UserId
            var _uid = response.Data["uid"];
            if (_uid != null)
            {
                // Each scalar is accepted only when the JSON holds it as a string. A value sent as
                // a bare number is skipped and keeps its default, for example zero points.
                if (_uid.IsString)
                {
                    rst.UserId = _uid.ValueAsLong();
                }
            }
            // nickname
            var _nickname = response.Data["nickname"];
            if (_nickname != null)
            {
                if (_nickname.IsString)
                {
                    rst.Nickname = _nickname.ValueAsString();
                }
            }
            // points
            var _points = response.Data["points"];
            if (_points != null)
            {
                if (_points.IsString)
                {
                    rst.Points = (int)_points.ValueAsLong();
                }
            }
            // tutorial stage
            var _tutorialstage = response.Data["tutorialstage"];
            if (_tutorialstage != null)
            {
                if (_tutorialstage.IsString)
                {
                    rst.TutorialStage = (int)_tutorialstage.ValueAsFloat();
                }
            }
            // regtime
            var _regtime = response.Data["reg_time"];
            if (_regtime != null)
            {
                if (_regtime.IsString)
                {
                    rst.Regtime = _regtime.ValueAsLong();
                }
            }
            // score
            var _score = response.Data["score"];
            if (_score != null)
            {
                if (_score.IsString)
                {
                    rst.Score = _score.ValueAsFloat();
                }
            }
            // rainbow
            var _rainbow = response.Data["rainbow"];
            if (_rainbow != null)
            {
                if (_rainbow.IsString)
                {
                    rst.Rainbow = _rainbow.ValueAsFloat();
                }
            }
            // usermaps
            var _usermaps = response.Data["user_maps"];
            // A missing or non-array list becomes an empty array instead of null, here and for
            // user_roles below. onHandleLoginResponse relies on this when it loops over UserRoles.
            if (_usermaps != null && _usermaps.IsArray)
            {
                rst.UserMaps = HandleUserMapArray(_usermaps);
            } else {
                rst.UserMaps = new HttpSession.UserMap[0];
            }
            // userroles
            var _userroles = response.Data["user_roles"];
            if (_userroles != null && _userroles.IsArray)
            {
                rst.UserRoles = HandleUserRoleArray(_userroles);
            } else {
                rst.UserRoles = new HttpSession.UserRole[0];
            }

            Log("onHandleLoginResponse:{0}", response);
            Log("onHandleLoginResponse:sesion:{0}[{1}] points:{2}", rst.UserId, rst.Nickname, rst.Points);
            // Done is set only here, after every field has been read. Any result without it should
            // be treated as invalid.
            rst.Done = true;
            return rst;
        }

        protected void onHandleLoginResponse(HttpResponse response)
        {
            var rst = this.handleResponse(response);
            // Session fields are overwritten only after a full parse. On connection failure or a
            // forced upgrade the previous session data stays.
            if (rst.Done) {
                HttpClient.singleton.Session.Nickname = rst.Nickname;
                HttpClient.singleton.Session.Points = rst.Points;
                HttpClient.singleton.Session.UserId = rst.UserId;
                HttpClient.singleton.Session.TutorialStage = rst.TutorialStage;
                HttpClient.singleton.Session.Regtime = rst.Regtime;
                HttpClient.singleton.Session.Score = rst.Score;
                HttpClient.singleton.Session.Rainbow = rst.Rainbow;
                HttpClient.singleton.Session.UserMaps = rst.UserMaps;
                for (int i=0; i<rst.UserRoles.Length; ++i) {
                    var ur = rst.UserRoles[i];
                    // Each role is stored under its own Id. A repeated Id, within the list or from
                    // an earlier login, replaces the older entry.
                    HttpClient.singleton.Session.UserRoles[ur.Id] = ur;
                }
            }
            // The callback runs for every outcome, including connection failure and forced
            // upgrade, so the caller must check the flags. Nulling it afterwards keeps a repeated
            // response from reaching it a second time.
            if (mCallbackWhichOnlyCallOnce != null) {
                mCallbackWhichOnlyCallOnce(rst);
                mCallbackWhichOnlyCallOnce = null;
            }
        }

        // class ===============================
        public class LoginResult
        {
            /// <summary>
            /// The setters are internal, so only code in the same assembly fills a result and
            /// outside readers see it as read-only.
            /// </summary>
            public bool ConnectFailed {get; internal set;}
            public bool NeedForceUpgrade {get; internal set;}
            public bool NeedTipsUpgrade {get; internal set;}
            public string UpgradeUrl {get; internal set;}
            public long UserId {get; internal set;}
            public string Nickname {get; internal set;}
            public long Points {get; internal set;}
            public int TutorialStage {get; internal set;}
            // PS: if Done == false, the result is invalid
            public bool Done {get; internal set;}
            public long Regtime {get; internal set;}
            public float Score {get; internal set;}
            public float Rainbow {get; internal set;}
            public HttpSession.UserMap[] UserMaps {get; internal set;}
            public HttpSession.UserRole[] UserRoles {get; internal set;}
        }
    }
}
