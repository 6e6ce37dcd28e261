/// <summary>
/// Kinds of removable cell; None, the zero value, is the default.
/// </summary>
public enum RemovablePlaceHolderType
{
	None,
	Blocker
}
