/*
 * Forwards a synchronized game state to its HUD window for display. OnLoad caches the module's
 * window as the HUD window type, and Refresh hands each SyncLogic it receives straight to that
 * cached window, so Refresh only works after OnLoad has run.
 */
using DALRITRO.App;
using DALRITRO.Sync.Controllers;
using UnityEngine;
using DALRITRO.View;
using DALRITRO.Sync.Data;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.Config;

using Target.App.Game.SCGenerated;
using DALRITRO.Network.Http;
using Target.App.Game.Views;
using DALRITRO.Basic.Logging;
using UT_Data;
using DALRITRO.Basic;

namespace selritor.sync.module
{
    using UT_Data;
    using sync.window;

    [Window(typeof(SyncLogicHudWindow), false)]
    public class SyncLogicHudModule : Module
    {
        SyncLogicHudWindow m_targetWindow;
        public SyncLogicHudModule()
        {
        }
        protected override void OnLoad()
        {
            base.OnLoad();
            // The cast uses "as", so a window of another type leaves m_targetWindow null and a
            // later Refresh then fails on the null reference.
            m_targetWindow = m_window as SyncLogicHudWindow;
        }
        public void Refresh(SyncLogic syncLogic)
        {
            m_targetWindow.Refresh(syncLogic);
        }
    }
}
