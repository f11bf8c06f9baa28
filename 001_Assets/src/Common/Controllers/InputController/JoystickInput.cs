/*
 * Declares the input button bits and click state, plus the callback contract through which a
 * joystick controller receives drag positions, hint toggling and per-frame rendering.
 */
using DALRITRO.Basic;

namespace Assets.Target.Common.Controllers
{
	public enum InputButton
	{
		None = 0x0,
		Move = 0x1,//仅保留方向
		Fire = 0x2,
		Sneak = 0x4,
		Trick = 0x8,  

		/// <summary>
		/// These aliases mark Fire through Trick (0x2 to 0x8) as the skill button range, which also
		/// includes Sneak at 0x4.
		/// </summary>
		_Skill_Begin = Fire,
		_Skill_End = Trick
	}

	public enum InputButtonState
	{
		None = 0,
		Clicked
	}
}

namespace Assets.Target.Common.Controllers.Joystick
{
	public interface IJoystickController
	{
		void OnEnter(params object[] args);

		void OnExit();

		void OnBegin(float fX, float fY);

		void OnControl(float fX, float fY);

		void OnEnd(float fX, float fY);

		void OnOpen(); // 开始提示

		void OnClose();//取消提示

		void OnRender(float deltaTime);
	}
}
