/*
 * Wraps one Resources path with a lazily loaded asset and a reference count kept by its callers.
 * Reset wipes it so a pool can hand it out again. The asset is loaded synchronously on first
 * request, or by a private coroutine that reports load progress.
 */
using System;
using System.Collections;
using UnityEngine;
using MeldaVik.Core;
namespace MeldaVik.AssetManagement
{
    public class AssetInfo : IReusable
    {
        private UnityEngine.Object _object;
        public string Path { get; set; }
        /// <summary>
        /// True only once a load has produced a non-null object; Reset makes it false again.
        /// </summary>
        public bool IsLoaded { get { return null != _object; } }
        public int RefCount { get; set; }

        #region Constructors
        /// <summary>
        /// Creates a new Asset info instance with the given asset path.
        /// </summary>
        /// <param name="path">Path.</param>
        public AssetInfo(string path)
        {
            this.Path = path;
        }
        /// <summary>
        /// Initializes a new empty instance of the <see cref="AssetInfo"/> class.
        /// </summary>
        public AssetInfo()
        {
        }
        #endregion

        /// <summary>
        /// Gets the actual asset object.
        /// </summary>
        /// <returns>The asset object.</returns>
        public UnityEngine.Object GetAssetObject()
        {
            // A failed load leaves the object null, so every later call tries the load again.
            if (null == _object)
            {
                this.LoadResource();
            }
            return _object;
        }

        /// <summary>
        /// Loads a Resource with the underlying path.
        /// </summary>
        private void LoadResource()
        {
            try
            {
                _object = Resources.Load(Path);

                // Unity objects convert to false when null, so a missing resource is only logged,
                // not thrown.
                if (!_object)
                {
                    Debug.Log("Load Resource failed:" + Path);
                }

            }
            catch (Exception exception)
            {
                Debug.Log(exception.ToString());
            }
        }

        /// <summary>
        /// Returns a cached asset at once. Otherwise it polls the request each frame and reports
        /// progress until it is done, then stores the asset and passes it to the callback.
        /// </summary>
        private IEnumerator GetAssetObjectAsync(Action<UnityEngine.Object> _loaded,
             Action<float> _progress = null)
        {
            if (null != _object)
            {
                _loaded(_object);
                yield break;
            }

            ResourceRequest _resRequest = Resources.LoadAsync(Path);
            while (!_resRequest.isDone)
            {
                if (null != _progress)
                {
                    _progress(_resRequest.progress);
                }
                yield return null;
            }
            _object = _resRequest.asset;
            if (null != _loaded)
            {
                _loaded(_object);
            }
            yield return _resRequest;
        }

        public void Reset()
        {
            // Zeroes the count, asks Unity to unload unreferenced assets, drops this reference and
            // forces a garbage collection; Path is left as it was.
            RefCount = 0;
            Resources.UnloadUnusedAssets();
            _object = null;
            GC.Collect();
        }
    }
}
