/*
 * Boot-stage system: Launch copies the HTTP client's session user token into the plugin context
 * session and then runs plugin setup, and each update ticks the base system before refreshing the
 * joystick with the frame delta.
 */
using SC;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Config;
using DALRITRO.PluginSetup;
using DALRITRO.Sync;
using Target.App.Game.Views;
using DALRITRO.View;
using UnityEngine;
using Assets.Target.Common.Controllers.Joystick;
using Assets.Target.App.Game.Battle.Actors.Component;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.Network.Http;

namespace Assets.Target.App.Game.Systems.BootStarp
{
    public class BootStarpSystem : BaseSystem
    {
        public BootStarpSystem(SystemManager systemMgr) : base(systemMgr)
        {
        }

        public void Launch()
        {

            // Stored first so the token is already in the context when Setup is called on the next
            // line.
            PluginManager.Instance.Context.Session[PlugInContext.SessionKey.UserToken] = HttpClient.singleton.Session.UserToken; 
            PluginManager.Instance.Setup();
        }

        protected override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);
            Assets.Target.Common.Controllers.Joystick.Joystick.Refresh(delta, false);
        }
    }
}
