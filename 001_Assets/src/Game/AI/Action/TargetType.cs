using selritor.sync.controllers.game.actors.role;

/// <summary>
/// Exclusive choices; None (0) is the value of an unset field.
/// </summary>
public enum TargetType : int
{
	None=0,
	/// <summary>
	/// 找附近的队友
	/// </summary>
	AllyNearBy=1,
	/// <summary>
	/// 找附近的敌人
	/// </summary>
	EnemyNearBy=2,
}
