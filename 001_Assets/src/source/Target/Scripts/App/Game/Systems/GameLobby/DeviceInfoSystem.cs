/*
 * Holds the device's unique identifier and the application version, read from Unity's SystemInfo
 * and Application when the system is constructed. Either value can be replaced through its
 * property setter, which also logs a warning that carries the new value.
 */
using DALRITRO.App;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Logging;
using UnityEngine;
using DALRITRO.View;
using Assets.Target.App.Game.Systems.Session;
using DALRITRO.Network;
using Target.App.Game.Views;
using DALRITRO.Basic.Json;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Config;
using UT_Data;
using DALRITRO.Sync;
using selritor.sync.controllers.game;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.AbilitySystem.States;
using selritor.sync.controllers.game.actors.role;

namespace Assets.Target.App.Game.Systems.Device  
{
    internal class DeviceInfoSystem : BaseSystem
    {
        /// <summary>
        /// Field initializers run once at construction, so later reads return these stored values
        /// rather than querying Unity again.
        /// </summary>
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
