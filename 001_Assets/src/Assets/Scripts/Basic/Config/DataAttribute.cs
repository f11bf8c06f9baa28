/*
 * Class attribute that carries a table name; a class can have at most one, and subclasses do not
 * inherit it.
 */
using System;

namespace DALRITRO.Basic.Config
{
    /// <summary>
    /// 配置表: 标在Data子类上, name为表名(Xml/&lt;name&gt;.xml, 节点名)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DataAttribute : Attribute
    {
        public string name;

        public DataAttribute(string name)
        {
            this.name = name;
        }
    }
}
