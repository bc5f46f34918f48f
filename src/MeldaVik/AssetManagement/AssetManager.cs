/*
 * Loads assets by path and tracks how many users each has, sharing one AssetInfo per path and
 * recycling released infos through a pool. GetInstance and GetResource find or create the path's
 * info and add a reference. DestroyInstance or CleanUp remove one for a tracked instance and, at
 * zero, return the info to the pool and reset it. Spawned instances are mapped to their info so
 * the count can be found when the object goes away. Initialize must run before Heroes or Fonts are
 * read, since both stay null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Miscs;
namespace MeldaVik.AssetManagement
{
    public class AssetManager : SingletonComponent<AssetManager>
    {
        #region UI General
        public GameObject cardModel;
        public CardList heroList;
        public GameObject confirmCell;
        public GameObject multiTarget;
        public List<FontLanguage> fonts;
        #endregion

        private static ObjectPool<AssetInfo> _assetInfoPool = new ObjectPool<AssetInfo>(10, 5);
        /// <summary>
        /// One AssetInfo per path, shared by every caller that asks for that path.
        /// </summary>
        private static Dictionary<string, AssetInfo> _assetInfos = new Dictionary<string, AssetInfo>();

        //save with objects
        private static Dictionary<UnityEngine.Object, AssetInfo> _objAssetDict = new Dictionary<UnityEngine.Object, AssetInfo>();

        private static LoadSource _loadSource = LoadSource.Resource;
        public static Dictionary<ushort, Card> Heroes { get; private set; }
        public static Dictionary<string, FontLanguage> Fonts { get; private set; }

        public static AssetManager Instance
        {
            get { return _Instance; }
        }

        public void Initialize()
        {
            _loadSource = LoadSource.AssetBundle;
            Heroes = new Dictionary<ushort, Card>();
            // Dictionary.Add throws if two listed heroes share a card ID.
            foreach (var hero in Instance.heroList.Cards)
            {
                Heroes.Add(hero.cardID, hero);
            }

            Fonts = new Dictionary<string, FontLanguage>();
            foreach (var item in Instance.fonts)
            {
                // Fonts are keyed by the language enum's name; a repeated language also throws.
                Fonts.Add(item.language.ToString(), item);
            }
        }

        /// <summary>
        /// Clears all unused assets.
        /// </summary>
        public static void CleanUp()
        {
            // Rebuilds the map instead of removing entries while enumerating it, and keeps only
            // keys that are still live objects.
            Dictionary<UnityEngine.Object, AssetInfo> newDic = new Dictionary<UnityEngine.Object, AssetInfo>();
            foreach (KeyValuePair<UnityEngine.Object, AssetInfo> pair in _objAssetDict)
            {
                //remove unused assets
                if (pair.Key == null)
                {
                    // Unity's equality reports destroyed objects as null, so this branch handles
                    // instances destroyed without DestroyInstance; each one drops one reference
                    // from its info.
                    AssetInfo info = _objAssetDict[pair.Key];
                    info.RefCount -= 1;

                    if (info.RefCount == 0)
                    {
                        // At zero the info goes back to the pool, leaves the path map and is
                        // reset, so the next request for that path allocates a fresh info and
                        // loads again.
                        _assetInfoPool.Release(info);
                        _assetInfos.Remove(info.Path);
                        info.Reset();
                    }
                }
                else
                {
                    newDic.Add(pair.Key, pair.Value);
                }
            }
            _objAssetDict = newDic;
        }

        /// <summary>
        /// Gets a instance with the specified path and object sets or clears dontDestroyOnLoad.
        /// </summary>
        /// <returns>The instance.</returns>
        /// <param name="path">Path.</param>
        /// <param name="dontDestroy">If set to <c>true</c> don't destroy.</param>
        public GameObject GetInstance(string path, bool dontDestroy = false)
        {
            AssetInfo _info = null;
            // Get-or-create: a new info comes from the pool and takes the path; nothing loads
            // until the asset object is first needed.
            if (!_assetInfos.TryGetValue(path, out _info))
            {
                _info = _assetInfoPool.Allocate();
                _info.Path = path;
                _assetInfos.Add(path, _info);
            }

            // Each call adds one reference. For example, two spawns of one prefab give a count of
            // 2, and destroying both brings it to 0 and frees the info.
            _info.RefCount += 1;
            // The as cast yields null when the clone is not a GameObject, and only non-null clones
            // are mapped to their info.
            GameObject _go = UnityEngine.Object.Instantiate(_info.GetAssetObject()) as GameObject;

            if (null != _go)
            {
                _objAssetDict.Add(_go, _info);
            }

            if (dontDestroy)
            {
                DontDestroyOnLoad(_go);
            }
            return _go;
        }

        /// <summary>
        /// Gets any Object as specified type.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="path">Path.</param>
        /// <typeparam name="T">Type <see cref="UnityEngine"/>Object</typeparam>
        public T GetResource<T>(string path) where T : UnityEngine.Object
        {
            AssetInfo _info = null;
            if (!_assetInfos.TryGetValue(path, out _info))
            {
                _info = _assetInfoPool.Allocate();
                _info.Path = path;
                _assetInfos.Add(path, _info);
            }

            // Adds a reference like GetInstance but returns the shared asset itself, not a clone;
            // the cast throws if the asset at the path is not a T.
            _info.RefCount += 1;
            return (T)_info.GetAssetObject();
        }

        /// <summary>
        /// Destroies the actual <see cref="UnityEngine.GameObject"/> instance.
        /// </summary>
        /// <param name="go">Go.</param>
        public void DestroyInstance(GameObject go)
        {
            // Only instances created by GetInstance and still mapped lose a reference; any other
            // object is just destroyed below.
            if ((null != go) && _objAssetDict.ContainsKey(go))
            {
                AssetInfo _info = _objAssetDict[go];
                _objAssetDict.Remove(go);

                _info.RefCount -= 1;
                if (_info.RefCount == 0)
                {
                    _assetInfoPool.Release(_info);
                    _assetInfos.Remove(_info.Path);
                    _info.Reset();
                }
            }
            Destroy(go);
        }
    }
}
