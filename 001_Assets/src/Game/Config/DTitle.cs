using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using selritor;

/// <summary>
/// 称号
/// </summary>
namespace UT_Data {
	/// <summary>
	/// Plain title row. The item and locker strings are kept raw and are not parsed here.
	/// </summary>
	[Data("title")]
	public class DTitle : Data
	{
		/// <summary>
		/// 称号名
		/// </summary>
		[Field]
		public string nameid;

		/// <summary>
		/// 称号图标
		/// </summary>
		[Field]
		public string icon;

		/// <summary>
		/// 称号解锁条件描述
		/// </summary>
		[Field]
		public string locker;

		/// <summary>
		/// 道具数量(格式:ID|NUM,ID|NUM),某些称号可通过分数解锁，所以这里填N/A
		/// </summary>
		[Field]
		public string item;

		/// <summary>
		/// 分数
		/// </summary>
		[Field]
		public int score;
	}
}
