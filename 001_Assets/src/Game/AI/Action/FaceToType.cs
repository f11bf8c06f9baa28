using selritor.sync.controllers.game.actors.role;


/// <summary>
/// Exclusive choices, not bit flags: 3 is its own option.
/// </summary>
public enum FaceToType : int
{
	None=0,
	/// <summary>
	/// 面朝敌方阵营
	/// </summary>
	EnemyNearby=1,
	/// <summary>
	/// 面朝友方阵营
	/// </summary>
	AllyNearby=2,
	/// <summary>
	/// 面朝非我区域
	/// </summary>
	NotMyAreaNearby=3,
	/// <summary>
	/// 面朝非障碍方向
	/// </summary>
	NotBlocked=4
}
