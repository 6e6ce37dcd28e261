/*
 * Hands out Texture2D images by URL from one persistent MonoBehaviour. It checks an in-memory
 * dictionary first, then PNG files under persistentDataPath/imageCache, and downloads over WWW
 * only when both miss. Cache file names come from FlattenURLToFilename, which turns URL separators
 * into underscores. Downloaded textures go through SaveImage, which records them in memory and
 * writes a PNG when disk space allows. Textures loaded from the cache are added to the dictionary
 * in the load callback. A separate pre-download path stores raw response bytes, and
 * LoadPredownloadedImage reads them back; UnloadImage and ClearImagesInMemory destroy the textures
 * held in the dictionary.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ImageManager : MonoBehaviour
{
	static ImageManager instance;
	/// <summary>
	/// Keyed by texture name, which is the flattened URL unless the caller gives its own; GetImage
	/// returns these without touching disk or network, and UnloadImage destroys them.
	/// </summary>
	Dictionary<string, Texture2D> loadedImages = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Lazily resolves the singleton: first an existing component in the scene, else a new
	/// GameObject named ImageManager with one added, so static callers need no scene setup.
	/// </summary>
	public static ImageManager Instance
	{
		get
		{
			if (instance == null) {
				instance = FindObjectOfType(typeof(ImageManager)) as ImageManager;
			}
			if (instance == null) {
				GameObject go = new GameObject("ImageManager");
				instance = go.AddComponent<ImageManager>();
			}
			return instance;
		}
	}

	private void Awake()
	{
		// A second ImageManager, such as one in a reloaded scene, destroys its own GameObject so
		// the first one stays the only instance.
		if (instance != null && instance != this) 	{
			Destroy(gameObject);
			return;
		} 
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	public static void ClearImagesInMemory()
	{
		// Iterates over a copy of the keys because UnloadImage removes entries, and removing while
		// enumerating the live Keys collection would throw.
		foreach (var key in new List<string>(instance.loadedImages.Keys)) {
			ImageManager.Instance.UnloadImage(key);
		}
		instance.loadedImages.Clear();
		// Once the textures are destroyed, Unity is asked to release assets that are no longer
		// referenced.
		Resources.UnloadUnusedAssets();
	}

	IEnumerator LoadImageFromCache(
		string textureName,
		System.Action<Texture2D> onComplete)
	{
		string cacheDirectory = Application.persistentDataPath + "/imageCache";
		WWW imageWWW = new WWW("file://" + System.IO.Path.GetFullPath(
			cacheDirectory + "/" + textureName + ".png"));
		yield return imageWWW;
		onComplete(imageWWW.texture);
	}

	public static void GetImage(
		string url,
		System.Action<bool, Texture2D> onComplete)
	{
		string textureName = FlattenURLToFilename(url);

		GetImage(url, textureName, onComplete);
	}

	public static void GetImage(
		string url,
		string textureName,
		System.Action<bool, Texture2D> onComplete)
	{
		if (textureName == null) {
			onComplete(false, null);
			return;
		}

		// On a memory hit the callback runs synchronously, before GetImage returns.
		if (Instance.loadedImages.ContainsKey(textureName)) {
			if (onComplete != null) {
				onComplete(true, Instance.loadedImages[textureName]);
			}
			return;
		} 

		string cacheDirectory = Application.persistentDataPath + "/imageCache";
		// On a file hit the texture arrives later through the coroutine, and it is added to the
		// dictionary only if no other load stored the same name in the meantime.
		if (System.IO.File.Exists(string.Format("{0}/{1}.png", cacheDirectory, textureName))) {
			if (onComplete != null) {
				Instance.StartCoroutine(Instance.LoadImageFromCache(
					textureName, 
					(loadedTexture) => { 
						onComplete(true, loadedTexture); 
						if (!Instance.loadedImages.ContainsKey(textureName)) {
							Instance.loadedImages.Add(textureName, loadedTexture);
						}
					}
				));
			}
			return;
		} 

		// Not in memory or on disk: DownloadImage stores the texture through SaveImage before this
		// callback sees it.
		Instance.StartCoroutine(Instance.DownloadImage(
			url, 
			textureName,
			(success, downloadedTexture) => { 
				if (onComplete != null) {
					onComplete(success, downloadedTexture); 
				}
			}));
	}

	IEnumerator DownloadImage(
		string url, 
		string textureName,
		System.Action<bool, Texture2D> onComplete)
	{
		WWW imageWWW = new WWW(url);
		yield return imageWWW;
		Texture2D downloadedTexture = imageWWW.texture;
		// A texture that IsBogus flags is reported as a failure in the same way as a null one, and
		// nothing is saved.
		if (downloadedTexture != null && !downloadedTexture.IsBogus()) {
			Instance.SaveImage(downloadedTexture, textureName);
			if (onComplete != null) {
				onComplete(true, downloadedTexture);
			}
		} else {
			if (onComplete != null) {
				onComplete(false, null);
			}
		}
	}

	private bool SaveImage(Texture2D texture, string textureName)
	{
		// The texture is added to memory before any disk check, so it stays cached even when the
		// file already exists or space is short; false then only means nothing was written.
		if (Instance.loadedImages.ContainsKey(textureName)) return true;
		Instance.loadedImages.Add(textureName, texture);
		string cacheDirectory = Application.persistentDataPath + "/imageCache";
		string path = string.Format("{0}/{1}.png", cacheDirectory, textureName, ".png");
		if (System.IO.File.Exists(path)) {
			return false;
		}
		
		if (!System.IO.Directory.Exists(cacheDirectory)) {
			System.IO.Directory.CreateDirectory(cacheDirectory);
		}

		byte[] bytes = texture.EncodeToPNG();
		// The file is written only when FreeDiskSpaceFetcher reports room for the encoded PNG byte
		// count.
		if (FreeDiskSpaceFetcher.HasEnoughDiskSpaceFor(bytes.Length)) {
			System.IO.FileStream file = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			file.Write(bytes, 0, bytes.Length);
			file.Flush();
			file.Close();
		} else {
			return false;
		}
		
		return true;
	}

	public void PreDownloadImage(string url)
	{
		StartCoroutine(PreDownloadImageCoroutine(url));
	}

	IEnumerator PreDownloadImageCoroutine(string url)
	{
		string cacheDirectory = Application.persistentDataPath + "/imageCache";
		
		string filename = FlattenURLToFilename(url);
		string fullPath = string.Format("{0}/{1}", cacheDirectory, filename);
		if (System.IO.File.Exists(fullPath)) {
			yield break;
		} 
		WWW www = new WWW(url);
		yield return www;

		if (www.error == null) {
			if (!System.IO.Directory.Exists(cacheDirectory)) {
				System.IO.Directory.CreateDirectory(cacheDirectory);
			}
			byte[] bytes = www.bytes;
			if (FreeDiskSpaceFetcher.HasEnoughDiskSpaceFor(bytes.Length)) {
				System.IO.FileStream file = new System.IO.FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				file.Write(bytes, 0, bytes.Length);
				file.Flush();
				file.Close();
			}
		}
	}

	static string FlattenURLToFilename(string url)
	{
		return url.Replace("://", "_").Replace("/", "_").Replace("&", "_").Replace("?", "_");
	}

	public static void LoadPredownloadedImage(string url, System.Action<Texture2D> onComplete)
	{
		Instance.StartCoroutine(Instance.LoadPredownloadedImageCoroutine(url, onComplete));
	}

	/// <summary>
	/// Passes null when the file is missing or the read reports an error, otherwise
	/// textureNonReadable; the result is not added to loadedImages.
	/// </summary>
	IEnumerator LoadPredownloadedImageCoroutine(string url, System.Action<Texture2D> onComplete)
	{
		string cacheDirectory = Application.persistentDataPath + "/imageCache";
		string filename = FlattenURLToFilename(url);
		string fullPath = System.IO.Path.GetFullPath(string.Format("{0}/{1}", cacheDirectory, filename));
		if (System.IO.File.Exists(fullPath)) {
			WWW www = new WWW("file://" + fullPath);
			yield return www;

			if (www.error != null) {
				onComplete(null);
			} else {
				onComplete(www.textureNonReadable);
			}
		} else {
			onComplete(null);
		}
	}

	/// <summary>
	/// The key is the dictionary's texture name; Destroy frees the texture, so any caller still
	/// holding it is left with a destroyed object.
	/// </summary>
	public void UnloadImage(string url)
	{
		if (url != null && loadedImages.ContainsKey(url)) {
			Texture2D texture = loadedImages[url];
			Destroy(texture);
			loadedImages.Remove(url);
		}
	}
}
