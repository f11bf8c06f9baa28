/*
 * Holds one row of the "uianimation" table, which maps a controller key and an animation key to a
 * duration.
 */
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using selritor;

/// <summary>
/// UI动画
/// </summary>
namespace UT_Data {
	[Data("uianimation")]
	public class DUIAnimation : Data
	{
		/// <summary>
		/// 控制器key
		/// </summary>
		[Field]
		public string controller;

		/// <summary>
		/// 动作key
		/// </summary>
		[Field]
		public string animation;

		/// <summary>
		/// 动作时长（除易变性）(float)
		/// </summary>
		[Field]
		public float duration;

		/// <summary>
		/// Both keys must match exactly. The duration is read straight from the row that GetData
		/// returns.
		/// </summary>
		public static float GetDuration(string controller, string animation)
		{
			return GetData<DUIAnimation>(delegate(Data data) {
				DUIAnimation duiAnimation = data as DUIAnimation;
				return duiAnimation.controller == controller && duiAnimation.animation == animation;
			}).duration;
		}
	}
}
