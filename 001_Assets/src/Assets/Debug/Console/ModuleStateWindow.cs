/*
 * On every render pass, draws one label per line returned by Module.DumpAllRunningModuleDump,
 * listing the running modules.
 */
namespace PrinoVio
{
    using System.Collections.Generic;
    using DALRITRO.App;
    using DALRITRO.View;
    using UnityEngine;

/// <summary>
/// 模块控制器状态
/// </summary>
public class ModuleStateWindow : RenderWindow
{
    protected override void OnRender()
    {
        List<string> moduleDump = DALRITRO.App.Module.DumpAllRunningModuleDump();
        foreach (var d in moduleDump)
        {
            GUILayout.Label(string.Format("{0}", d));
        }
    }
}
}
