using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Weighted bag: an item added n times is drawn n times per round. Each draw takes a random item
/// from those not yet drawn this round; once all are drawn the round starts again.
/// </summary>
public class ShuffleBag<T>
{
	public System.Random random;

	private List<T> _data;
	// Items at indices above the cursor have been drawn this round.
	private int _cursor = -1;

	public ShuffleBag(int initCapacity) : this(initCapacity, new System.Random())
	{
	}

	public ShuffleBag(int initCapacity, System.Random random)
	{
		this.random = random;
		_data = new List<T>(initCapacity);
	}

	public void Add(T item, int amount)
	{
		for (int i = 0; i < amount; i++)
		{
			_data.Add(item);
		}
		// A changed bag starts a fresh round.
		_cursor = _data.Count - 1;
	}

	public void AddAll(IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			Add(item, 1);
		}
	}

	/// <summary>
	/// Takes every copy of the item out of the bag.
	/// </summary>
	public void Remove(T item)
	{
		_data.RemoveAll(x => EqualityComparer<T>.Default.Equals(x, item));
		_cursor = _data.Count - 1;
	}

	public T Next()
	{
		if (_cursor < 1)
		{
			_cursor = _data.Count - 1;
			return _data[0];
		}
		int index = random.Next(_cursor + 1);
		T item = _data[index];
		_data[index] = _data[_cursor];
		_data[_cursor] = item;
		_cursor--;
		return item;
	}

	/// <summary>
	/// Writes the items in their current order and the cursor. With withRandom the generator is
	/// reseeded from itself and the seed written, so the saved and the live bag then draw alike;
	/// without it Deserialize gives the bag a new clock-seeded generator.
	/// </summary>
	public void Serialize(BinaryWriter b, bool withRandom)
	{
		b.Write(_data.Count);
		for (int i = 0; i < _data.Count; i++)
		{
			b.Write(Convert.ToInt64(_data[i]));
		}
		b.Write(_cursor);
		b.Write(withRandom);
		if (withRandom)
		{
			int seed = random.Next();
			random = new System.Random(seed);
			b.Write(seed);
		}
	}

	public static ShuffleBag<T> Deserialize(BinaryReader b)
	{
		int count = b.ReadInt32();
		ShuffleBag<T> bag = new ShuffleBag<T>(count);
		for (int i = 0; i < count; i++)
		{
			long value = b.ReadInt64();
			bag._data.Add(typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T)));
		}
		bag._cursor = b.ReadInt32();
		if (b.ReadBoolean())
		{
			bag.random = new System.Random(b.ReadInt32());
		}
		return bag;
	}
}
