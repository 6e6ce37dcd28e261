using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads asset bundles from the content server, reporting progress while a download runs.
/// The caller owns the finished WWW and disposes it.
/// </summary>
public class AssetBundleDownloadManager : MonoBehaviour
{
	const string BUNDLES_URL = "https://cdn.example/AssetBundles/Android/";

	private static AssetBundleDownloadManager _instance;

	public static AssetBundleDownloadManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(AssetBundleDownloadManager)) as AssetBundleDownloadManager;
			}
			return _instance;
		}
	}

	public void DownloadAssetBundle(string assetBundleName, Action<float> onProgress, Action<WWW> onComplete)
	{
		StartCoroutine(DownloadCoroutine(assetBundleName, onProgress, onComplete));
	}

	private IEnumerator DownloadCoroutine(string assetBundleName, Action<float> onProgress, Action<WWW> onComplete)
	{
		WWW www = new WWW(BUNDLES_URL + assetBundleName);
		while (!www.isDone)
		{
			if (onProgress != null)
			{
				onProgress(www.progress);
			}
			yield return null;
		}
		onComplete(www);
	}
}
