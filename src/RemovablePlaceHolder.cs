/// <summary>
/// A board cell that stands in the way until it is removed; removableType says what it is, and
/// None once removed.
/// </summary>
public class RemovablePlaceHolder : TilePlaceHolder
{
	public RemovablePlaceHolderType removableType;
}
