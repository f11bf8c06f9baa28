/*
 * Records a node path on a field through its constructor; the attribute only holds that string and
 * does no lookup itself.
 */
using System;

namespace Target.App.Game.Views
{
    /// <summary>
    /// 标记界面字段对应的节点路径(字段在OnInitialize中按此路径赋值)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OpenComponentAttribute : Attribute
    {
        public string Path { get; private set; }

        public OpenComponentAttribute(string path)
        {
            Path = path;
        }
    }
}
