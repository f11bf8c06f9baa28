/*
 * Bullet enums stored as sbyte; removal reasons skip 1, so HitPlayer is 2, HitGroud 3 and HitWall
 * 4.
 */
using com.selritor.moba.data;

namespace com.selritor.moba.entitys
{
	public enum BulletState : sbyte
	{
		None,
		Moving,
		HitPlayer,
		HitGroud,
		HitWall,
	}

	public enum BulletRemoveReason :sbyte
	{
		Miss,
		HitPlayer = 2,
		HitGroud,
		HitWall
	}

	public enum BulletDisplay : sbyte
	{
		Default,
	}
}
