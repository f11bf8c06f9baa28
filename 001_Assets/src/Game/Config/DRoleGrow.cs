/*
 * Holds one row of the "roleGrow" config table. Six comma-separated number strings give per-level
 * bonuses and costs for attack, life and power. Each string is parsed into a float array the first
 * time its MaxLevel property is read, and the array is then cached. The Get methods use 1-based
 * levels and return 0 outside the parsed range. GetRoleGrow finds the row whose id matches.
 */
using System;
using DALRITRO.Basic.Config;
using DALRITRO.Basic.Logging;
using selritor;

/// <summary>
/// 控制器升级表
/// </summary>
namespace UT_Data {
	[Data("roleGrow")]
	public class DRoleGrow : Data
	{
		[Field]
		public int convert_rainbow;

		/// <summary>
		/// 攻击力加成
		/// </summary>
		[Field]
		public string attack_grow;
		/// <summary>
		/// Stays null until AttackGrowMaxLevel is first read; after that it holds the parsed values
		/// for the row's lifetime.
		/// </summary>
		float[] m_attack_grow_data;
		
		/// <summary>
		/// 生命(防御)加成
		/// </summary>
		[Field]
		public string life_grow;
		float[] m_life_grow_data;

		/// <summary>
		/// 神秘力量加成
		/// </summary>
		[Field]
		public string power_grow;
		float[] m_power_grow_data;
		
		/// <summary>
		/// 攻击力升级消耗
		/// </summary>
		[Field]
		public string attack_grow_cost;
		float[] m_attack_grow_cost_data;

		/// <summary>
		/// 生命(防御)升级消耗
		/// </summary>
		[Field]
		public string life_grow_cost;
		float[] m_life_grow_cost_data;

		/// <summary>
		/// 神秘力量升级消耗
		/// </summary>
		[Field]
		public string power_grow_cost;
		float[] m_power_grow_cost_data;

		/// <summary>
		/// The number of levels equals the number of comma-separated entries. Reading this property
		/// is what triggers parsing.
		/// </summary>
		public int AttackGrowMaxLevel
		{
			get
			{
				if (m_attack_grow_data == null)
				{
					m_attack_grow_data = SplitFloatArray(attack_grow);
				}
				return m_attack_grow_data.Length;
			}
		}

		/// <summary>
		/// Level 1 maps to index 0. Example with "5,10,15": level 3 returns 15, while level 4 and
		/// level 0 return 0.
		/// </summary>
		public float GetAttackGrow(int level)
		{
			if (level <= 0)
			{
				return 0f;
			}
			// The property read here also fills m_attack_grow_data, which is why the indexing
			// below never sees a null array.
			if (level > AttackGrowMaxLevel)
			{
				return 0f;
			}
			return m_attack_grow_data[level - 1];
		}

		public int LifeGrowMaxLevel
		{
			get
			{
				if (m_life_grow_data == null)
				{
					m_life_grow_data = SplitFloatArray(life_grow);
				}
				return m_life_grow_data.Length;
			}
		}

		public float GetLifeGrow(int level)
		{
			if (level <= 0)
			{
				return 0f;
			}
			if (level > LifeGrowMaxLevel)
			{
				return 0f;
			}
			return m_life_grow_data[level - 1];
		}

		public int PowerGrowMaxLevel
		{
			get
			{
				if (m_power_grow_data == null)
				{
					m_power_grow_data = SplitFloatArray(power_grow);
				}
				return m_power_grow_data.Length;
			}
		}

		public float GetPowerGrow(int level)
		{
			if (level <= 0)
			{
				return 0f;
			}
			if (level > PowerGrowMaxLevel)
			{
				return 0f;
			}
			return m_power_grow_data[level - 1];
		}

		public int AttackGrowCostMaxLevel
		{
			get
			{
				if (m_attack_grow_cost_data == null)
				{
					m_attack_grow_cost_data = SplitFloatArray(attack_grow_cost);
				}
				return m_attack_grow_cost_data.Length;
			}
		}

		public float GetAttackGrowCost(int level)
		{
			if (level <= 0)
			{
				return 0f;
			}
			if (level > AttackGrowCostMaxLevel)
			{
				return 0f;
			}
			return m_attack_grow_cost_data[level - 1];
		}

		public float LifeGrowCostMaxLevel
		{
			get
			{
				if (m_life_grow_cost_data == null)
				{
					m_life_grow_cost_data = SplitFloatArray(life_grow_cost);
				}
				return m_life_grow_cost_data.Length;
			}
		}

		public float GetLifeGrowCost(int level)
		{
			if (level <= 0)
			{
				return 0f;
			}
			if (level > LifeGrowCostMaxLevel)
			{
				return 0f;
			}
			return m_life_grow_cost_data[level - 1];
		}

		public float PowerGrowCostMaxLevel
		{
			get
			{
				if (m_power_grow_cost_data == null)
				{
					m_power_grow_cost_data = SplitFloatArray(power_grow_cost);
				}
				return m_power_grow_cost_data.Length;
			}
		}

		public float GetPowerGrowCost(int level)
		{
			if (level <= 0)
			{
				return 0f;
			}
			if (level > PowerGrowCostMaxLevel)
			{
				return 0f;
			}
			return m_power_grow_cost_data[level - 1];
		}

		/// <summary>
		/// Parses each entry separately. An entry that fails to parse logs a warning and stays 0,
		/// because TryParse writes 0 on failure. Example: "1,x,3" gives [1,0,3]. An empty string
		/// splits into one empty entry and gives [0], so its MaxLevel is 1.
		/// </summary>
		static float[] SplitFloatArray(string txt)
		{
			string[] results = txt.Split(',');
			if (results == null || results.Length == 0)
			{
				return null;
			}
			
			float[] result = new float[results.Length];
			for (int i = 0; i < results.Length; i++)
			{
				if (!float.TryParse(results[i], out result[i]))
				{
					SCLogger.LogWarning("DRoleGrow table Exception, txt = " + txt);
				}
			}
			return result;
		}

		/// <summary>
		/// Matches rows by id through the base class's GetData.
		/// </summary>
		public static DRoleGrow GetRoleGrow(int roleId)
		{
			return GetData<DRoleGrow>(delegate(Data data) {
				DRoleGrow roleGrow = (DRoleGrow)data;
				return roleGrow.id == roleId;
			});
		}

	}
}
