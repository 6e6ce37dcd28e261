/// <summary>
/// The Facebook user behind a Score.
/// </summary>
public class User
{
	public string id;
	public string name;
}
