/*
 * Battle enums stored as sbyte: player state, display, faction and weapon type.
 */
using com.selritor.moba.data;

namespace com.selritor.moba.entitys
{
	public enum PlayerState : sbyte
	{
		Normal,
		Die,
		Sneak,
	}

	public enum PlayerDisplay : sbyte
	{
		None,
        Man,
        Woman
	}

	public enum Faction : sbyte
	{
		None,
		Red,
		Blue,		
	}

	public enum WeaponType : sbyte
	{
		None,
		Gun,
		Brush,
	}
}
