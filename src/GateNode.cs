using UnityEngine;

/// <summary>
/// The gate between island groups: a map node that is no level. It shows open once unlocked.
/// </summary>
public class GateNode : MapNode
{
	public GameObject closedGate;
	public GameObject openGate;

	public override bool IsUnlocked
	{
		set
		{
			base.IsUnlocked = value;
			closedGate.SetActive(!value);
			openGate.SetActive(value);
		}
	}
}
