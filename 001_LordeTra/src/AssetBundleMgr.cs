/*
 * Loads asset bundles from the streaming assets folder and counts how many times each one is
 * loaded, so a bundle keeps one dictionary entry however many callers use it. The manifest bundle
 * named StreamingAssets is loaded the first time mainAssetBundleManifest is read. Its manifest
 * gives the dependency list that LoadBundle walks before it loads the requested bundle. Assets are
 * then read through the lookup methods, and UnLoadBundle drops one reference and disposes the
 * entry once its count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using LordeTra;
public class AssetBundleMgr : SingletonClass<AssetBundleMgr> {
        public string releativeBuildPath = "Assets/BundleRes/";
        public string releativeSavedPath = "Assets/StreamingAssets/";
        //保存主资源包，也就是平台的文件夹，用来管理获取我们的资源报，这个报虽然很小，但是里面装了两个信息，
        //一个是BundleName,另一个是依赖关系
        AssetBundleManifest m_MainAssetBundleManifest;
        /// <summary>
        /// Keyed by the name as LoadOneBundle stores it: lowercased, except StreamingAssets, which
        /// keeps its case. The lookup and unload methods match only that stored key.
        /// </summary>
        Dictionary<string,ABInfo> bundles=new Dictionary<string,ABInfo>();
    //平台包
        public AssetBundleManifest mainAssetBundleManifest
        {
            get
            {
                // The manifest bundle is loaded once and cached in the field. Its load goes
                // through LoadOneBundle, so it also takes an entry in bundles.
                if (m_MainAssetBundleManifest==null) {
                //加载StreamingAssets包，通过manifast，来使用包的依赖关系。
                    LoadOneBundle("StreamingAssets", true);
                    m_MainAssetBundleManifest = LoadAssetFromBundle<AssetBundleManifest>("StreamingAssets", "AssetBundleManifest");
                }
                return m_MainAssetBundleManifest;
            }
        }

        public string buildAssetBundlePath
        {
            get {
                return Application.dataPath+ "/BundleRes";
            }
        }

        public string savedAssetBundlePath {
            get {
                return Application.streamingAssetsPath+ "/";
            }

        }
        /// <summary>
        /// Loads the bundle's dependencies, then the bundle itself; each gets one more reference per
        /// call.
        /// </summary>
        public  void LoadBundle(string bundleName, bool loadallAssets = true)
        {
            // GetAllDependencies returns direct and indirect dependencies, so a bundle that needs
            // one which in turn needs another yields both names, and each of them gets one more
            // reference.
            string[] depens = mainAssetBundleManifest.GetAllDependencies(bundleName);
            if (depens.Length==0)
            {
                LoadOneBundle(bundleName, true);
                return;
            }
            else
            {
                foreach (var bundle in depens)
                {
                    if (string.IsNullOrEmpty(bundle))
                    {
                        continue;
                    }
                    LoadOneBundle(bundle, true);

                }
                // The requested bundle is loaded after its dependencies so they are already in
                // memory when it loads.
                LoadOneBundle(bundleName, true);
            }
        }

        void LoadOneBundle(string bundleName,bool loadAllAssets=true) {
            if (!bundleName.Equals("StreamingAssets")) {
                bundleName = bundleName.ToLower();
            }
            // A repeat load only raises the count; the file is read from disk only on the first
            // load of a name.
            if (bundles.TryGetValue(bundleName, out ABInfo abInfo)) {
                abInfo.refCount += 1;
            }
            else
            {
                string savedPath = Path.Combine(savedAssetBundlePath, bundleName);
                AssetBundle assetBundle = AssetBundle.LoadFromFile(savedPath);
                abInfo = new ABInfo(bundleName, assetBundle);
                bundles.Add(bundleName, abInfo);
                if (loadAllAssets)
                {
                    assetBundle.LoadAllAssets();
                }

            }
        }
        public void UnLoadBundle(string bundleName)
        {
            if (bundles.TryGetValue(bundleName, out ABInfo abInfo))
            {
                abInfo.refCount -= 1;
                // Disposal happens only when the count is exactly zero, and unloading a name that
                // is not in the dictionary does nothing.
                if (abInfo.refCount == 0)
                {
                    abInfo.Dispose();
                    bundles.Remove(bundleName);
                }
            }
        }

        public T LoadAssetFromBundle<T>(string bundleName, string prefab) where T : UnityEngine.Object
        {
            if (bundles.TryGetValue(bundleName, out ABInfo abInfo))
            {
                return abInfo.assetBundle.LoadAsset<T>(prefab);
               
            }
            else
            {
                Debug.LogError(string.Format("获取{0}上的资源{1}出错", bundleName, prefab));
                return null;
            }
        }
        public UnityEngine.Object[] LoadAllAssetsFromBundle(string bundleName)
        {
            if (bundles.TryGetValue(bundleName, out ABInfo abInfo))
            {
                return abInfo.assetBundle.LoadAllAssets();
            }
            return null;
        }

        public AssetBundleRequest LoadAssetsFromBundleAsyn(string bundleName)
        {
            if (bundles.TryGetValue(bundleName, out ABInfo abInfo))
            {
                return  abInfo.assetBundle.LoadAllAssetsAsync();
            }
            return null;
        }

}
