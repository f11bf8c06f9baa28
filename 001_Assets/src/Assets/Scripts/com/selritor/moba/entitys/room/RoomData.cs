/*
 * GM control commands and room lifecycle states for a battle room, both stored as sbyte.
 */
using com.selritor.moba.data;

namespace com.selritor.moba.entitys
{
	public enum GMCommand : sbyte
	{
		None,Pause,Resume,Over
	}

	public enum RoomState : sbyte
	{
		WATTING_USER_JOIN,
		WATTING_USER_LOADING,
		RUNNING,
		FINISH
	}
}
