using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using selritor;

/// <summary>
/// 房间
/// </summary>
namespace UT_Data {
	/// <summary>
	/// Room settings row. The map bounds are integer min and max values on X and Z.
	/// </summary>
	[Data("room")]
	public class DRoom : Data
	{
		/// <summary>
		/// 复活时长
		/// </summary>
		[Field]
		public int revivalTime;

		/// <summary>
		/// 战斗时长
		/// </summary>
		[Field]
		public int gameTime;

		/// <summary>
		/// 地图最小X
		/// </summary>
		[Field]
		public int mapMinX;

		/// <summary>
		/// 地图最小Z
		/// </summary>
		[Field]
		public int mapMinZ;

		/// <summary>
		/// 地图最大X
		/// </summary>
		[Field]
		public int mapMaxX;

		/// <summary>
		/// 地图最大Z
		/// </summary>
		[Field]
		public int mapMaxZ;

		[Field]
		public int maxScore;

		[Field]
		public int winScore;

		[Field]
		public int loseScore;

		/// <summary>
		/// 场景名
		/// </summary>
		[Field]
		public string sceneName;

		/// <summary>
		/// Finds the room whose id equals id.
		/// </summary>
		public static DRoom GetRoom(int id)
		{
			return GetData<DRoom>(delegate(Data data) {
				DRoom title = data as DRoom;
				return title.id == id;
			});
		}
	}
}
