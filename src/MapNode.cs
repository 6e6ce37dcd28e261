using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A node of the world map, the child of an island's NodesCluster. Nodes sort by island, then by
/// their order in the cluster, which is their order along the path. leaderboardId is the node's
/// global index, set by CurrentMapViewManager.
/// </summary>
public abstract class MapNode : MonoBehaviour, IComparable
{
	[NonSerialized, HideInInspector]
	public int leaderboardId;
	[NonSerialized, HideInInspector]
	public bool hasJustBecomeActive;

	private bool _isUnlocked;
	private Transform _cachedTransform;
	private GameObject _cachedGameObject;

	public Transform CachedTransform
	{
		get
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = transform;
			}
			return _cachedTransform;
		}
	}

	public GameObject CachedGameObject
	{
		get
		{
			if (_cachedGameObject == null)
			{
				_cachedGameObject = gameObject;
			}
			return _cachedGameObject;
		}
	}

	public virtual bool IsUnlocked
	{
		get { return _isUnlocked; }
		set { _isUnlocked = value; }
	}

	/// <summary>
	/// 1-based number of the island the node stands on.
	/// </summary>
	public int IslandNumber
	{
		get { return CachedTransform.parent.GetComponent<NodesCluster>().IslandNumber; }
	}

	/// <summary>
	/// Position in map space: the node's position within its cluster plus the cluster's.
	/// </summary>
	public Vector3 ExpandedLocalPosition
	{
		get { return CachedTransform.localPosition + CachedTransform.parent.localPosition; }
	}

	public virtual void SetData(MapNodeData data)
	{
		IsUnlocked = data.isUnlocked;
	}

	public void Unlock()
	{
		CachedGameObject.SetActive(true);
		IsUnlocked = true;
	}

	/// <summary>
	/// Cleared one frame later, so the offscreen check leaves a node alone in the frame it shows.
	/// </summary>
	void OnEnable()
	{
		hasJustBecomeActive = true;
		StartCoroutine(ClearJustBecameActiveCoroutine());
	}

	IEnumerator ClearJustBecameActiveCoroutine()
	{
		yield return null;
		hasJustBecomeActive = false;
	}

	public int CompareTo(object other)
	{
		MapNode node = (MapNode)other;
		int byIsland = IslandNumber.CompareTo(node.IslandNumber);
		if (byIsland != 0)
		{
			return byIsland;
		}
		return IndexInCluster.CompareTo(node.IndexInCluster);
	}

	private int IndexInCluster
	{
		get
		{
			Transform cluster = CachedTransform.parent;
			for (int i = 0; i < cluster.childCount; i++)
			{
				if (cluster.GetChild(i) == CachedTransform)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
