/*
 * Drives the role-upgrade window and sends role-upgrade requests to the HTTP server. Init stores
 * the profession and shows the window cached in OnLoad. RequestRoleUpgrade fills in the session's
 * user id and passes everything to the static HttpRequestRoleUpgrade. That method builds an "rug"
 * command, and its response handler either shows an alert for server error codes or stores the
 * returned role in the session and subtracts the upgrade cost from the session's Rainbow balance.
 * Both outcomes finish by calling the caller's callback.
 */
using System;
using Assets.Target.App.Game.Controllors;
using DALRITRO.App;
using DALRITRO.Basic;
using DALRITRO.Basic.Logging;
using DALRITRO.Network.Http;
using DALRITRO.Sync.Data;
using DALRITRO.View;
using Target.App.Game.SCGenerated;
using Target.App.Game.Views;
using UnityEngine;
using UnityEngine.UI;
using UT_Windows;
using UT_Data;
using RoleUpgradeWindow = UT_Windows.RoleUpgradeWindow;

namespace UT_Modules
{
    [Window(typeof(UT_Windows.RoleUpgradeWindow), true)]
    public class RoleUpgradeModule : Module
    {
        RoleUpgradeWindow m_targetWindow;
        public int Profession { get; private set; }
        protected override void OnLoad()
        {
            base.OnLoad();
            // A direct cast, unlike "as", throws at load time if the module's window is not a
            // RoleUpgradeWindow.
            m_targetWindow = (RoleUpgradeWindow)m_window;
        }
        public void Init(int profession)
        {
            // Profession is only recorded here; the window can read it back through the public
            // getter once it is shown.
            Profession = profession;
            m_targetWindow.Show();
        }

        public void RequestRoleUpgrade(int userRoleId, RoleUpgradeWindow.UpgradeState type, int nextLevel, Action onResponse)
        {
            HttpRequestRoleUpgrade(HttpClient.singleton.Session.UserId, userRoleId, type, nextLevel, onResponse);
        }

        /// <summary>
        /// Static, so it can be called without a loaded module; all of its results go to the shared
        /// HttpClient session and to alert windows.
        /// </summary>
        public static void HttpRequestRoleUpgrade(long uid, int userRoleId, RoleUpgradeWindow.UpgradeState type, int nextLevel, Action onResponse)
        {
            var cmd = new HttpCommand();
            cmd.Name = "rug";
            cmd.Params["uid"] = uid;
            cmd.Params["id"] = userRoleId;

            // Any UpgradeState other than the three listed leaves the type parameter as an empty
            // string.
            string sTyp = string.Empty;
            switch (type)
            {
                case RoleUpgradeWindow.UpgradeState.Attack: sTyp = "attack"; break;
                case RoleUpgradeWindow.UpgradeState.Health: sTyp = "life"; break;
                case RoleUpgradeWindow.UpgradeState.Power:sTyp = "power"; break;
            }
            cmd.Params["type"] = sTyp;
            cmd.Params["next_level"] = nextLevel;
            cmd.OnResponse = delegate (HttpResponse response)
            {
                // A transport-level failure shows the error text and returns without invoking
                // onResponse.
                if (response.IsHttpError)
                {
                    OnHttpFail(response.ErrorMessage);
                    return;
                }
                // A missing "code" field counts as 0, which means success; the JSON number is read
                // as a float and truncated to int.
                int code = 0;
                var jsonCode = response.Data["code"];
                if (jsonCode != null)
                {
                    code = (int)jsonCode.ValueAsFloat();
                }
                if (code > 0)
                {
                    // Only codes 400 to 403 produce an alert; any other positive code skips the
                    // alert but still ends the request through onResponse below.
                    switch (code)
                    {
                        case 400: OnHttpFail(Strings.ID_34); break;//"未找到对应的角色"
                        case 401: OnHttpFail(Strings.ID_35); break;//"未找到升级配置"
                        case 402: OnHttpFail(Strings.ID_36); break;//"角色升级冷却中"
                        case 403: OnHttpFail(Strings.ID_37); break;//"角色未达到最高等级"
                    }

                    if (onResponse != null)
                        onResponse();
                    return;
                }
                var jsonData = response.Data["data"];
                if (jsonData != null)
                {
                    // The returned role is parsed with the login controller's parser, and its
                    // Roleid selects the growth config that prices the upgrade.
                    var userRole = LoginController.HandleUserRole(jsonData);
                    DRoleGrow drg = DRoleGrow.GetRoleGrow(userRole.Roleid);
                    if (drg == null)
                        return;
                    // Setting by key overwrites the cached role with the same Id, or adds it if it
                    // was not cached yet.
                    HttpClient.singleton.Session.UserRoles[userRole.Id] = userRole;
                    // The cost is read at the level stored in the parsed response for the chosen
                    // stat. For example, if the response reports AttackLevel 3, Rainbow drops by
                    // GetAttackGrowCost(3).
                    var cost = 0.0f;
                    switch (type)
                    {
                        case RoleUpgradeWindow.UpgradeState.Attack:
                            cost = drg.GetAttackGrowCost(userRole.AttackLevel);
                            break;
                        case RoleUpgradeWindow.UpgradeState.Health:
                            cost = drg.GetLifeGrowCost(userRole.LifeLevel);
                            break;
                        case RoleUpgradeWindow.UpgradeState.Power:
                            cost = drg.GetPowerGrowCost(userRole.PowerLevel);
                            break;
                    }
                    HttpClient.singleton.Session.Rainbow -= cost;
                }
                if (onResponse != null)
                    onResponse();
            };
            HttpClient.singleton.SendCommand(cmd);
        }

        private static void OnHttpFail(string alertTxt)
        {
            var alert = UIView.Create<AlertWindow>();
            alert.SetButtonText(AlertWindow.AlertButton.Positive, "OK");
            alert.ShowAlert(alertTxt);
        }

    }
}
