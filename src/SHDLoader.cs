/*
 * Downloads the SHD atlas asset bundles one at a time, only when the SHD tier is active and free
 * disk space allows. Each finished bundle is recorded by a persisted flag keyed by atlas name and
 * version, so only missing or re-versioned atlases are fetched. Once the queue empties, it posts
 * DownloadedSHDAtlases and destroys its GameObject. A failed download stops the chain, and a later
 * connectivity change with internet starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SHDLoader : MonoBehaviour
{
	/// <summary>
	/// Paired with atlasVersions by index, so both arrays must stay the same length and order.
	/// </summary>
	public static string[] atlasNames = new string[] {
		"GameAtlas",
		"MapAtlas",
		"CompressedAtlas",
		"CompressedAtlas2",
		"CompressedAtlas3",
		"AdditiveAtlas",
		"MapAtlas2",
		"MapAtlas3"
	};

	/// <summary>
	/// Changing an entry changes that atlas's prefs key and bundle name, so the atlas counts as not
	/// downloaded and is fetched again.
	/// </summary>
	public static string[] atlasVersions = new string[] {
		"1.68",
		"1.25",
		"1.33",
		"1.33",
		"1.05",
		"1.22",
		"1.01",
		"1.03"
	};

	public static int TOTAL_ASSET_BUNDLES
	{
		get
		{
			return atlasNames.Length;
		}
	}

	private int _totalLoadingParts = 1; // Use 1 to include the resource downloading as a part of the total
	private int _currentLoadingPartIndex;

	private bool _isDownloading;

	private Queue<int> atlasesForDownloadIndices = new Queue<int>();

	public static bool isUsingSHDAtlases;

	void Start()
	{
		NotificationCenter.AddListener(OnConnectivityChange, NotificationType.ConnectivityChange);

		StartDownload();

		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (App.isQuitting)
			return;

		NotificationCenter.RemoveListener(OnConnectivityChange, NotificationType.ConnectivityChange);
	}

	private void OnConnectivityChange(Notification note)
	{
		if (ConnectivityPollManager.HasInternet)
		{
			StartDownload();
		}
	}

	void StartDownload()
	{
		// Skips HD devices and any call while a download chain is already running.
		if (!ResolutionSwitchController.IsSHD || _isDownloading)
		{
			return;
		}

		// The disk space check applies only when something is still missing.
		if (!HasDownloadedAllAtlases() &&
			!FreeDiskSpaceFetcher.HasEnoughDiskSpaceFor(157286400L))
		{
			return;
		}

		for (int i = 0; i < atlasNames.Length; i++)
		{
			if (!HasAlreadyDownloadedAtlas(i))
			{
				atlasesForDownloadIndices.Enqueue(i);
			}
		}

		if (atlasesForDownloadIndices.Count > 0)
		{
			_isDownloading = true;
			// Part counts add up. For example, 3 missing atlases make 1 + 3 = 4 parts.
			_totalLoadingParts += atlasesForDownloadIndices.Count;
			DownloadNextAssetBundle();
		}
	}

	void DownloadNextAssetBundle()
	{
		// An empty queue means the chain finished.
		if (atlasesForDownloadIndices.Count == 0)
		{
			_isDownloading = false;
			NotificationCenter.Post(NotificationType.DownloadedSHDAtlases);
			Destroy(gameObject);
			return;
		}


		int atlasIndex = atlasesForDownloadIndices.Dequeue();

		string atlasName = atlasNames[atlasIndex];

		var assetBundleName = GetAssetBundleName(atlasIndex);

		AssetBundleDownloadManager.Instance.DownloadAssetBundle(assetBundleName, UpdateDownloadingProgress, (www) =>
		{
			if (www.error == null)
			{
				// A bundle is marked downloaded only on success, before the next one is requested.
				_currentLoadingPartIndex++;
				AVPrefs.SetInt("AlreadyDownloaded" + atlasName + "_" + atlasVersions[atlasIndex], 1);
				AVPrefs.Save();

				DownloadNextAssetBundle();
			}
			else
			{
				// Clearing the flag lets a later connectivity change start downloading again.
				_isDownloading = false;
			}
			www.Dispose();
		});
	}

	void UpdateDownloadingProgress(float currentLoadingPartProgress)
	{
		var progress =
			(float)_currentLoadingPartIndex / (float)_totalLoadingParts +
			currentLoadingPartProgress / (float)_totalLoadingParts;
	}

	public static bool HasAlreadyDownloadedAtlas(int index)
	{
		// Reads a key such as "AlreadyDownloaded" + "GameAtlas" + "_" + "1.68". It counts only
		// when the stored value is 1.
		return AVPrefs.GetInt("AlreadyDownloaded" + atlasNames[index] + "_" + atlasVersions[index], 0) == 1;
	}

	public static bool HasDownloadedAllAtlases()
	{
		for (int i = 0; i < atlasNames.Length; i++)
		{
			if (!HasAlreadyDownloadedAtlas(i))
			{
				return false;
			}
		}
		return true;
	}

	public static string GetAssetBundleName(int index)
	{
		// For index 0 this gives "SHD_GameAtlasSHD_1.68".
		return "SHD_" + atlasNames[index] + "SHD_" + atlasVersions[index];
	}
}
