/// <summary>
/// Stored as a byte in level data; the name is the key of the placeholder prefab.
/// </summary>
public enum PlaceHolderType
{
	InteractableTile,
	Blocker,
	InvisibleBlocker,
	PassThrough
}
