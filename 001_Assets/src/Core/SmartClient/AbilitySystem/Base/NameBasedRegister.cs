/*
 * Keys each entry by the Name it has when registered, so renaming an entry later leaves it under
 * its old key; a null name makes the dictionary throw.
 */
using System.Collections.Generic;

namespace DALRITRO.AbilitySystem.Base
{
	/// <summary>
	/// 按名字登记的条目表; 同名再登记时替换旧条目
	/// </summary>
	public class NameBasedRegister<T> where T : class, INamedEntry
	{
		private Dictionary<string, T> mEntries = new Dictionary<string, T>();

		public IEnumerable<T> Values
		{
			get { return mEntries.Values; }
		}

		public void Register(T entry)
		{
			mEntries[entry.Name] = entry;
		}

		/// <summary>
		/// 找不到时返回null
		/// </summary>
		public T FindByName(string name)
		{
			T entry;
			mEntries.TryGetValue(name, out entry);
			return entry;
		}
	}
}
