using System;
using System.Reflection;

namespace DALRITRO.UnityExtention
{
    /// <summary>
    /// Extension of .NET type
    /// </summary>
    public static class TypeExtension
    {
        /// <summary>
        /// 获取属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="thiz"></param>
        /// <param name="inherit"></param>
        /// <returns></returns>
        public static T GetAttribute<T>(this Type thiz, bool inherit = false)
            where T : Attribute
        {
            // the attribute reference to save result
            T attribute = null;
            // attribute type
            Type type = typeof(T);
            // get attributes
            object[] results = thiz.GetCustomAttributes(type, false);
            // search recursively when not found
            if (inherit && results.Length == 0)
            {
                // The inherited lookup runs only when inherit is set and nothing is declared
                // directly on the type. Its result also includes the direct attributes.
                results = thiz.GetCustomAttributes(type, true);
            }
            // use-able only when one found
            if (results.Length == 1)
            {
                attribute = results[0] as T;
            }
            return attribute;
        }
        
        /// <summary>
        /// 获取类型通过指定类型描述的字符串
        /// !NOTE:Type.GetType(Type) 的参数必须带上命名空间
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="spaces"></param>
        /// <returns></returns>
        public static Type GetTypeByName(this string typeName, params string[] spaces)
        {
            // try to match the original type 
            Type type = Type.GetType(typeName);
            if (null != type)
            {
                return type;
            }
            // parse type and namespace
            if (typeName.Contains("."))
            {
                // The namespace part is tried as an assembly name. For example, "Foo.Bar.Baz"
                // loads assembly "Foo.Bar". A load failure only skips this step.
                string strSpaceName = typeName.Substring(0, typeName.LastIndexOf('.'));
                Assembly assembly = null;
                try
                {
                    assembly = Assembly.Load(strSpaceName);
                }
                catch (Exception)
                {
                    // no assembly of that name: the lookups below go on
                }
                if (null != assembly)
                {
                    type = assembly.GetType(typeName);
                    if (null != type)
                    {
                        return type;
                    }
                }
            }
            // Search Type on referenced assemblies of the Application.
            Assembly assemble = Assembly.GetExecutingAssembly();
            AssemblyName[] assemblyNameArray = assemble.GetReferencedAssemblies();
            foreach (AssemblyName assemblyName in assemblyNameArray)
            {
                Assembly assemblyTemp = Assembly.Load(assemblyName);
                if (null != assemblyTemp)
                {
                    // The assembly's simple name is used as the namespace. For example, assembly
                    // "UnityEngine" and "Vector3" give "UnityEngine.Vector3".
                    type = assemblyTemp.GetType(string.Format("{0}.{1}", assemblyName.Name, typeName));
                    if (null != type)
                    {
                        return type;
                    }
                }
            }
            // try to match type name with spaces one by one
            foreach (string space in spaces)
            {
                // The given namespaces are tried last, in order. Type.GetType without an assembly
                // name searches only the calling assembly and mscorlib.
                string strTemp = string.Format("{0}.{1}", space, typeName);
                type = Type.GetType(strTemp);
                if (null != type)
                {
                    return type;
                }
            }
            // Null means every lookup failed.
            return null;
        }

        /// <summary>
        /// 通过反射获取域的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="field"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static object GetFieldValue(object obj, string field, BindingFlags flags)
        {
            // A null obj throws here.
            Type t = obj.GetType();
            FieldInfo fi = t.GetField(field, flags);
            if (null == fi)
            {
                // A missing field and a field holding null both return null.
                return null;
            }
            return fi.GetValue(obj);
        }

        /// <summary>
        /// 通过反射设置域的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <param name="flags"></param>
        public static void SetFiledValue(object obj, string field, object value, BindingFlags flags)
        {
            // A null value is ignored, so this cannot set a field to null. A missing field is
            // ignored as well.
            if (null != value)
            {
                Type t = obj.GetType();
                FieldInfo fi = t.GetField(field, flags);
                if (null != fi)
                {
                    fi.SetValue(obj, value);
                }
            }
        }
    }
}
