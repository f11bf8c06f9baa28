/*
 * Holds one row of the "roleTxt" config table. The three upgrade-window tip strings are
 * comma-separated integer lists, returned as int arrays. Unlike DRoleGrow, nothing is cached, so
 * each property read splits and parses the string again.
 */
using System;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using selritor;

/// <summary>
/// 控制器文案
/// </summary>
namespace UT_Data {
	[Data("roleTxt")]
	public class DRoleTxt : Data
	{
		[Field]
		public int roleUpgradeWindow_description;

		/// <summary>
		/// 攻击力升级描述
		/// </summary>
		[Field]
		public string roleUpgradeWindow_tip_0;

		/// <summary>
		/// 生命(防御)升级描述
		/// </summary>
		[Field]
		public string roleUpgradeWindow_tip_1;

		/// <summary>
		/// 神秘力量升级描述
		/// </summary>
		[Field]
		public string roleUpgradeWindow_tip_2;

		/// <summary>
		/// Each read returns a new array, so callers that loop should read it once.
		/// </summary>
		public int[] RoleUpgradeWindow_tip_0_array
		{
			get{
				int[] result = SplitIntArray(roleUpgradeWindow_tip_0);
				return result;
			}
		}

		public int[] RoleUpgradeWindow_tip_1_array
		{
			get{
				int[] result = SplitIntArray(roleUpgradeWindow_tip_1);
				return result;
			}
		}

		public int[] RoleUpgradeWindow_tip_2_array
		{
			get{
				int[] result = SplitIntArray(roleUpgradeWindow_tip_2);
				return result;
			}
		}

		/// <summary>
		/// Entries that fail to parse log a warning and become 0. Example: "3,abc" gives [3,0].
		/// </summary>
		static int[] SplitIntArray(string txt)
		{
			string[] results = txt.Split(',');
			if (results == null || results.Length == 0)
			{
				return null;
			}
			
			int[] result = new int[results.Length];
			for (int i = 0; i < results.Length; i++)
			{
				if (!int.TryParse(results[i], out result[i]))
				{
					SCLogger.LogWarning("DRoleGrow table Exception, txt = " + txt);
				}
			}
			return result;
		}

		/// <summary>
		/// Matches rows by id through the base class's GetData.
		/// </summary>
		public static DRoleTxt GetRoleTxt(int id)
		{
			return GetData<DRoleTxt>(delegate(Data data) {
				DRoleTxt roleTxt = (DRoleTxt)data;
				return roleTxt.id == id;
			});
		}
	}
}
