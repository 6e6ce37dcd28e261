using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Free space on the drive that holds the game's data folder. Each query refreshes
/// cachedFreeDiskSpace.
/// </summary>
public static class FreeDiskSpaceFetcher
{
	public static long cachedFreeDiskSpace;

	public static bool HasEnoughDiskSpaceFor(long bytes)
	{
		return Fetch() >= bytes;
	}

	public static void RetrieveFreeDiskSpace(Action<long> onRetrieved)
	{
		onRetrieved(Fetch());
	}

	private static long Fetch()
	{
		string root = Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath));
		cachedFreeDiskSpace = new DriveInfo(root).AvailableFreeSpace;
		return cachedFreeDiskSpace;
	}
}
