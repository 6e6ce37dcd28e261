/// <summary>
/// Deactivates its own game object as soon as the component starts.
/// </summary>
public class DisableOnAndroid : UnityEngine.MonoBehaviour
{
	private void Start()
	{
		this.gameObject.SetActive(false);
		return;
	}
}
