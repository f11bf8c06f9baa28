/*
 * Turns parts of the running scene on or off. The main camera, the main light and the minimap
 * camera are switched by enabling or disabling a component found under a named object in
 * Agent.scenes. The loaded Scene objects and the window root are switched by activating or
 * deactivating their whole GameObjects. Each call checks for missing objects and returns quietly,
 * so calling it before those objects exist does nothing.
 */
using UnityEngine;
using DALRITRO.Basic.BundleResource;

namespace Assets.Target.App.Game.Utils
{
    /// <summary>
    /// 场景开关: 主相机、主灯光、场景静态元素、窗体、小地图相机
    /// </summary>
    public static class SceneHelper
    {
        // Agent.Init 创建的主相机与主灯光, BattleMapWindow 创建的小地图相机
        const string MAIN_CAMERA = "相机";
        const string MAIN_LIGHT = "灯光";
        const string MINIMAP_CAMERA = "正交相机小地图";

        public static void SetMainCameraEnable(bool enable)
        {
            SetBehaviourEnable<Camera>(MAIN_CAMERA, enable);
        }

        public static void SetMainLightEnable(bool enable)
        {
            SetBehaviourEnable<Light>(MAIN_LIGHT, enable);
        }

        public static void SetMiniMapCameraEnable(bool enable)
        {
            SetBehaviourEnable<Camera>(MINIMAP_CAMERA, enable);
        }

        /// <summary>
        /// 已载入的场景(地图)
        /// </summary>
        public static void SetSceneStaticItemsEnable(bool enable)
        {
            // The filter skips any Scene whose gameObject compares equal to null, as a destroyed
            // one does in Unity, so SetActive is only called on live objects.
            foreach (Scene scene in Manager<Agent>.singleton.FindAll<Scene>(scene => scene.gameObject != null))
            {
                scene.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// 全部界面窗体
        /// </summary>
        public static void SetWindowEnable(bool enable)
        {
            if (Agent.windows != null && Agent.windows.gameObject != null)
            {
                Agent.windows.gameObject.SetActive(enable);
            }
        }

        static void SetBehaviourEnable<T>(string name, bool enable) where T : Behaviour
        {
            if (Agent.scenes == null)
            {
                return;
            }

            GameObject go = Agent.scenes.GetGameObject(name);
            if (go == null)
            {
                return;
            }

            // Passing true also searches inactive children, and only the first match is toggled;
            // the named GameObject itself keeps its active state.
            T behaviour = go.GetComponentInChildren<T>(true);
            if (behaviour != null)
            {
                behaviour.enabled = enable;
            }
        }
    }
}
