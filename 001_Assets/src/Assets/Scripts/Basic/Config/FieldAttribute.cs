/*
 * Field-level marker attribute; its constructor takes no arguments and leaves name null.
 */
using System;

namespace DALRITRO.Basic.Config
{
    /// <summary>
    /// 配置字段: 标在Data子类的字段上, Data.Register时name设为字段名(即Xml属性名)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class FieldAttribute : Attribute
    {
        public string name;

        public FieldAttribute()
        {
        }
    }
}
