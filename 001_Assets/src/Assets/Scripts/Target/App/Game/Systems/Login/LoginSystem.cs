/*
 * Runs the loading screen between start-up and the lobby by starting asset-bundle preloading and a
 * login request side by side, then switching to the lobby once both have finished. ShowLoading
 * resets the gate flags, opens the loading window and starts both tasks. The preloader's callback
 * updates the progress bar and sets the preload flag. The login callback parses the response into
 * the session and sets the login flag. OnUpdate ticks the preloader every frame and, once all
 * three flags are true, shows the lobby and dismisses this system. A forced-upgrade or failed
 * login leaves the login flag false, so that handoff never happens.
 */
using System;
using Target.App.Game.Views;
using Assets.Target.App.Game.Controllors;

namespace Assets.Target.App.Game.Systems.Login
{
    using Assets.Target.App.Game.Systems.Device;
    using Assets.Target.App.Game.Systems.GameLobby;
    using Assets.Target.App.Game.Systems.Net;
    using Assets.Target.App.Game.Systems.Session;
    using global::DALRITRO.Basic.Json;

    class LoginSystem : global::DALRITRO.App.BaseSystem
    {
        /// <summary>
        /// True once every bundle reported by the preloader has loaded, that is, once the loaded
        /// fraction reaches 1.
        /// </summary>
        private bool mPreloadPassed = false;
        /// <summary>
        /// There is no separate upgrade step here: ShowLoading sets this true straight away, so
        /// only login and preload hold back the handoff.
        /// </summary>
        private bool mUpgradeCheckPassed = false;
        /// <summary>
        /// Holds the result of onHandleLoginResponse, written from the login request's callback.
        /// </summary>
        private bool mLoginPassed = false;

        /// <summary>
        /// Created by ShowLoading and closed in OnUnloaded; onAssetBundleLoaded writes progress
        /// into it.
        /// </summary>
        LoadingWindow mLoadingWindow = null;

        public LoginSystem(global::DALRITRO.App.SystemManager systemMgr) : base(systemMgr)
        {

        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            // The reference is cleared after closing so that a later unload does not close the
            // same window a second time.
            if (mLoadingWindow != null)
            {
                mLoadingWindow.Close();
                mLoadingWindow = null;
            }
        }

        protected override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);

            // The preloader singleton is advanced from this update, so it makes progress only
            // while this system is updating.
            AssetBundlePreloader.singleton.Update();
            // All three flags must be true. Dismiss comes after ShowLobby so the lobby already
            // exists when this system goes away.
            if (mLoginPassed && mPreloadPassed && mUpgradeCheckPassed)
            {
                GameLobbySystem gameLobbySys = Manager.Acquire<GameLobbySystem>();
                gameLobbySys.ShowLobby();

                Dismiss();
            }
        }

        public void ShowLoading()
        {
            mLoginPassed = false;
            mPreloadPassed = false;
            // The flags are reset here rather than in the constructor, so calling ShowLoading
            // again starts a fresh gate.
            mUpgradeCheckPassed = true;

            // The window is created before bundle loading starts because the bundle-loaded
            // callback writes into it.
            mLoadingWindow = CreateView<LoadingWindow>();
            
            // 开始loading
            doLoadBundles();   // 加载bundle

            NetSystem netSys = Manager.Acquire<NetSystem>();

            DeviceInfoSystem devSys = Manager.Acquire<DeviceInfoSystem>();
            mLoadingWindow.SetVersion(devSys.AppVersion);
            // The device ID and the sync client version identify the client. The lambda stores
            // true only for a usable, non-forced-upgrade response.
            NetworkHelper.RequestLogin(devSys.DeviceID, DALRITRO.Sync.SyncConfig.SYNC_CLIENT_VERSION, (response)=>
            {
                mLoginPassed = onHandleLoginResponse(response);
            });

        }

        private void doLoadBundles()
        {
            AssetBundlePreloader preloader = AssetBundlePreloader.singleton;
            // The handler is attached before BeginLoad so that no bundle-loaded notification is
            // missed.
            preloader.AssetBundleLoadedEvent += onAssetBundleLoaded;
            AssetBundlePreloader.singleton.BeginLoad();
        }

        private void onAssetBundleLoaded(AssetBundlePreloader preloader,
                                DALRITRO.Basic.BundleResource.ManifestType type,
                                string bundleName)
        {
            // Progress is loaded over total. For example, 3 of 4 gives 0.75, and 4 of 4 gives 1.0,
            // which sets the preload flag.
            float percent = (float)preloader.LoadedCount / (float)preloader.Count;
            if (percent >= 1.0f)
            {
                mPreloadPassed = true;
            }

            mLoadingWindow.SetProgressValue(percent);
        }

        private void onBlockWithForceUpgrade(string url)
        {

        }

        private void onSuggestUpgrade(String url)
        {

        }

        /// <summary>
        /// Reads the first element of the "rs" array. It returns its "url" only when "force_update"
        /// is true and the url is non-empty, and null in every other case.
        /// </summary>
        private string handleForceUpgrade(JSONObject data)
        {
            var forceUpdate = data.GetField("rs");
            if (null != forceUpdate && forceUpdate.IsArray && forceUpdate.list.Count > 0)
            {
                var updateField = forceUpdate[0];
                if(updateField == null)
                {
                    return null;
                }

                var isForce = updateField["force_update"];
                if(!isForce.ValueAsBool())
                {
                    return null;
                }

                var url = updateField["url"];
                if(!string.IsNullOrEmpty(url.ValueAsString()))
                {
                    return url.ValueAsString();
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the forced check, this reads "tip_update" and "url" from the top level of the
        /// response. It returns the url only when the flag is true and the url is non-empty.
        /// </summary>
        private string handleTipsUpgrade(JSONObject data)
        {
            var isShowTips = data.GetField("tip_update");
            var url = data.GetField("url");

            if (null != isShowTips && null != url && isShowTips.ValueAsBool())
            {
                string urlString = url.ValueAsString();
                
                if (!string.IsNullOrEmpty(urlString))
                {
                    return urlString;
                }
            }

            return null;
        }

        /// <summary>
        /// The checks run in this order: an error state or an empty body fails first; then a forced
        /// upgrade fails before any session data is written; then an upgrade tip is only reported,
        /// and login carries on to load the user data and succeed.
        /// </summary>
        private bool onHandleLoginResponse(HttpResponse response)
        {
            if (response.State == HttpResponse.StateType.Error
                || response.Data == null
                || response.Data.Count == 0)
            {
                return false;
            }

            //处理强制更新
            var forceUrl = handleForceUpgrade(response.Data);
            if(!string.IsNullOrEmpty(forceUrl))
            {
                onBlockWithForceUpgrade(forceUrl);
                return false;
            }

            //建议更新
            var tipUrl = handleTipsUpgrade(response.Data);
            if(!string.IsNullOrEmpty(tipUrl))
            {
                onSuggestUpgrade(tipUrl);
            }

            //处理玩家数据
            onHandleUserData(response);

            return true;
        }

        /// <summary>
        /// A key that is missing leaves that field at its default. Whole numbers are read as float
        /// and then cast, so any fraction is dropped, for example 2.9 becomes 2; pos is narrowed to
        /// short.
        /// </summary>
        private static UserSession.UserMap handleUserMap(JSONObject itemData)
        {
            UserSession.UserMap uMap = new UserSession.UserMap();
            var uid = itemData["uid"];
            if (null != uid)
            {
                uMap.Uid = (int)uid.ValueAsFloat();
            }

            var pos = itemData["pos"];
            if (null != pos)
            {
                uMap.Pos = (short)pos.ValueAsFloat();
            }

            var mapid = itemData["mapid"];
            if (null != mapid)
            {
                uMap.Mapid = (int)mapid.ValueAsFloat();
            }

            var endTime = itemData["end_time"];
            if (null != endTime)
            {
                uMap.EndTime = endTime.ValueAsLong();
            }

            var maxScore = itemData["max_score"];
            if (null != maxScore)
            {
                uMap.MaxScore = maxScore.ValueAsFloat();
            }

            var score = itemData["score"];
            if (null != score)
            {
                uMap.Score = score.ValueAsFloat();
            }

            return uMap;
        }

        /// <summary>
        /// Builds a role the same way as handleUserMap: fields that are absent stay at their
        /// defaults, and integer fields come from a float read that is truncated by the cast.
        /// </summary>
        private static UserSession.UserRole handleUserRole(JSONObject data)
        {
            UserSession.UserRole uRole = new UserSession.UserRole();

            var id = data["id"];
            if (null != id)
            {
                uRole.Id = (int)id.ValueAsFloat();
            }

            var uid = data["uid"];
            if (null != uid)
            {
                uRole.Uid = (int)uid.ValueAsFloat();
            }

            var roleID = data["roleid"];
            if (null != roleID)
            {
                uRole.Roleid = (int)roleID.ValueAsFloat();
            }

            var aLevel = data["attack_level"];
            if (null != aLevel)
            {
                uRole.AttackLevel = (int)aLevel.ValueAsFloat();
            }

            var lLevel = data["life_level"];
            if (null != lLevel)
            {
                uRole.LifeLevel = (int)lLevel.ValueAsFloat();
            }

            var pLevel = data["power_level"];
            if (null != pLevel)
            {
                uRole.PowerLevel = (int)pLevel.ValueAsFloat();
            }

            var createTime = data["create_time"];
            if (null != createTime)
            {
                uRole.CreateTime = createTime.ValueAsLong();
            }

            var updateTime = data["update_time"];
            if (null != updateTime)
            {
                uRole.UpdateTime = updateTime.ValueAsLong();
            }

            return uRole;
        }

        /// <summary>
        /// Writes the login response into the shared session. Each top-level scalar is applied only
        /// when it arrives as a JSON string. Points are parsed as long and then cast to int, and
        /// the tutorial stage is parsed as float and truncated.
        /// </summary>
        private void onHandleUserData(HttpResponse response)
        {
            SessionSystem session = Manager.Acquire<SessionSystem>();

            var uid = response.Data["uid"];
            if (uid != null && uid.IsString)
            {
                session.User.UserID = uid.ValueAsLong();
            }

            var nickName = response.Data["nickname"];
            if(nickName != null && nickName.IsString)
            {
                session.User.Nickname.Value = nickName.ValueAsString();
            }

            var point = response.Data["points"];
            if(point != null && point.IsString)
            {
                session.User.Points.Value = (int)point.ValueAsLong();
            }

            var tutorial = response.Data["tutorialstage"];
            if(tutorial != null && tutorial.IsString)
            {
                session.User.TutorialStage = (int)tutorial.ValueAsFloat();
            }

            var regTime = response.Data["reg_time"];
            if(regTime != null && regTime.IsString)
            {
                session.User.Regtime = regTime.ValueAsLong();
            }
            
            var score = response.Data["score"];
            if(score != null && score.IsString)
            {
                session.User.Score.Value = score.ValueAsFloat();
            }

            var rainbow = response.Data["rainbow"];
            if(rainbow != null && rainbow.IsString)
            {
                session.User.Rainbow.Value = rainbow.ValueAsFloat();
            }

            //UserMap
            var userMapData = response.Data["user_maps"];
            // The list is emptied first so that maps from an earlier login do not remain. Entries
            // are keyed by Pos, so two maps with the same pos leave only the last one.
            session.User.UserMaps.Clear();
            for (int i = 0; i < userMapData.Count; i++)
            {
                var mapdata = userMapData[i];
                var uMap = handleUserMap(mapdata);
                session.User.UserMaps[uMap.Pos] = uMap;
            }

            //UserRole
            var userRoleData = response.Data["user_roles"];
            // Cleared before refilling like the maps. Keyed by role Id, so a repeated id keeps the
            // last role.
            session.User.UserRoles.Clear();
            for (int i = 0; i < userRoleData.Count; i++)
            {
                var roleData = userRoleData[i];
                var uRole = handleUserRole(roleData);
                session.User.UserRoles[uRole.Id] = uRole;
            }
        }
    }
}
