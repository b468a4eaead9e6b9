using System;
using System.Collections;
using UnityEngine;

namespace Base.Assets
{
	/// <summary>
	/// Loads the game's assets by path. Assets come from the engine's Resources: this build ships no asset bundles,
	/// so the bundle steps of start-up (import, load) find none and finish at once.
	/// </summary>
	public class AssetManager
	{
		private static AssetManager _instance;

		public static AssetManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AssetManager();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Set when start-up skips the bundles and uses the Resources only.
		/// </summary>
		public bool ForceLocalResources { get; set; }

		private string _bundleFolder;

		public UnityEngine.Object Load(string path)
		{
			return Resources.Load(path);
		}

		public T Load<T>(string path) where T : UnityEngine.Object
		{
			return Resources.Load<T>(path);
		}

		public T[] LoadAll<T>(string path) where T : UnityEngine.Object
		{
			return Resources.LoadAll<T>(path);
		}

		public AsyncOperation LoadUnityAsync<T>(string path) where T : UnityEngine.Object
		{
			return Resources.LoadAsync<T>(path);
		}

		/// <summary>
		/// Clears the downloaded bundles; there are none to clear.
		/// </summary>
		public void CleanCache()
		{
		}

		/// <summary>
		/// Takes the folder that holds the launcher's downloaded bundles.
		/// </summary>
		public void InitializeOffline(string bundleFolder)
		{
			this._bundleFolder = bundleFolder;
		}

		/// <summary>
		/// Imports the downloaded bundles, reporting progress, then calls done. No bundles means nothing to import.
		/// </summary>
		public void EnsureUpdated(MonoBehaviour host, Action done, Action<float, int, int> progress)
		{
			Debug.LogFormat("No asset bundles to import from {0}", this._bundleFolder);
			progress(1f, 0, 0);
			done();
		}

		/// <summary>
		/// Loads the imported bundles, reporting progress. No bundles means nothing to load.
		/// </summary>
		public IEnumerator LoadAllAssetBundleCoro(MonoBehaviour host, string[] bundleNames, Action<float, int, int> progress)
		{
			progress(1f, 0, 0);
			yield break;
		}
	}
}
