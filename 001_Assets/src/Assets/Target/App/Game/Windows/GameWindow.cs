/*
 * Keeps its module cast to GameModule, and each time it is shown it stops any background music and
 * plays the main_bgm track.
 */
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;

namespace UT_Windows
{
    public class GameWindow : Window
    {
        private UT_Modules.GameModule m_targetModule;

        public GameWindow()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Null when the attached module is not a GameModule.
            this.m_targetModule = this.m_module as UT_Modules.GameModule;
        }

        protected override void OnShow()
        {
            base.OnShow();

            selritor.sync.controllers.game.BgmPlayer.Instance.Stop();
            selritor.sync.controllers.game.BgmPlayer.Instance.Play("main_bgm");
        }


    }

}
