/*
 * Preloads every asset bundle listed in the loaded manifests, with a cap on how many loads run at
 * once. The constructor collects bundle names per manifest type and totals them into Count.
 * BeginLoad turns each name into a queued job, and each Update call starts at most one job while
 * fewer than ThreadCount jobs are running. A job either finds the bundle already loaded or starts
 * an async load, and both paths end in onBundleResourceLoaded. That method records the name,
 * raises AssetBundleLoadedEvent once per name and frees a running slot. Update does nothing until
 * BeginLoad has filled the queue.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using DALRITRO.Basic.BundleResource;

namespace Assets.Target.App.Game.Controllors
{
    public class AssetBundlePreloader
    {
        /// <summary>
        /// Raised once for each distinct bundle name, when that name first counts as loaded,
        /// together with the manifest type it was queued under.
        /// </summary>
        public delegate void AssetBundleLoadedEventHandler(AssetBundlePreloader preloader, ManifestType type, string bundleName);

        /// <summary>
        /// Created lazily by the singleton getter; the constructor runs init, so the bundle list
        /// reflects the manifests AssetLoader can find at first access.
        /// </summary>
        static AssetBundlePreloader m_Singleton;
        /// <summary>
        /// Bundle names grouped by manifest type; BeginLoad queues one job per entry, so a name
        /// listed under two types is loaded twice but recorded once in mAssetsBundlesLoaded.
        /// </summary>
        Dictionary<ManifestType, List<string>> mAssetsBundles = new Dictionary<ManifestType, List<string>>();
        List<string> mAssetsBundlesLoaded = new List<string>();
        /// <summary>
        /// Number of jobs started but not finished; Update raises it after invoking a job, and it
        /// drops when a bundle finishes or when its job throws.
        /// </summary>
        protected int mRunningJob;
        protected float mPreloadStartTime;
        protected Dictionary<string, string> mContentDegistMap = new Dictionary<string, string>();
        /// <summary>
        /// Cap on running jobs checked in Update; jobs are invoked on the caller of Update, so this
        /// limits in-flight loads rather than creating threads.
        /// </summary>
        protected int mThreadCount = 2;
        protected Queue<Action> mLoadJobs = new Queue<Action>();

        public AssetBundlePreloader()
        {
            // init fills mAssetsBundles without touching Count, so the total is summed afterwards
            // from the lists.
            Count = 0;
            init();

            foreach (KeyValuePair<ManifestType, List<string>> kV in mAssetsBundles)
            {
                Count += kV.Value.Count;
            }
        }

        public static AssetBundlePreloader singleton
        {
            get
            {
                if (null == m_Singleton)
                    m_Singleton = new AssetBundlePreloader();
                return m_Singleton;
            }
        }

        public AssetBundleLoadedEventHandler AssetBundleLoadedEvent
        {
            get;
            set;
        }

        public int ThreadCount
        {
            get
            {
                return mThreadCount;
            }
            set
            {
                mThreadCount = value;
            }
        }

        /// <summary>
        /// Appends a name under its manifest type, creating the list on first use, and raises Count
        /// by one.
        /// </summary>
        protected void addAssetBundle(ManifestType manifestType, string bundleName)
        {
            List<string> bundles = null; 
            if (!mAssetsBundles.TryGetValue(manifestType,out bundles))
            {
                bundles = new List<string>();
                mAssetsBundles[manifestType] = bundles;
            }

            bundles.Add(bundleName);
            Count += 1;
        }

        /// <summary>
        /// Registers the manifest type with AssetLoader, then walks its resource folder and adds
        /// each reported path as a bundle name; the predicate is true for paths containing .svn or
        /// .manifest.
        /// </summary>
        protected void scanManifestFolder(ManifestType manifestType)
        {
            AssetLoader.AddManifest(manifestType);
            string resFolder = Resource.GetManifestFolder(manifestType);

            System.Predicate<string> isFilterPath = (string path) =>
            {
                return path.Contains(".svn") || path.Contains(".manifest");
            };

            System.Action<string, string, object[]> callback = (string rootFolder, string path, object[] args) =>
                {
                    addAssetBundle(manifestType, path);
                    DALRITRO.Basic.Logging.SCLogger.Log("<color=#00ff00>扫描到资源【{0}】</color>", path);
                };

            DALRITRO.UnityExtention.FileExtension.ScanFolder(resFolder, resFolder, isFilterPath, callback);
        }

        /// <summary>
        /// Builds the bundle list from each manifest type's resource folder on disk rather than
        /// from manifest contents, raising Count per file as it goes.
        /// </summary>
        protected void init1()
        {
            foreach (ManifestType manifestType in Enum.GetValues(typeof(ManifestType)))
            {
                scanManifestFolder(manifestType);
            }
        }

        protected void init()
        {
            // A type contributes only if its manifest is found and has a manifestBundle;
            // Dictionary.Add throws if a type already has a list, so init runs once per instance.
            foreach (ManifestType manifestType in Enum.GetValues(typeof(ManifestType)))
            {
                AssetLoader.Manifest manifest = AssetLoader.FindManifest(manifestType);
                if (null != manifest && manifest.manifestBundle)
                {
                    List<string> bundleNames = new List<string>();

                    foreach (string bundleName in manifest.manifestBundle.GetAllAssetBundles())
                    {
                        bundleNames.Add(bundleName);
                    }

                    mAssetsBundles.Add(manifestType, bundleNames);
                }
            }
        }

        public int Count
        {
            protected set;
            get;
        }

        public int LoadedCount
        {
            get
            {
                return mAssetsBundlesLoaded.Count;
            }
        }

        /// <summary>
        /// Rebuilds the job queue from the current bundle lists, resets the running count and
        /// returns the number of jobs; mAssetsBundlesLoaded is not cleared, so names already loaded
        /// do not raise the event again.
        /// </summary>
        public int BeginLoad()
        {
            mLoadJobs.Clear();
            mPreloadStartTime = Time.time;

            foreach (KeyValuePair<ManifestType, List<string>> kV in mAssetsBundles)
            {
                ManifestType type = kV.Key;

                foreach (string bundleName in kV.Value)
                {
                    // Each closure captures this iteration's type and bundleName, so every queued
                    // job keeps its own pair until it runs.
                    Action workAction = () =>
                    {
                        loadAssetBundleByName(type, bundleName);
                    };
                    mLoadJobs.Enqueue(workAction);
                }
            }

            Count = mLoadJobs.Count;
            mRunningJob = 0;
            return Count;
        }

        /// <summary>
        /// Starts at most one job per call. A job that completes synchronously lowers mRunningJob
        /// inside Invoke and the increment below restores it, netting zero. A job that starts an
        /// async load keeps its slot until its callback runs.
        /// </summary>
        public void Update()
        {
            if (0 >= mLoadJobs.Count)
                return;

            if (mRunningJob < mThreadCount)
            {
                Action workAction = mLoadJobs.Dequeue();
                workAction.Invoke();
                // Example with ThreadCount 2: two async jobs started on consecutive calls make
                // this 2, and later calls wait until a callback brings it back to 1.
                mRunningJob++;
            }
        }

        /// <summary>
        /// Completion callback for LoadBundleAsync; param[0] and param[1] are the type and name, in
        /// the order loadAssetBundleByName passes them. A null bundle still counts as finished, so
        /// its slot is released.
        /// </summary>
        protected void onBundleResourceAsyncLoadedComplete(AssetBundle assetBundle, object[] param)
        {
            string bundbleName = param[1] as string;
            string strTag = string.Format("onBundleResourceAsyncLoadedComplete:{0}", bundbleName);
            DALRITRO.Basic.Logging.CriticalEvent.Begin(DALRITRO.Basic.Logging.CriticalEventType.Preload, strTag);

            if (null != assetBundle)
            {
                // Pulls all assets of the bundle into memory as part of the preload.
                assetBundle.LoadAllAssets();
            }

            onBundleResourceLoaded((ManifestType)param[0], bundbleName);

            DALRITRO.Basic.Logging.CriticalEvent.End(DALRITRO.Basic.Logging.CriticalEventType.Preload, strTag);
        }

        /// <summary>
        /// Every finished job ends here, so the decrement is unconditional even for a name already
        /// recorded, while the list entry and the event are limited to once per name.
        /// </summary>
        protected void onBundleResourceLoaded(ManifestType type, string bundbleName)
        {
            if (!mAssetsBundlesLoaded.Contains(bundbleName))
            {
                mAssetsBundlesLoaded.Add(bundbleName);

                if (null != AssetBundleLoadedEvent)
                    AssetBundleLoadedEvent(this, type, bundbleName);
            }

            --mRunningJob;
        }

        /// <summary>
        /// True if the bundle is already loaded under the given type or, failing that, under
        /// ManifestType.resource.
        /// </summary>
        protected bool getAssetBundle(ManifestType type, string bundbleName)
        {
            AssetBundle assetBundle = AssetLoader.FindAssetBundle(type, bundbleName);

            if (null == assetBundle)
            {
                assetBundle = AssetLoader.FindAssetBundle(ManifestType.resource, bundbleName);
            }

            return null != assetBundle;
        }

        protected bool loadAssetBundleByName(ManifestType type, string bundbleName)
        {
            DALRITRO.Basic.Logging.CriticalEvent.Begin(DALRITRO.Basic.Logging.CriticalEventType.Preload, "loadAssetBundleByName:" + bundbleName);

            try
            {
                AssetBundle assetBundle = AssetLoader.FindAssetBundle(type, bundbleName);

                // A bundle already present under its own type or under the resource manifest is
                // not loaded again.
                if (null == assetBundle)
                {
                    assetBundle = AssetLoader.FindAssetBundle(ManifestType.resource, bundbleName);
                }

                if (null == assetBundle)
                {
                    // type and bundbleName are passed as extra arguments, which
                    // onBundleResourceAsyncLoadedComplete reads back by index.
                    AssetLoader.LoadBundleAsync(
                        type,
                        bundbleName,
                        onBundleResourceAsyncLoadedComplete,
                        type, bundbleName);
                }
                else
                {
                    // Already loaded: the job finishes synchronously, releasing its slot before
                    // Update increments it.
                    onBundleResourceLoaded(type, bundbleName);
                }

                DALRITRO.Basic.Logging.CriticalEvent.End(DALRITRO.Basic.Logging.CriticalEventType.Preload, "loadAssetBundleByName:" + bundbleName);
                return true;
            }
            catch (Exception e)
            {
                DALRITRO.Basic.Logging.CriticalEvent.Trace(DALRITRO.Basic.Logging.CriticalEventType.Preload, string.Format("loadAssetBundleByName:{0} error:{1}", bundbleName, e.ToString()));
                DALRITRO.Basic.Logging.SCLogger.LogException(e);
                // Balances the increment Update makes after Invoke, so a throwing job does not
                // hold a slot.
                --mRunningJob;
            }

            return false;
        }
    }
}
