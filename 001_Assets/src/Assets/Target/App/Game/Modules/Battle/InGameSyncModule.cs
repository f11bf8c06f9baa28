/*
 * Gives the battle code a small front end over the in-game sync window. It keeps the window found
 * at load time, sets up its control-panel mode once, and passes enable requests on to it.
 */
using UnityEngine;
using DALRITRO.App;
using DALRITRO.View;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.Trackers;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Json;
using DALRITRO.Network;
using DALRITRO.Network.Http;
using Assets.Target.App.Game.Modules;
using Assets.Target.Common.Tools;
using selritor.sync.controllers.game.actors.role;
using selritor.sync.controllers.game;
using UT_Windows;

namespace UT_Modules
{
    [Window(typeof(InGameSyncWindow), true)]
    public class InGameSyncModule : Module
    {
        InGameSyncWindow m_targetWindow;
        protected override void OnLoad()
        {
            // The `as` cast leaves this null if the attached window is not an InGameSyncWindow;
            // UIMode checks for that case.
            m_targetWindow = m_window as InGameSyncWindow;
        }

        protected override void OnUnload()
        {
        }

        /// <summary>
        /// Once set, later InitUIMode calls are ignored, even if they pass a different mode.
        /// </summary>
        bool mUIInitialized = false;
        public void InitUIMode(InGameSyncWindow.ControlPanelMode mode)
        {
            if(mUIInitialized)
            {
                return;
            }
            mUIInitialized = true;
            m_targetWindow.InitUI(mode);
        }

        public void UpdateUI(LogicRole target)
        {
            if (!mUIInitialized)
            {
                return;
            }
        }
        public InGameSyncWindow.ControlPanelMode UIMode
        {
            get
            {
                if(m_targetWindow != null)
                {
                    return m_targetWindow.UIMode;
                }
                // Reported until the window is available.
                return InGameSyncWindow.ControlPanelMode.None;
            }
        }

        public void SetControlPanelEnable(bool enable)
        {
            m_targetWindow.SetControlPanelEnable(enable);
        }
    }
}
