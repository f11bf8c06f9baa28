/*
 * Keeps a static, reflection-driven registry of config record types and their loaded rows.
 * Register scans Assembly-CSharp for classes marked with DataAttribute. It maps each table name to
 * its type, stores each type's FieldAttribute-marked fields, and rebuilds the string decoders and
 * encoders keyed by field type. Load and Save hand a type's table name and field list to an
 * IConfig implementation, which converts between text and instances. Loaded or saved instances
 * pile up in a per-type list that the query methods (GetData, GetAll, Find and the others) search.
 * Register must run first, because Load and Save do nothing for types missing from the field map,
 * and the config classes look up decoders and encoders in these shared dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using DALRITRO.UnityExtention;
using UnityEngine;

namespace DALRITRO.Basic.Config
{
    public class Data
    {
        /// <summary>
        /// Instance fields of any visibility. XmlConfig uses the same flags to find each field's
        /// FieldInfo by name.
        /// </summary>
        public static BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        public static Type itemType = typeof(FieldAttribute);

        /// <summary>
        /// Maps table name to record type. When a second type uses a name that is already taken,
        /// that type is skipped.
        /// </summary>
        private static Dictionary<string, Type> m_resgiterConfigs = new Dictionary<string, Type>();
        /// <summary>
        /// Maps record type to its FieldAttribute instances, whose name has been set to the field's
        /// name in Register(string, Type).
        /// </summary>
        private static Dictionary<Type, List<FieldAttribute>> m_configFields = new Dictionary<Type, List<FieldAttribute>>();
        /// <summary>
        /// Rows per concrete record type, filled by Load and Save. UnRegister leaves this map as it
        /// is.
        /// </summary>
        private static Dictionary<Type, List<Data>> m_dataList = new Dictionary<Type, List<Data>>();

        /// <summary>
        /// Converters from text to a boxed value, keyed by the field's declared type. Fields of
        /// types with no entry are skipped by XmlConfig.
        /// </summary>
        private static Dictionary<Type, decoder> m_decoders = new Dictionary<Type, decoder>();
        private static Dictionary<Type, encoder> m_encoders = new Dictionary<Type, encoder>();

        public static Dictionary<Type, decoder> decoders { get { return m_decoders; } }
        public static Dictionary<Type, encoder> encoders { get { return m_encoders; } }

        public static void Register()
        {
            // Only types compiled into Assembly-CSharp are found by this scan.
            Assembly gameAssembly = Assembly.Load("Assembly-CSharp");
            Type[] types = gameAssembly.GetTypes();
            for (int i = 0; i < types.Length; ++i)
            {
                var dataAttr = types[i].GetAttribute<DataAttribute>();
                if (dataAttr != null)
                {
                    Register(dataAttr.name, types[i]);
                }
            }
            // AddDecoder and AddEncoder use Dictionary.Add, which throws on a duplicate key, so
            // both tables are cleared first to let Register run more than once.
            m_decoders.Clear();
            AddDecoder<bool>(delegate (string target) { return bool.Parse(target); });
            AddDecoder<byte>(delegate (string target) { return byte.Parse(target); });
            AddDecoder<sbyte>(delegate (string target) { return sbyte.Parse(target); });
            AddDecoder<short>(delegate (string target) { return short.Parse(target); });
            AddDecoder<ushort>(delegate (string target) { return ushort.Parse(target); });
            AddDecoder<int>(delegate (string target) { return int.Parse(target); });
            AddDecoder<uint>(delegate (string target) { return uint.Parse(target); });
            AddDecoder<long>(delegate (string target) { return long.Parse(target); });
            AddDecoder<ulong>(delegate (string target) { return ulong.Parse(target); });
            // Floats and doubles are parsed with the invariant culture, so "1.5" means one and a
            // half whatever the device locale is.
            AddDecoder<float>(delegate (string target) { return float.Parse(target, CultureInfo.InvariantCulture); });
            AddDecoder<double>(delegate (string target) { return double.Parse(target, CultureInfo.InvariantCulture); });
            AddDecoder<String>(delegate (string target) { return target; });
            AddDecoder<Vector2>(delegate (string target)
            {
                // GetValueList<float> looks up the float decoder when this runs, which works once
                // Register has finished. "1.5,2" gives Vector2(1.5, 2). Any other count of parts
                // gives Vector2.zero.
                List<float> strlist = GetValueList<float>(target, ',');
                if (strlist.Count == 2)
                    return new Vector2(strlist[0], strlist[1]);
                return Vector2.zero;
            });
            AddDecoder<Vector3>(delegate (string target)
            {
                List<float> strlist = GetValueList<float>(target, ',');
                if (strlist.Count == 3)
                    return new Vector3(strlist[0], strlist[1], strlist[2]);
                return Vector3.zero;
            });

            // Components are 0–255 integers scaled to 0–1. "255,128,0" decodes to roughly (1,
            // 0.502, 0). Any count other than three parts, including an alpha value, gives white.
            const float inverse256 = 1.0f / 255.0f;
            AddDecoder<Color>(delegate (string target)
            {
                List<int> strlist = GetValueList<int>(target, ',');
                if (strlist.Count == 3)
                    return new Color(strlist[0] * inverse256, strlist[1] * inverse256, strlist[2] * inverse256);
                return Color.white;
            });

            m_encoders.Clear();
            // Boxed values are turned back to text with ToString, the inverse of the Parse calls
            // above.
            AddEncoder<bool>(delegate (object target) { return target.ToString(); });
            AddEncoder<byte>(delegate (object target) { return target.ToString(); });
            AddEncoder<sbyte>(delegate (object target) { return target.ToString(); });
            AddEncoder<short>(delegate (object target) { return target.ToString(); });
            AddEncoder<ushort>(delegate (object target) { return target.ToString(); });
            AddEncoder<int>(delegate (object target) { return target.ToString(); });
            AddEncoder<uint>(delegate (object target) { return target.ToString(); });
            AddEncoder<long>(delegate (object target) { return target.ToString(); });
            AddEncoder<ulong>(delegate (object target) { return target.ToString(); });
            AddEncoder<float>(delegate (object target) { return ((float)target).ToString(CultureInfo.InvariantCulture); });
            AddEncoder<double>(delegate (object target) { return ((double)target).ToString(CultureInfo.InvariantCulture); });
            AddEncoder<String>(delegate (object target) { return target.ToString(); });
            AddEncoder<Vector2>(delegate (object target)
            {
                Vector2 val = (Vector2)target;
                return string.Format(CultureInfo.InvariantCulture, "{0},{1}", val.x, val.y);
            });
            AddEncoder<Vector3>(delegate (object target)
            {
                Vector3 val = (Vector3)target;
                return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", val.x, val.y, val.z);
            });
            AddEncoder<Color>(delegate (object target)
            {
                Color val = (Color)target;
                // Alpha is not written, and the int cast truncates toward zero, matching the
                // three-part format the decoder reads.
                int r = (int)(val.r * 255.0f);
                int g = (int)(val.g * 255.0f);
                int b = (int)(val.b * 255.0f);
                return string.Format("{0},{1},{2}", r, g, b);
            });
        }

        /// <summary>
        /// Throws if T already has a decoder. Register clears the table before refilling it.
        /// </summary>
        public static void AddDecoder<T>(decoder dc)
        {
            m_decoders.Add(typeof(T), dc);
        }
        public static void AddEncoder<T>(encoder ec)
        {
            m_encoders.Add(typeof(T), ec);
        }

        /// <summary>
        /// 注册类型和表名
        /// </summary>
        static void Register(string table, Type type)
        {
            // Fields are collected only when the table name is new, so a type skipped here gets no
            // field list and later Load and Save calls ignore it.
            if (!m_resgiterConfigs.ContainsKey(table))
            {
                m_resgiterConfigs.Add(table, type);

                var fieldInfos = type.GetFields(bindingFlags);
                List<FieldAttribute> fieldAttrList = new List<FieldAttribute>();
                for (int i = 0; i < fieldInfos.Length; ++i)
                {
                    // Only the first FieldAttribute on a field is used. The inherited public id
                    // field is returned by GetFields, so it appears in every subclass's list.
                    var infos = fieldInfos[i].GetCustomAttributes(itemType, false);
                    if (infos.Length > 0)
                    {
                        FieldAttribute fieldAttr = infos[0] as FieldAttribute;
                        // The attribute object carries the field name, which the config classes
                        // use as the XML attribute name and for GetField.
                        fieldAttr.name = fieldInfos[i].Name;
                        fieldAttrList.Add(fieldAttr);
                    }
                }
                m_configFields.Add(type, fieldAttrList);
            }
        }

        /// <summary>
        /// Decoders, encoders and loaded rows survive. Load and Save then return silently until
        /// Register runs again.
        /// </summary>
        public static void UnRegister()
        {
            m_resgiterConfigs.Clear();
            m_configFields.Clear();
        }

        /// <summary>
        /// Splits text and decodes each piece as T. An unregistered T gives an empty list. Empty
        /// text still yields one "" piece, so a numeric decoder throws FormatException.
        /// </summary>
        public static List<T> GetValueList<T>(string text, char separator)
        {
            List<T> mlist = new List<T>();
            string[] strlist = text.Split(separator);
            Type type = typeof(T);
            decoder dc = null;
            if (m_decoders.TryGetValue(type, out dc))
            {
                for (int i = 0; i < strlist.Length; ++i)
                {
                    mlist.Add((T)dc(strlist[i]));
                }
            }

            return mlist;
        }

        /// <summary>
        /// Returns null when this instance's type was never registered.
        /// </summary>
        public List<FieldAttribute> GetFields()
        {
            List<FieldAttribute> fieldAttrList = null;
            m_configFields.TryGetValue(this.GetType(), out fieldAttrList);
            return fieldAttrList;
        }

        /// <summary>
        /// Returns without effect when T has no DataAttribute or was not registered. The row list
        /// is reused, so a second Load for the same T adds every row again.
        /// </summary>
        public static void Load<T, C>() where T : Data, new() where C : IConfig, new()
        {
            DataAttribute dataAttr = typeof(T).GetAttribute<DataAttribute>();
            if (dataAttr == null) return;
            List<FieldAttribute> fieldAttrList;
            Type datatype = typeof(T);
            if (m_configFields.TryGetValue(datatype, out fieldAttrList))
            {
                List<Data> mlist = null;
                if (!m_dataList.TryGetValue(datatype, out mlist))
                {
                    mlist = new List<Data>();
                    m_dataList.Add(datatype, mlist);
                }
                C config = new C();
                config.Load<T>(dataAttr.name, mlist, fieldAttrList);
            }
        }

        /// <summary>
        /// After writing, the instance is appended to the in-memory list, so queries see it without
        /// reloading.
        /// </summary>
        public void Save<C>() where C : IConfig, new()
        {
            DataAttribute dataAttr = this.GetType().GetAttribute<DataAttribute>();
            if (dataAttr == null) return;
            List<FieldAttribute> fieldAttrList;
            Type datatype = this.GetType();
            if (m_configFields.TryGetValue(datatype, out fieldAttrList))
            {
                List<Data> mlist = null;
                if (!m_dataList.TryGetValue(datatype, out mlist))
                {
                    mlist = new List<Data>();
                    m_dataList.Add(datatype, mlist);
                }
                C config = new C();
                config.Save(dataAttr.name, this, fieldAttrList);
                mlist.Add(this);
            }
        }

        /// <summary>
        /// Returns the first match, or null when no rows of T exist.
        /// </summary>
        public static T GetData<T>(Predicate<Data> match) where T : Data
        {
            List<Data> mlist;
            if (m_dataList.TryGetValue(typeof(T), out mlist))
            {
                return mlist.Find(match) as T;
            }
            return null;
        }

        public static int GetCount<T>() where T : Data
        {
            List<Data> mlist;
            if (m_dataList.TryGetValue(typeof(T), out mlist))
            {
                return mlist.Count;
            }
            return 0;
        }

        /// <summary>
        /// Always returns a new list, empty when nothing is stored.
        /// </summary>
        public static List<T> GetAll<T>() where T : Data
        {
            List<T> mlist = new List<T>();
            List<Data> dlist;
            if (m_dataList.TryGetValue(typeof(T), out dlist))
            {
                foreach (var data in dlist)
                {
                    mlist.Add(data as T);
                }
            }
            return mlist;
        }

        /// <summary>
        /// Unlike GetAll&lt;T&gt;, this returns the stored list itself, or null, so changes to it
        /// affect the registry.
        /// </summary>
        public static List<Data> GetAll(Type type)
        {
            List<Data> dlist;
            m_dataList.TryGetValue(type, out dlist);
            return dlist;
        }

        public static List<T> GetDataSet<T>(Predicate<T> match) where T : Data
        {
            List<T> mlist = new List<T>();
            List<Data> dlist;
            if (m_dataList.TryGetValue(typeof(T), out dlist))
            {
                foreach (var data in dlist)
                {
                    T itemData = data as T;
                    if (match.Invoke(itemData))
                        mlist.Add(itemData);
                }
            }
            return mlist;
        }

        /// <summary>
        /// Linear search that returns the first row with this id.
        /// </summary>
        public static T Find<T>(int id) where T : Data
        {
            return Data.GetData<T>((data) => { return (data as T).id == id; });
        }

        /// <summary>
        /// Every record type inherits this field, and because it is marked, it is read and written
        /// with the other fields.
        /// </summary>
        [FieldAttribute]
        public int id;
    }
}
