/*
 * Caches Unity AssetBundles, and the assets loaded from them, in static reference-counted lists
 * keyed by manifest type and bundle name. AddManifest must run for a manifest type before any load
 * of that type. Loading a bundle reads its folder from the registered Manifest and its dependency
 * list from the manifest's AssetBundleManifest. Synchronous loads go through LoadBundle and
 * LoadAsset. Asynchronous loads run as coroutines on the MonoBehaviour passed to Init. A request
 * that finds its bundle still loading is queued and replayed by Resolve, one request per call.
 * Clear drains both lists.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using UnityEngine;

namespace DALRITRO.Basic.BundleResource
{
	public sealed class AssetLoader
	{
		#region 清单
		/// <summary>
		/// 清单
		/// </summary>
		public class Manifest
		{
			/// <summary>
			/// 清单名
			/// </summary>
			public string 		manifestName;
			/// <summary>
			/// 清单路径
			/// </summary>
			public string 		manifestFolder;
			/// <summary>
			/// 清单资源包
			/// </summary>
			public AssetBundleManifest 	manifestBundle;
		}
		//资源清单
		static Dictionary<ManifestType, Manifest> 	m_manifestMap 	= new Dictionary<ManifestType, Manifest> ();

		#endregion

		#region 镜像资源
		/// <summary>
		/// 镜像资源
		/// </summary>
		class Asset
		{
			/// <summary>
			/// 资源名
			/// </summary>
			public string 	assetName;
			/// <summary>
			/// 资源对象
			/// </summary>
			public UnityEngine.Object 	objAsset;

			/// <summary>
			/// Bundle the asset was loaded from; it is set only when loading succeeded, and
			/// UnloadAsset uses it to remove the asset from that bundle's list.
			/// </summary>
			public Bundle 	refBundle;

			/// <summary>
			/// Starts at 1 for the call that created the entry; each later LoadAsset hit adds one,
			/// and UnloadAsset subtracts one until the entry is dropped at 1.
			/// </summary>
			public int			refCount;

			public Asset(string asset){
				assetName	= asset;
				refCount 	= 1;
			}
		}

		#endregion
		
		#region 镜像

		/// <summary>
		/// 镜像加载路径表
		/// </summary>
		static Dictionary<string, AssetBundleCreateRequest> 	m_pkgRequestMap = new Dictionary<string, AssetBundleCreateRequest>();
		/// <summary>
		/// 镜像
		/// </summary>
		class Bundle
		{
			/// <summary>
			/// 镜像对象
			/// </summary>
			public AssetBundle 	assetBundle;

			/// <summary>
			/// Together with bundleName this forms the lookup key in FindBundle, so one bundle name
			/// under two manifest types gives two separate entries.
			/// </summary>
			public ManifestType manifestType;
			
			//镜像名
			public string 		bundleName;
			/// <summary>
			/// 资源列表
			/// </summary>
			public List<Asset> 	assetList;

			//是否加载中
			public bool			isLoading 	= true;

			//引用计数
			public int			refCount	= 1;

			public Bundle(ManifestType type, string name)
			{
				manifestType 	= type;
				bundleName	= name;
				assetList	= new List<Asset>();
			}
		}
		/// <summary>
		/// All live bundles, searched linearly by FindBundle; an entry leaves the list only through
		/// UnloadBundle when its refCount is 1.
		/// </summary>
		static List<Bundle> 	m_BundleList	= new List<Bundle>();
		/// <summary>
		/// 加载镜像
		/// </summary>
		/// <param name="filePath">镜像路径</param>
		private static AssetBundle loadFromFile(string filePath)
		{
			// A missing file gives null, so LoadBundle logs a failure instead of asking Unity to
			// open the path.
			if (!File.Exists (filePath)) {
				return null;
			}
			return AssetBundle.LoadFromFile(filePath);
		}

		/// <summary>
		/// 加载镜像
		/// </summary>
		/// <param name="filePath">镜像路径</param>
		private static AssetBundleCreateRequest loadFromFileAsync(string filePath)
		{
			return AssetBundle.LoadFromFileAsync(filePath);
		}

		#endregion
		
		#region 添加清单
		/// <summary>
		/// 添加清单
		/// </summary>
		/// <param name="manifestType">清单类型</param>
		public static void AddManifest(ManifestType manifestType)
		{
			Manifest manifest;
			// A second call for a type that is already registered does nothing.
			if(!m_manifestMap.TryGetValue (manifestType, out manifest))
			{
				// The manifest bundle name is the enum name plus "s"; for example, a value named
				// "effect" gives "effects".
				string manifestName = string.Format ("{0}s", manifestType.ToString ());
				manifest = new Manifest ();
				manifest.manifestName 	= manifestName;
				manifest.manifestFolder = Resource.GetManifestFolder(manifestType);
				// Registered before LoadBundle runs, because LoadBundle reads the folder back
				// through FindManifest.
				m_manifestMap.Add (manifestType, manifest);
				
				Bundle bundle = LoadBundle (manifestType, manifestName);
				if (bundle != null) {
					if (bundle.assetBundle) {
						// The manifest bundle is loaded only to read its AssetBundleManifest
						// object. It is then released with unloadAllLoadedObjects false, so that
						// object stays usable.
						manifest.manifestBundle = bundle.assetBundle.LoadAsset<AssetBundleManifest> ("AssetBundleManifest");
					} else {
						// Reached when LoadBundle returned an entry without an AssetBundle; the
						// manifest object is copied from any registered manifest with the same
						// name.
						foreach(Manifest itManifest in m_manifestMap.Values)
						{
							if(itManifest.manifestName == manifestName)
							{
								manifest.manifestBundle	= itManifest.manifestBundle;
							}
						}
					}
					UnloadBundle (bundle, false);
				}
			}
		}

		/// <summary>
		/// 获取清单
		/// </summary>
		/// <param name="manifestType">清单类型</param>
		public static Manifest FindManifest(ManifestType manifestType)
		{
			Manifest manifest;
			if (m_manifestMap.TryGetValue (manifestType, out manifest)) {
				return manifest;
			}
			return null;
		}
		#endregion

		#region 加载镜像

		/// <summary>
		/// 加载镜像
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		static Bundle LoadBundle(ManifestType manifestType, string bundleName)
		{
			// An existing entry is reused and its refCount raised, so each LoadBundle call needs
			// one matching UnloadBundle. The reused entry may still be loading asynchronously,
			// with isLoading true.
			Bundle pkgBundle	= FindBundle (manifestType, bundleName);
			if (pkgBundle == null) {
				Manifest manifest	= FindManifest (manifestType);
				// Folder and name are joined with no separator, so manifestFolder must end with
				// one.
				string filePath		= manifest.manifestFolder + bundleName;
				AssetBundle poPkg	= null;
				if (Application.platform == RuntimePlatform.WebGLPlayer) //webgl 不支持加载AssetBundle
				{
					try
					{
						WWW www	= new WWW(filePath);
						//webgl 只有主线程,同步等待下载永远等不到完成,未完成即按加载失败处理
						poPkg	= www.isDone ? www.assetBundle : null;
					}
					catch(Exception)
					{
						poPkg	= null;
					}
				}
				else
				{
					poPkg	= loadFromFile (filePath);
				}
				if (poPkg == null) {
					SCLogger.Log("<color=#ff0000>镜像文件<color=#00ff00>[{0}]</color>加载失败</color>",filePath);
					return null;
				}
				
				// The entry is created only after the file loaded, so a failed synchronous load
				// leaves nothing in m_BundleList.
				pkgBundle = new Bundle (manifestType, bundleName);
				pkgBundle.assetBundle	= poPkg;
				pkgBundle.isLoading		= false;
				m_BundleList.Add(pkgBundle);
			} else {
				pkgBundle.refCount++;
			}
			return pkgBundle;
		}
		
		/// <summary>
		/// Adds a reference exactly as LoadBundle does, and returns null when the bundle could not
		/// be loaded.
		/// </summary>
		public static AssetBundle LoadAssetBundle(ManifestType manifestType, string bundleName)
		{
			Bundle pkgBundle	= LoadBundle (manifestType, bundleName);
			if (pkgBundle != null) {
				return pkgBundle.assetBundle;
			}
			return null;
		}

		/// <summary>
		/// 加载镜像
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		static IEnumerator LoadBundleAsync(ManifestType manifestType, string bundleName)
		{
			// The entry is listed before any waiting, with isLoading true, so other loaders that
			// find it wait for it instead of starting a second load.
			Bundle pkgBundle	= new Bundle (manifestType, bundleName);
			m_BundleList.Add(pkgBundle);
			
			Manifest manifest	= FindManifest (manifestType);
			string filePath		= manifest.manifestFolder + bundleName;
			if (Application.platform == RuntimePlatform.WebGLPlayer)
			{
				WWW www	= new WWW(filePath);
				yield return www;
				pkgBundle.assetBundle = www.assetBundle;
			}
			else
			{
				AssetBundleCreateRequest pkgRequest;
				// Requests are shared by file path, so two coroutines loading the same file wait
				// on one AssetBundleCreateRequest.
				if(!m_pkgRequestMap.TryGetValue (filePath, out pkgRequest)) {
					pkgRequest	= loadFromFileAsync (filePath);
					m_pkgRequestMap.Add (filePath, pkgRequest);
				}
				
				yield return pkgRequest;
				// Can be null if the load failed; isLoading is still cleared below, so waiters see
				// a finished entry with no bundle.
				pkgBundle.assetBundle = pkgRequest.assetBundle;
			}
			pkgBundle.isLoading = false;
			// Dropping the path lets a later load of the same file create a fresh request.
			m_pkgRequestMap.Remove (filePath);
		}

		/// <summary>
		/// 异步加载镜像
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		/// <param name="cbComplete">回调接口</param>
		/// <param name="args">参数</param>
		public static void LoadBundleAsync(ManifestType manifestType, string bundleName, Action<AssetBundle, object[]> cbComplete, params object[] args)
		{
			// Without Init nothing starts, and cbComplete is not called.
			if (m_mainLoop != null) {
				try {
					m_mainLoop.StartCoroutine(OnLoadBundleAsync(manifestType, bundleName, cbComplete, args));
				} catch (System.Exception e) {
					SCLogger.LogException (e);
				}
			}
		}
		static IEnumerator OnLoadBundleAsync(ManifestType manifestType, string bundleName, Action<AssetBundle, object[]> cbComplete, params object[] args)
		{
			Manifest manifest	= FindManifest (manifestType);
			if (manifest != null) {
				Bundle pkgBundle	= FindBundle (manifestType, bundleName);
				if (pkgBundle == null) {
					// The nested coroutine finishes before this resumes, after which the new entry
					// is fetched from the list.
					yield return LoadBundleAsync (manifestType, bundleName);
					pkgBundle = FindBundle (manifestType, bundleName);
				} else {
					// Polls once per frame until the other loader clears isLoading.
					while(pkgBundle.isLoading){
						yield return 1;
					}
					// Only the reuse path increments, because a newly created entry already starts
					// at 1.
					pkgBundle.refCount++;
				}

				if (!pkgBundle.isLoading && pkgBundle.assetBundle != null) {
					// Every dependency is loaded or waited for and referenced before the callback
					// runs, so its assets can resolve their references.
					string[] pkgList 	= manifest.manifestBundle.GetAllDependencies (bundleName);
					int nCount			= pkgList.Length;
					for (int i = 0; i < nCount; i ++) {
						string dpsPath		= pkgList [i];
						Bundle dpsBundle	= FindBundle (manifestType, dpsPath);
						if (dpsBundle == null) {
							yield return LoadBundleAsync (manifestType, dpsPath);
						} else {
							while(dpsBundle.isLoading)
							{
								yield return 1;
							}
							dpsBundle.refCount++;
						}
					}
					cbComplete (pkgBundle.assetBundle, args);
				} else {
					SCLogger.LogError ("异步加载[<color=#00ff00>{0}</color>][<color=#00ff00>{1}</color>]失败!",manifestType,bundleName);
					// The callback still runs on failure, with a null bundle.
					cbComplete (null, args);
				}
			}
			else
			{
				SCLogger.LogError ("异步加载[<color=#00ff00>{0}</color>][<color=#00ff00>{1}</color>]失败,不存在资源清单",manifestType,bundleName);
				cbComplete (null, args);
			}
		}

		#endregion

		#region 查找镜像
		/// <summary>
		/// 查找镜像
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		static Bundle FindBundle(ManifestType manifestType, string bundleName)
		{
			// Compares names exactly and case-sensitively, which is why the asset paths lowercase
			// bundle names first.
			return m_BundleList.Find (find => find.manifestType == manifestType && find.bundleName == bundleName);
		}
		
		/// <summary>
		/// 查找镜像
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		public static AssetBundle FindAssetBundle(ManifestType manifestType, string bundleName)
		{
			Bundle pkgBundle	= FindBundle (manifestType, bundleName);
			if (pkgBundle != null) {
				return pkgBundle.assetBundle;
			}
			return null;
		}

		/// <summary>
		/// 卸载镜像
		/// </summary>
		/// <param name="bundle">镜像</param>
		/// <param name="unloadAllLoadedObjects">是否释放所有资源</param>
		static bool UnloadBundle(Bundle bundle, bool unloadAllLoadedObjects)
		{
			// At the last reference the entry leaves the list, and true is returned only if an
			// AssetBundle was actually unloaded. Example: with refCount 3, two calls decrement it
			// to 1 and the third removes the entry.
			if (bundle.refCount == 1) {
				m_BundleList.Remove (bundle);
				if (bundle.assetBundle != null) {
					bundle.assetBundle.Unload (unloadAllLoadedObjects);
					bundle.assetBundle = null;
					return true;
				}
			} else {
				bundle.refCount--;
			}
			return false;
		}

		#endregion
		
		#region 加载镜像资源

		/// <summary>
		/// 查找资源
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		/// <param name="assetName">资源名</param>
		static Asset FindAsset(ManifestType manifestType, string bundleName, string assetName)
		{
			// The bundle name is lowercased here, but the asset name must match exactly.
			Bundle pkgBundle = FindBundle (manifestType, bundleName.ToLower ());
			if (pkgBundle == null) {
				return null;
			}
			return pkgBundle.assetList.Find (find => find.assetName == assetName);
		}
		
		public static UnityEngine.Object LoadAsset(ManifestType manifestType, string bundleName, string assetName, Type type)
		{
			if (type == null) {
				return null;
			}
			Asset asset	= FindAsset (manifestType, bundleName, assetName);
			if (asset == null) {
				Manifest manifest	= AssetLoader.FindManifest (manifestType);
				if (manifest == null) {
					SCLogger.LogError("同步加载资源失败:{0},不存在资源清单",assetName);
					return null;
				}
				// The entry starts with refCount 1. It is stored in the bundle's list only if the
				// load succeeds.
				asset				= new Asset (assetName);
				
				bundleName			= bundleName.ToLower ();
				Bundle pkgBundle	= LoadBundle (manifestType, bundleName);
				if (pkgBundle != null) {
					if (pkgBundle.isLoading) {
						// The bundle is still loading asynchronously, so the request is queued for
						// Resolve and this call returns null.
						m_lstRequest.Enqueue (new LoadAssetRequest (manifestType, bundleName, assetName, type));
					} else {
						// Each dependency gets one more reference through LoadBundle before the
						// asset is read.
						string[] pkgList	= manifest.manifestBundle.GetAllDependencies (bundleName);
						int count = pkgList.Length;
						for (int i = 0; i < count; i ++) {
							string dpsPath	= pkgList [i];
							LoadBundle (manifestType, dpsPath);
						}
						asset.objAsset	= pkgBundle.assetBundle.LoadAsset (assetName, type);
						if (asset.objAsset != null) {
							asset.refBundle	=  pkgBundle;
							pkgBundle.assetList.Add (asset);
						} else {
							SCLogger.LogError ("同步加载资源失败:bundleName={0},assetName={1}",bundleName,assetName);
						}
					}
				}
			} else {
				// The cached object is returned without touching Unity, one more reference taken.
				asset.refCount++;
			}
			return asset.objAsset;
		}

		public static T LoadAsset<T>(ManifestType manifestType, string bundleName, string assetName) where T : UnityEngine.Object
		{
			// The as-cast yields null when the loaded object is not a T.
			return LoadAsset (manifestType, bundleName, assetName, typeof(T)) as T;
		}

		public static UnityEngine.Object LoadAsset(ManifestType manifestType, string bundleName, string assetName, string typeName)
		{
			// If the name resolves to null, the type check in LoadAsset returns null.
			Type type = typeName.GetTypeByName ();
			return LoadAsset (manifestType, bundleName, assetName, type);
		}
		
		/// <summary>
		/// 加载游戏物体
		/// </summary>
		/// <param name="bundleName">镜像名</param>
		/// <param name="assetName">资源名</param>
		/// <param name="cbComplete">加载完成的回调</param>
		/// <param name="args">参数</param>
		public static void LoadAssetAsync<T>(ManifestType manifestType, string bundleName, string assetName, Action<T, object[]> cbComplete, params object[] args) where T : UnityEngine.Object
		{
			// Without Init nothing starts, and cbComplete is not called.
			if (m_mainLoop != null) {
				try {
					m_mainLoop.StartCoroutine(OnLoadAssetAsync<T>(manifestType, bundleName, assetName, cbComplete, args));
				} catch (System.Exception e) {
					SCLogger.LogException (e);
				}
			}
		}

		static IEnumerator OnLoadAssetAsync<T>(ManifestType manifestType, string bundleName, string assetName, Action<T, object[]> cbComplete, params object[] args) where T : UnityEngine.Object
		{
			Asset asset			= FindAsset (manifestType, bundleName, assetName);
			if (asset == null) {
				Manifest manifest	= AssetLoader.FindManifest (manifestType);
				if (manifest == null) {
					SCLogger.LogError("异步加载资源失败:{0},不存在资源清单",assetName);
					// Ends without invoking cbComplete.
					yield break;
				}
				asset				= new Asset (assetName);
				
				bundleName			= bundleName.ToLower ();
				Bundle pkgBundle	= FindBundle (manifestType, bundleName);
				if (pkgBundle == null) {
					yield return LoadBundleAsync (manifestType, bundleName);
					pkgBundle		= FindBundle (manifestType, bundleName);
				}
				if (pkgBundle != null) {
					if (pkgBundle.isLoading) {
						// The callback travels with the queued request, so it runs only when
						// Resolve replays the request.
						m_lstRequest.Enqueue (new LoadAssetAsyncRequest<T> (manifestType, bundleName, assetName, cbComplete, args));
						yield break;
					} else {
						string[] pkgList	= manifest.manifestBundle.GetAllDependencies (bundleName);
						int count = pkgList.Length;
						for (int i = 0; i < count; i ++) {
							string dpsPath	= pkgList [i];
							// Only dependencies missing from the list are loaded here; existing
							// entries are used as they are.
							Bundle dpsBundle= FindBundle (manifestType, dpsPath);
							if (dpsBundle == null) {
								yield return LoadBundleAsync (manifestType, dpsPath);
							}
						}
						AssetBundleRequest request = pkgBundle.assetBundle.LoadAssetAsync (assetName, typeof(T));
						// The coroutine resumes when Unity finishes the asset request.
						yield return request;
						
						//资产已加载或场景背包未包含次资产
						if (request.asset != null) {
							asset.objAsset	= request.asset;
							asset.refBundle	= pkgBundle;
							pkgBundle.assetList.Add (asset);
						}else {
							SCLogger.LogError ("喊出对象失败:bundleName = {0},assetName = {1},typeName = {2}",bundleName,assetName,typeof(T).ToString());
						}
					}
				}
			}
			else {
				asset.refCount++;
			}
			// After a failed load objAsset is null, so the callback receives null.
			T assetT = asset.objAsset as T;
			cbComplete (assetT, args);
		}

		#endregion

		#region 释放镜像资源
		/// <summary>
		/// 卸载资源
		/// </summary>
		/// <param name="asset">资源</param>
		static bool UnloadAsset(Asset asset)
		{
			if (asset != null) {
				// Example: an asset loaded twice has refCount 2; the first call makes it 1, and
				// the second removes it and returns true. The bundle is not unloaded.
				if (asset.refCount == 1) {
					if (asset.refBundle != null) {
						asset.refBundle.assetList.Remove (asset);
					}
					asset.objAsset	= null;
					return true;
				} else {
					asset.refCount--;
				}
			}
			return false;
		}

		public static void UnloadAsset(ManifestType manifestType, string bundleName, string assetName)
		{
			Asset asset	= FindAsset (manifestType, bundleName, assetName);
			UnloadAsset (asset);
		}
		#endregion
		
		#region 请求队列
		/// <summary>
		/// 请求队列
		/// </summary>
		class Request
		{
			protected	ManifestType manifestType;

			protected	string bundleName;

			public Request(ManifestType mType, string bName){
				manifestType = mType;
				bundleName	= bName;
			}

			public virtual void Require(){}
		}
		/// <summary>
		/// FIFO of deferred loads; Resolve takes them from the front.
		/// </summary>
		static Queue<Request> 	m_lstRequest	= new Queue<Request>();
		/// <summary>
		/// 同步加载请求
		/// </summary>
		class LoadAssetRequest : Request
		{
			protected	string assetName;
			
			//类型
			public		Type type;	

			public LoadAssetRequest(ManifestType mType, string bName, string aName, Type t):base(mType, bName){
				assetName	= aName;
				type		= t;
			}

			/// <summary>
			/// Replays the full LoadAsset path, which can queue the request again if the bundle is
			/// still loading.
			/// </summary>
			public override void Require()
			{
				AssetLoader.LoadAsset (manifestType, bundleName, assetName, type);
			}
		}
		/// <summary>
		/// 异步加载请求
		/// </summary>
		class LoadAssetAsyncRequest<T> : Request where T : UnityEngine.Object
		{
			protected	string 					assetName;
			private		Action<T, object[]> 	cbComplete;
			private		object[] 				args;
			
			public LoadAssetAsyncRequest(ManifestType mType, string bName, string aName, Action<T, object[]> cb, object[] s):base(mType, bName){
				assetName	= aName;
				cbComplete	= cb;
				args		= s;
			}
			
			/// <summary>
			/// Starts a fresh coroutine, so the stored callback runs when that load completes.
			/// </summary>
			public override void Require()
			{
				AssetLoader.LoadAssetAsync<T> (manifestType, bundleName, assetName, cbComplete, args);
			}
		}

		/// <summary>
		/// 异步加载请求
		/// </summary>
		class LoadBundleAsyncRequest : Request
		{
			private		Action<AssetBundle, object[]> 	cbComplete;
			private		object[] 				args;
			
			public LoadBundleAsyncRequest(ManifestType mType, string bName, Action<AssetBundle, object[]> cb, object[] s):base(mType, bName){
				cbComplete	= cb;
				args		= s;
			}
			
			public override void Require()
			{
				AssetLoader.LoadBundleAsync (manifestType, bundleName, cbComplete, args);
			}
		}

		#endregion
		
		/// <summary>
		/// 加载请求解决
		/// </summary>
		public static void Resolve()
		{
			// Handles one request per call, so a backlog of n queued requests needs n calls.
			if (m_lstRequest.Count > 0) {
				Request request	= m_lstRequest.Dequeue ();
				request.Require ();
			}
		}
		
		/// <summary>
		/// 清除镜像
		/// </summary>
		public static int Clear()
		{
			int count	= 0;
			// The loop ends because each pass either removes the first bundle or lowers its
			// refCount, and repeated passes reach 1.
			while(m_BundleList.Count > 0) {
				Bundle pkgBundle	= m_BundleList[0];
				if (pkgBundle != null) {
					// Each UnloadAsset lowers refCount until the asset is removed at 1, so this
					// inner loop empties the list.
					while (pkgBundle.assetList.Count > 0) {
						Asset asset	= pkgBundle.assetList[0];
						if (UnloadAsset (asset)) {
							count ++;
						}
					}
					// Passes true, so objects already loaded from the bundle are unloaded too.
					if (UnloadBundle (pkgBundle, true)) {
						count ++;
					}
				}
			}
			// Count of assets removed plus bundles whose AssetBundle was unloaded.
			return count;
		}

		public  static void Init(MonoBehaviour mainLoop)
		{
			// Must be set before any async load, which starts its coroutines on this object.
			m_mainLoop = mainLoop;
		}

		static MonoBehaviour m_mainLoop;
	}
}
