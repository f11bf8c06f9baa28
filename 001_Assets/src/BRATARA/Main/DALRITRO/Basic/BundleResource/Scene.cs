/*
 * Manages scene agents keyed by a scene id, whose blocker prefab names the real scene to load.
 * Each public entry point first loads the prefab at scene_configs/prefab/blocker_<name> from the
 * scene bundle. Its BlockerBehavior supplies the scene path and name used for the asynchronous
 * agent load and for agent lookup. When loading completes, a copy of the prefab is placed under
 * the scenes root as "blocker" and Map is loaded from it before the base completion handling runs.
 * Destroying the scene removes that copy and clears Map.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using DALRITRO.Basic.BundleResource;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Logging;
using DALRITRO.App;

namespace DALRITRO.Basic.BundleResource
{
    /// <summary>
    /// 场景Agent
    /// </summary>
    public sealed class Scene : Agent
    {
        public static String Tutorial_Map_Id = "BilliardsTable_999";

        private GameObject mBlockerPrefabObject = null;

        private int mId;

        /// <summary>
        /// Reports 0 until a blocker prefab has been loaded for this scene.
        /// </summary>
        public int id
        {
            get
            {
                if (mBlockerPrefabObject != null)
                {
                    return mId;
                }

                return 0;
            }
        }


        /// <summary>
        /// 创建场景
        /// </summary>
        /// <param name="name">场景名</param>
        public static void CreateAsync(string name,System.Action<Scene, object[]> call = null, params object[] args)
        {
            // 找现存场景
            Scene scene = Find(name);
            // An already loaded scene is not reloaded; the callback runs at once, synchronously,
            // with the given args.
            if (scene == null)
            {
                scene = new Scene();
                scene.LoadScene(name, call, args);
            }
            else
            {
                if (call != null)
                {
                    call(scene, args);
                }
            }
        }

        /// <summary>
        /// 获取场景配置
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static GameObject getSceneConfigBySceneId(string name)
        {
            string path = string.Format("scene_configs/prefab/blocker_{0}", name);
            // The suffix is appended unless the name already contained it. For example, name
            // BilliardsTable_999 gives scene_configs/prefab/blocker_BilliardsTable_999 plus the
            // bundle suffix.
            if (path.LastIndexOf(UnityExtensionSpec.BUNDLESUFFIX) == -1)
            {
                path += UnityExtensionSpec.BUNDLESUFFIX;
            }
            string assetName = FileExtension.GetAssetNameFromBundleName(path);
            GameObject go = AssetLoader.LoadAsset<GameObject>(ManifestType.scene, path, assetName);

            return go;
        }

        /// <summary>
        /// 载入场景
        /// </summary>
        /// <param name="name">场景名</param>
        private void LoadScene(string name, System.Action<Scene, object[]> call = null, params object[] args)
        {
            mBlockerPrefabObject = getSceneConfigBySceneId(name);
            mId = id;
            // If the prefab or its BlockerBehavior is missing, nothing is loaded and the callback
            // is never invoked.
            if (mBlockerPrefabObject)
            {
                BlockerBehavior scene = mBlockerPrefabObject.GetComponent<BlockerBehavior>();

                if (scene != null)
                {
                    LoadAgentAsync<Scene>(
                        ManifestType.scene,
                        scene.mScenePath,
                        scene.mSceneName,
                        scenes.gameObject,
                        true,
                        2,
                        3f,
                        call,
                        args);
                }
            }
        }

        /// <summary>
        /// 查找场景
        /// </summary>
        /// <returns></returns>
        public static Scene Find(string name)
        {
            // Loads the blocker prefab on every call just to read the scene name, and returns null
            // when no prefab exists.
            GameObject gameObject = getSceneConfigBySceneId(name);
            if (gameObject == null)
            {
                return null;
            }
            var b = gameObject.GetComponent<BlockerBehavior>();
            return FindAgent(b.mSceneName) as Scene;
        }

        public static void Destroy(string name)
        {
            Scene scene = Find(name);

            if (scene != null)
            {
                scene.Destroy();
            }
        }


        /// <summary>
        /// The blocker copy must be named "blocker" and parented under the scenes root before
        /// Map.LoadMap runs, because LoadMap finds it by that name there.
        /// </summary>
        protected override void OnLoadComplete<T>(System.Action<T, object[]> call = null, params object[] args)
        {
            //载入新场景成功

            // 保存阻挡数据
            //实例化本身的prefab所绑定的游戏物体
            GameObject blockerPrefab = GameObject.Instantiate<GameObject>(mBlockerPrefabObject);
            //将实例化的游戏物体改一个不重复的名字
            blockerPrefab.name = "blocker";
            //指定parent
            blockerPrefab.SetParent(scenes.gameObject);

            Map.Instance.LoadMap();
            //获取scene内部命名为相机的gameObject
            GameObject cameraCtrl = scenes.GetGameObject("相机");
           
            // Placed last so that the base handling of call and args happens only after Map has
            // been loaded.
            base.OnLoadComplete<T>(call,args);
        }

        /// <summary>
        /// 销毁场景
        /// </summary>
        protected override void OnDestroy()
        {
            // Found by the name given in OnLoadComplete, and unparented before being destroyed.
            GameObject blockerPrefab = scenes.GetGameObject("blocker");
            blockerPrefab.transform.SetParent(null);
            GameObjectExtension.DestroyImmediate(blockerPrefab);
            blockerPrefab = null;
            base.OnDestroy();

            // Map is cleared after the base teardown; any IsBlocked or path query after this point
            // finds null fields.
            Map.Instance.Destroy();
        }
    }
}
