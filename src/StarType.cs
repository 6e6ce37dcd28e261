/// <summary>
/// Stars a score earns on a level; the value is the number of stars.
/// </summary>
public enum StarType
{
	None = 0,
	Bronze = 1,
	Silver = 2,
	Gold = 3
}
