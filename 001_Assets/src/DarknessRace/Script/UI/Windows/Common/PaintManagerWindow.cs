/*
 * A window subclass whose initialize, show and hide overrides only defer to the base Window, while
 * finalize also writes a fixed message to the log wrapped in a green color tag.
 */
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.Logging;

namespace Assets.Target.App.Game.Windows
{
	/// <summary>
	/// 自定义
	/// </summary>
	public class PaintManagerWindow : Window
	{
		public PaintManagerWindow()
		{
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
		}

		protected override void OnShow()
		{
			base.OnShow();
		}

		protected override void OnHide()
		{
			base.OnHide();
		}

		protected override void OnFinalize()
		{
			base.OnFinalize();
			SCLogger.Log("<color=#00FF00>{0}</color>", "_TemplateWindow.OnFinalize");
		}
	}
}
