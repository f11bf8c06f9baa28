using SC;
using DALRITRO.App;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Config;
using DALRITRO.PluginSetup;
using DALRITRO.Sync;
using Target.App.Game.Business;
using Target.App.Game.Sync;
using Target.App.Game.Systems.GameLobby;
using Target.App.Game.Systems.Session;
using Target.App.Game.Views;
using Target.App.Game.Drama;
using Target.Common.Controllers.Joystick;
using DALRITRO.View;
using Target.Common.Tools;
using Target.Common.Controllers;
using UnityEngine;
using Assets.Target.Common.Controllers.Joystick;
using Assets.Target.App.Game.Business;
using Assets.Target.App.Game.Battle.Actors.Component;
using DALRITRO.Sync.View.Component;
using DALRITRO.Sync.Context;
using DALRITRO.AbilitySystem.Abilities;
using DALRITRO.Basic.Event;
using SC.Audio;
using Target.App.Game.Drama.Player;
using Target.App.Game.Sync.Camera;
using DALRITRO.Sync.View.Component.Role;
using Target.App.Game.Drama.Media;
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
