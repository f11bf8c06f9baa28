/*
 * Runs the battle result window through two nested stage helpers that share the window's module,
 * cast to OverModule. Initialize builds both stages, and the show, update and finalize hooks
 * forward to stage one and then stage two, so OnInitialize must run before any of the others. The
 * stages also call back into the window for child lookups and for the image helper below.
 */
using DALRITRO.Basic.BundleResource;
using UnityEngine.UI;
using UT_Modules;
using Color = UnityEngine.Color;

namespace UT_Windows
{
	public partial class OverWindow : Window
	{
		private const string BUNDLE_NAME = "overwindow/res.assetbundle";
		public const int DISPLAY_ROLE_ID = 9527;

		private OverModule m_OverModule;
		
		public OverStage1 Stage1 { get; set; }
		public OverStage2 Stage2 { get; set; }
		public static bool IsTutorial { get; set; }

		protected override void OnInitialize()
		{
			base.OnInitialize();
			// The as-cast yields null if the window was opened with a module of another type, and
			// both stages would then hold that null.
			m_OverModule = m_module as OverModule;
			Stage1 = new OverStage1(m_OverModule, this);
			Stage2 = new OverStage2(m_OverModule, this);
		}

		protected override void OnFinalize()
		{
			base.OnFinalize();
			Stage1.OnFinalize();
			Stage2.OnFinalize();
		}

		protected override void OnShow()
		{
			base.OnShow();
			Stage1.OnShow();
			Stage2.OnShow();
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			Stage1.OnUpdate(deltaTime);
			Stage2.OnUpdate(deltaTime);
		}
		
		/// <summary>
		/// Looks up an Image by child path and sets its tint and fill amount, where val is expected
		/// in 0 to 1; a path with no Image is skipped silently.
		/// </summary>
		public void SetImageFillAmount(string goPath, Color color,float val)
		{
			var ef = GetComponent<Image>(goPath);
			if (ef != null)
			{
				ef.color = color;
				ef.fillAmount = val;
			}
		}
	}
}
