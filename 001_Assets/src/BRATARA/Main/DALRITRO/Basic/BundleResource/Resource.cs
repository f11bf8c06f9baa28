/*
 * Computes the folders for data, bundles, configs and per-type manifests. Each one is built lazily
 * from the one before it and cached in a static field. rootFolder depends on the platform and the
 * persistent flag; dataFolder appends "data/", bundleFolder adds "Bundles/" plus platformName,
 * configFolder adds "Config/", and GetManifestFolder appends the manifest type name plus "s/".
 * Setting isPersistent to a new value empties every cached path and the manifest cache, then fires
 * the registered path listeners, so the next read recomputes against the new root. Folders are
 * created on disk only in persistent mode.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using DALRITRO.Network.Http;


namespace DALRITRO.Basic.BundleResource
{
    public class Resource
    {
        static private GUISkin m_skin = null;
        static public GUISkin skin
        {
            get
            {
                // Loaded once from Resources; if the load yields null, the check and load repeat
                // on every read.
                if (m_skin == null)
                {
                    m_skin = Resources.Load<GUISkin>("Skin/Graph");
                }
                return m_skin;
            }
        }


        // 这是一个委托，在资源路径变化时出发。根据实际扩展需求，可进一步细化
        static public Action m_pathListeners = null;


        // 是否使用持久化目录，默认false
        static private bool m_isPersistent = false;
        /// <summary>
        /// Set-only. Writing the value it already holds does nothing: no paths are cleared and no
        /// listener runs.
        /// </summary>
        static public bool isPersistent
        {
            set
            {
                // 检查发生变化，则清空清空所有完整路径
                if (m_isPersistent != value)
                {
                    m_isPersistent = value;

                    // Empty strings are the "not computed" marker that each getter tests with
                    // IsNullOrEmpty.
                    m_rootFolder     = string.Empty;

                    m_dataFolder     = string.Empty;
                    m_bundleFolder   = string.Empty;
                    m_configFolder   = string.Empty;

                    // Manifest folders embed bundleFolder, so they are dropped too; otherwise they
                    // would keep pointing at the old root.
                    m_manifestFolders.Clear();

                    // 调用触发器
                    if (m_pathListeners != null)
                    {
                        m_pathListeners();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the listener to the multicast delegate that isPersistent invokes; the same listener
        /// added twice runs twice.
        /// </summary>
        static public void ListenPath(System.Action listener)
        {
            if (m_pathListeners == null)
            {
                m_pathListeners = listener;
            }
            else
            {
                m_pathListeners += listener;
            }
        }


        // Bundle文件清单字典
        static private Dictionary<ManifestType, string> m_manifestFolders = new Dictionary<ManifestType, string>();
        /// <summary>
        /// Caches one path per manifest type until isPersistent changes. Example on Android, not
        /// persistent: ManifestType.scene gives root + "data/Bundles/android/scenes/", since the
        /// enum name is used as written.
        /// </summary>
        static public string GetManifestFolder(ManifestType manifestType)
        {
            string path;

            if (!m_manifestFolders.TryGetValue(manifestType, out path))
            {
                path = string.Format("{0}{1}s/", bundleFolder, manifestType.ToString());
                m_manifestFolders.Add(manifestType, path);
            }

            return path;
        }


        // 静态的资源根目录
        static private string m_rootFolder = string.Empty;
        static public string rootFolder
        {
            get
            {
                // Computed on first read, using the persistent flag at that moment; a later flag
                // change takes effect only because the isPersistent setter clears this field.
                if (string.IsNullOrEmpty(m_rootFolder))
                {
                    if (Application.isMobilePlatform)
                    {
                        // persistent文件夹则为默认mono的持久化文件夹
                        if (m_isPersistent)
                        {
                            m_rootFolder = Application.persistentDataPath + "/";
                        }


                        // 不采用持久化文件夹
                        else
                        {
                            switch (Application.platform)
                            {
                                case RuntimePlatform.IPhonePlayer:
                                    {
                                        m_rootFolder = Application.dataPath + "/Raw/";
                                    }
                                    break;

                                case RuntimePlatform.Android:
                                    {
                                        // The Android root is a jar:file URL pointing inside the
                                        // APK's assets folder rather than a plain directory path.
                                        m_rootFolder = "jar:file://" + Application.dataPath + "!/assets/";
                                    }
                                    break;

                                default:
                                    {
                                        // On any other mobile platform the root stays empty, so
                                        // this branch logs again on every read and dataFolder
                                        // becomes just "data/".
                                        SCLogger.LogError("不支持当前平台,请提供支持");
                                    }
                                    break;
                            }
                        }
                    }
                    else if (m_isPersistent)
                    {
                        // Desktop persistent mode uses the folder that contains the data folder,
                        // with backslashes normalized to forward slashes.
                        m_rootFolder = System.IO.Directory.GetParent(Application.dataPath).FullName.Replace('\\', '/') + "/";
                    }
                    else
                    {
                        // Desktop default reads from StreamingAssets.
                        m_rootFolder = Application.streamingAssetsPath + "/";
                    }
                }

                return m_rootFolder;

            }
        }


        static private string m_dataFolder = string.Empty;
        static public string dataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(m_dataFolder))
                {
                    m_dataFolder = rootFolder + "data/";

                    // A missing folder is created only in persistent mode; otherwise the path is
                    // returned whether or not it exists.
                    if (!System.IO.Directory.Exists(m_dataFolder) && m_isPersistent)
                    {
                        System.IO.Directory.CreateDirectory(m_dataFolder);
                    }
                }

                return m_dataFolder;
            }
        }


        static private string m_bundleFolder = string.Empty;
        static public string bundleFolder
        {
            get
            {
                // Example: a Windows player that is not persistent gets StreamingAssets +
                // "/data/Bundles/win/".
                if (string.IsNullOrEmpty(m_bundleFolder))
                {
                    //由于Bundle和Server上的一致，所以多走一个目录
                    m_bundleFolder = string.Format("{0}Bundles/{1}/", dataFolder, platformName);

                    if (!System.IO.Directory.Exists(m_bundleFolder) && m_isPersistent)
                    {
                        System.IO.Directory.CreateDirectory(m_bundleFolder);
                    }
                }

                return m_bundleFolder;
            }
        }

        static private string m_configFolder = string.Empty;
        static public string configFolder
        {
            get
            {
                if (string.IsNullOrEmpty(m_configFolder))
                {
                    m_configFolder = dataFolder + "Config/";

                    if (!System.IO.Directory.Exists(m_configFolder) && m_isPersistent)
                    {
                        System.IO.Directory.CreateDirectory(m_configFolder);
                    }
                }

                return m_configFolder;
            }
        }


        /// <summary>
        /// Maps only the four player platforms; editor runs and every other platform report the
        /// literal "unkown", which then appears inside bundleFolder.
        /// </summary>
        static public string platformName
        {
            get
            {
                //ios
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return "ios";
                }

                //android
                if (Application.platform == RuntimePlatform.Android)
                {
                    return "android";
                }

                //os x
                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    return "osx";
                }

                //windows
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return "win";
                }

                return "unkown";
            }
        }
    }
}
