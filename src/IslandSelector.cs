using System.Collections;
using UnityEngine;

/// <summary>
/// One island of the map: its node cluster, the prop that covers it while locked, and the path
/// parts across the water to the next island. Revealing shows the island; uncovering shows the path.
/// </summary>
public class IslandSelector : MonoBehaviour
{
	public float fogPosYWhenRevealed;
	public float mapHeightWhenRevealed;
	public GameObject lockedIslandProp;
	public NodesCluster nodesCluster;
	public PathPart[] pathParts;
	public Vector3 workInProgressPos;

	private const float DELAY_PER_PATH_PART = 0.15f;

	private bool _isPathUncovered;

	public void Reveal()
	{
		nodesCluster.gameObject.SetActive(true);
		lockedIslandProp.SetActive(false);
	}

	/// <summary>
	/// Instantly shows every part at once, as when the map is rebuilt from the saved state;
	/// otherwise the parts appear one after another, as the player crosses. Either way only once.
	/// </summary>
	public void UncoverPathToNextIsland(bool instantly)
	{
		if (_isPathUncovered)
		{
			return;
		}
		_isPathUncovered = true;

		if (instantly)
		{
			for (int i = 0; i < pathParts.Length; i++)
			{
				UncoverPathPart(pathParts[i]);
			}
		}
		else
		{
			StartCoroutine(UncoverPathPartsCoroutine());
		}
	}

	IEnumerator UncoverPathPartsCoroutine()
	{
		for (int i = 0; i < pathParts.Length; i++)
		{
			UncoverPathPart(pathParts[i]);
			yield return new WaitForSeconds(DELAY_PER_PATH_PART);
		}
	}

	private void UncoverPathPart(PathPart part)
	{
		part.gameObject.SetActive(true);
		part.Initialize();
	}
}
