/*
 * Builds named HTTP requests through NetSystem, fills their parameters from the arguments and the
 * session, and hands each response to the caller's callback. Room messages skip HTTP and go
 * straight to the battle room agent. Every call looks the systems up afresh from AppBase.Instance,
 * so nothing is cached between requests and the app must already be running.
 */
using System;
using UniRx;

namespace Assets.Target.App.Game.Systems.Net
{
    using Assets.Target.App.Game.Systems.Session;
    using global::DALRITRO.App;

    /// <summary>
    /// 系统架构下的网络请求: HTTP 命令经 NetSystem, 房间消息经 BattleSystem 的房间代理
    /// </summary>
    public static class NetworkHelper
    {
        private static SystemManager Systems
        {
            get { return AppBase.Instance.Systems; }
        }

        /// <summary>
        /// Each call acquires NetSystem anew and asks its HTTP client for a fresh request keyed by
        /// the short command name.
        /// </summary>
        private static HttpRequest createRequest(string name)
        {
            NetSystem netSys = Systems.Acquire<NetSystem>();
            return netSys.HTTP.Request(name);
        }

        /// <summary>
        /// Subscribes to the request's observable and forwards every response; a null callback is
        /// allowed and just drops the responses.
        /// </summary>
        private static void send(HttpRequest request, Action<HttpResponse> callback)
        {
            request.AsObservable().Subscribe(response =>
            {
                if (callback != null)
                {
                    callback(response);
                }
            });
        }

        /// <summary>
        /// 登录
        /// </summary>
        public static void RequestLogin(string deviceId, int clientVersion, Action<HttpResponse> callback)
        {
            HttpRequest request = createRequest("ul");
            request.Params["deviceId"] = deviceId;
            request.Params["blv"] = clientVersion;
            // Device info is copied after deviceId and blv, so a device key with either name would
            // overwrite those values.
            foreach (var pair in global::DALRITRO.UnityExtention.DeviceExtension.GetDeviceInfo())
            {
                request.Params[pair.Key] = pair.Value;
            }
            send(request, callback);
        }

        /// <summary>
        /// 请求匹配战斗, 应答里有房间服务器地址(serverInfo)
        /// </summary>
        public static void RequestMatchingFigth(Action<HttpResponse> callback)
        {
            SessionSystem session = Systems.Acquire<SessionSystem>();

            HttpRequest request = createRequest("rf");
            // Both values are read from the session at call time, so the battle model and the user
            // must be set before matching.
            request.Params["model"] = session.Battle.Model;
            request.Params["uid"] = session.User.UserID;
            send(request, callback);
        }

        /// <summary>
        /// 修改昵称, 应答为新昵称(nickname)或错误码(code)
        /// </summary>
        public static void RequestChangeNickname(string nickname, Action<HttpResponse> callback)
        {
            SessionSystem session = Systems.Acquire<SessionSystem>();

            HttpRequest request = createRequest("cn");
            request.Params["uid"] = session.User.UserID;
            request.Params["nickname"] = nickname;
            send(request, callback);
        }

        /// <summary>
        /// 通知房间: 该玩家(或其机器人)已载入战斗
        /// </summary>
        public static void SFS_RequestBattleLoaded(int playerId)
        {
            var agent = Systems.Acquire<BattleSystem>().m_BattleRoomAgent;
            // Without a room agent the notice is dropped silently, and no error reaches the
            // caller.
            if (agent == null)
            {
                return;
            }

            com.selritor.moba.entitys.c2c_BattleLoaded msg = new com.selritor.moba.entitys.c2c_BattleLoaded();
            msg.setPlayerid(playerId);

            agent.sendRequest<com.selritor.moba.entitys.c2c_BattleLoaded>(msg);
        }
    }
}
