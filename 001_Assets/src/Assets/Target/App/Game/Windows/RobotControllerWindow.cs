/*
 * Logs each of the four window lifecycle steps (initialize, show, hide and finalize) after running
 * the base behaviour, with the type name wrapped in a green rich-text color tag. It adds no
 * widgets or state of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;

namespace Assets.Target.App.Game.Windows
{
    public class RobotControllerWindow : Window
    {
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // GetType().Name gives the runtime class name, so a subclass logs under its own name.
            SCLogger.Log("<color=#00FF00>{0}.OnInitialize</color>", GetType().Name);
        }

        protected override void OnShow()
        {
            base.OnShow();
            SCLogger.Log("<color=#00FF00>{0}.OnShow</color>", GetType().Name);
        }

        protected override void OnHide()
        {
            base.OnHide();
            SCLogger.Log("<color=#00FF00>{0}.OnHide</color>", GetType().Name);
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            SCLogger.Log("<color=#00FF00>{0}.OnFinalize</color>", GetType().Name);
        }
    }
}
