/// <summary>
/// Holds a single public position vector, newPos, with no behaviour of its own.
/// </summary>
public class DisplaceOnAmazon : UnityEngine.MonoBehaviour
{
	public UnityEngine.Vector3 newPos;
}
