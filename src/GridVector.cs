using System;

/// <summary>
/// A cell of the board. Compared by value, so it can key a dictionary.
/// </summary>
[Serializable]
public struct GridVector
{
	public int x;
	public int y;

	public static readonly GridVector zero = new GridVector(0, 0);

	public GridVector(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static GridVector operator +(GridVector a, GridVector b)
	{
		return new GridVector(a.x + b.x, a.y + b.y);
	}

	public static bool operator ==(GridVector a, GridVector b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(GridVector a, GridVector b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is GridVector && this == (GridVector)obj;
	}

	public override int GetHashCode()
	{
		return x * 397 ^ y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
