// Stands in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary whose indexer answers
// null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		public Hashtable(int capacity) : base(capacity)
		{
		}

		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}
	}
}
