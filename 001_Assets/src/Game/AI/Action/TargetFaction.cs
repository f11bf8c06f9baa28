using selritor.sync.controllers.game.actors.role;
/// <summary>
/// Built on bits Empty 1, MySide 2, OtherSide 4; combined entries are their sums, e.g.
/// MySideAndOtherSide is 6, All is 7.
/// </summary>
public enum TargetFaction : int
{
	None=0,
	/// <summary>
	/// 无色格子
	/// </summary>
	Empty=1,
	/// <summary>
	/// 己方颜色
	/// </summary>
	MySide=2,
	/// <summary>
	/// 己方和无色
	/// </summary>
	MySideAndEmptySide=3,
	/// <summary>
	/// 对方颜色
	/// </summary>
	OtherSide=4,
	/// <summary>
	/// 对方和无色
	/// </summary>
	OtherSideAndEmptySide=5,
	/// <summary>
	/// 己方+对方（排除无色）
	/// </summary>
	MySideAndOtherSide=6,
	All=7,
}
