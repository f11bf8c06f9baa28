/*
 * Reads enum member names and values by reflection over the enum's public fields. Besides the
 * members, these include one special-named instance field that holds the underlying value.
 * Non-enum types give null, 0 or default(T).
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DALRITRO.UnityExtention
{
    public static class EnumExtension
    {
        public static List<string> GetEnumNames<T>()
        {
            Type type = typeof(T);
            if (!type.IsEnum)
                return null;
            List<string> names = new List<string>();
            FieldInfo[] fields = type.GetFields();
            int len = fields.Length;
            for (int i = 0; i < len; ++i)
            {
                FieldInfo info = fields[i];
                // Skipping the special-named value field leaves only the declared members.
                if (info.IsSpecialName)
                    continue;
                names.Add(info.Name);
            }
            return names;
        }

        public static int GetEnumCount<T>()
        {
            int count = 0;
            Type type = typeof(T);
            if (type.IsEnum)
            {
				// Subtracts 1 for the value field instead of filtering it out; an enum with three
				// members has four fields and yields 3.
				count = type.GetFields().Length-1;
            }
            return count;
        }


        /// <summary>
        /// The comparison is case-sensitive, and an unknown name yields default(T), the zero value.
        /// </summary>
        public static T GetEnumValue<T>(string strName)
        {
            T retVal = default(T);
            Type type = typeof(T);
            if (type.IsEnum)
            {
                FieldInfo[] fields = type.GetFields();
                foreach (FieldInfo info in fields)
                {
                    if (info.IsSpecialName)
                        continue;

                    if (info.Name == strName)
                        retVal = (T)info.GetRawConstantValue();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Each member's constant is turned into a string and parsed back as an int for the
        /// comparison. With duplicate values the later match in field order overwrites the earlier
        /// one, so A = 1, B = 1 gives B for 1. No match yields default(T).
        /// </summary>
        public static T GetEnumValue<T>(int nValue)
        {
            T retVal = default(T);
            Type type = typeof(T);
            if (type.IsEnum)
            {
                FieldInfo[] fields = type.GetFields();
                foreach (FieldInfo info in fields)
                {
                    if (info.IsSpecialName)
                        continue;

                    object obj = info.GetRawConstantValue();
                    if (int.Parse(obj.ToString()) == nValue)
                        retVal = (T)obj;
                }
            }
            return retVal;
        }
    }
}
