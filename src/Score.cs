/// <summary>
/// One entry of a Facebook scores list.
/// </summary>
public class Score
{
	public int rank;
	public int score;
	public User user;
}
