using DALRITRO.App;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Logging;
using UnityEngine;
using DALRITRO.Basic.Event;
using Assets.Target.App.Game.Business;
using DALRITRO.View;
using Assets.Target.App.Game.Systems.Session;
using DALRITRO.Network;
using Assets.Target.App.Game.Net;
using Target.App.Game.Views;
using DALRITRO.Basic.Json;
using Target.App.Game.Systems.GameLobby;
using Target.App.Game.Act;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Config;
using UT_Data;
using DALRITRO.Sync;
using Assets.Target.App.Game.Battle.Actors.Component.Role;
using selritor.sync.controllers.game;
using DALRITRO.Sync.Context;
using DALRITRO.AbilitySystem.Properties;
using Assets.Target.App.Game.Battle.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.States;
using DALRITRO.AbilitySystem.Tags;
using Target.Common.Controllers.Joystick;
using Target.App.Game.Sync.View;
using Target.App.Game.Sync.Camera;
using selritor.sync.controllers.game.actors.role;
using Target.App.Game.Drama;
using Target.App.Game.Drama.Media;

namespace Assets.Target.App.Game.Systems.Device  
{
    internal class DeviceInfoSystem : BaseSystem
    {
        string mDeviceID = SystemInfo.deviceUniqueIdentifier;
        string mAppVersion = Application.version;

        public DeviceInfoSystem(SystemManager systemMgr) : base(systemMgr)
        {
        }

        public string DeviceID
        {
            get
            {
                return mDeviceID;
            }

            set
            {
                mDeviceID = value;
                SCLogger.LogWarning("User token cannot be set in production mode:{0}", value);
            }
        }

        public string AppVersion
        {
            get
            {
                return mAppVersion;
            }

            set
            {
                mAppVersion = value;
                SCLogger.LogWarning("App version cannot be set in production mode:{0}", value);
            }
        }
    }
}
