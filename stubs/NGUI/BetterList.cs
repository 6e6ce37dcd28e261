// Stands in for NGUI's BetterList<T>: a growable list whose count is the field-like size, with the
// members the game's MessageCenter and its callers use.
using System.Collections.Generic;

public class BetterList<T>
{
	readonly List<T> _items = new List<T>();

	public int size => _items.Count;

	public T this[int i]
	{
		get => _items[i];
		set => _items[i] = value;
	}

	public void Add(T item) => _items.Add(item);

	public bool Remove(T item) => _items.Remove(item);

	public void Clear() => _items.Clear();
}
