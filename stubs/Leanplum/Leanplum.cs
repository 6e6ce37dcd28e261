// Stands in for the Leanplum SDK (LeanplumSDK), the game's remote config and event tracking, with
// the members the game calls. No server is reached: Start raises VariablesChanged once, on a
// later frame; every variable keeps the default the game defines, unless the JSON file named by
// LEANPLUM_VARIABLES (variable name to value) gives it a value, as the service's answer would
// (an object is merged into the default object); tracked events, purchases and user attributes
// are recorded here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LeanplumSDK
{
	public static class Leanplum
	{
		/// <summary>Stand-in only: the events tracked, oldest first, each with a copy of its parameters.</summary>
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

		/// <summary>Stand-in only: the user attributes set so far, start attributes included.</summary>
		public static readonly Dictionary<string, object> UserAttributes = new Dictionary<string, object>();

		public static event Action VariablesChanged;

		// The variables defined, by name (the last definition of a name).
		internal static readonly Dictionary<string, Var> Defined = new Dictionary<string, Var>();

		public static string AppVersion { get; private set; }
		public static string UserId { get; private set; }
		public static string DeviceId { get; private set; }

		public static void SetAppVersion(string version)
		{
			AppVersion = version;
		}

		public static void SetAppIdForProductionMode(string appId, string accessKey)
		{
		}

		public static void Start(IDictionary<string, object> attributes)
		{
			SetUserAttributes(attributes);
			string file = Environment.GetEnvironmentVariable("LEANPLUM_VARIABLES");
			Dictionary<string, object> values = string.IsNullOrEmpty(file) ? new Dictionary<string, object>() : (Dictionary<string, object>)PlainJson.Parse(File.ReadAllText(file));
			StandInRunner.Later(() =>
			{
				foreach (KeyValuePair<string, object> value in values)
				{
					if (Defined.ContainsKey(value.Key))
					{
						Defined[value.Key].Take(value.Value);
					}
				}
				if (VariablesChanged != null)
				{
					VariablesChanged();
				}
			});
		}

		public static void SetUserId(string userId)
		{
			UserId = userId;
		}

		public static void SetDeviceId(string deviceId)
		{
			DeviceId = deviceId;
		}

		/// <summary>An iOS-only call; this is an Android build.</summary>
		public static void TrackIOSInAppPurchases()
		{
		}

		public static void TrackGooglePlayPurchase(string item, long priceMicros, string currencyCode, string purchaseData, string dataSignature, IDictionary<string, object> parameters)
		{
			Dictionary<string, object> purchase = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
			purchase["item"] = item;
			purchase["price"] = priceMicros;
			purchase["currencyCode"] = currencyCode;
			Track("Purchase", purchase);
		}

		public static void Track(string eventName, IDictionary<string, object> parameters = null)
		{
			TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters)));
		}

		public static void SetUserAttributes(IDictionary<string, object> attributes)
		{
			foreach (KeyValuePair<string, object> attribute in attributes)
			{
				UserAttributes[attribute.Key] = attribute.Value;
			}
		}
	}

	/// <summary>A remote variable: its default, or the value the variables file gives it.</summary>
	public abstract class Var
	{
		public string Name { get; protected set; }

		public static Var<T> Define<T>(string name, T defaultValue)
		{
			Var<T> v = new Var<T>(name, defaultValue);
			Leanplum.Defined[name] = v;
			return v;
		}

		internal abstract void Take(object value);

		// An object's keys are merged into the default object; any other value replaces it.
		protected static object Merge(object current, object value)
		{
			Dictionary<string, object> defaults = current as Dictionary<string, object>;
			Dictionary<string, object> diff = value as Dictionary<string, object>;
			if (defaults == null || diff == null)
			{
				return value;
			}
			Dictionary<string, object> merged = new Dictionary<string, object>(defaults);
			foreach (KeyValuePair<string, object> entry in diff)
			{
				merged[entry.Key] = merged.ContainsKey(entry.Key) ? Merge(merged[entry.Key], entry.Value) : entry.Value;
			}
			return merged;
		}
	}

	public class Var<T> : Var
	{
		public T Value { get; private set; }

		internal Var(string name, T defaultValue)
		{
			Name = name;
			Value = defaultValue;
		}

		internal override void Take(object value)
		{
			object merged = Merge(Value, value);
			Value = merged is IConvertible ? (T)Convert.ChangeType(merged, typeof(T), CultureInfo.InvariantCulture) : (T)merged;
		}

		public static implicit operator T(Var<T> v)
		{
			return v.Value;
		}
	}

	/// <summary>The SDK implementation the Leanplum calls go to; each one here records locally.</summary>
	public abstract class LeanplumSDKObject
	{
	}

	public class LeanplumNative : LeanplumSDKObject
	{
	}

	public class LeanplumAndroid : LeanplumSDKObject
	{
	}

	public static class LeanplumFactory
	{
		public static LeanplumSDKObject SDK { get; set; }
	}

	public class SocketUtils
	{
	}

	public static class SocketUtilsFactory
	{
		public static SocketUtils Utils { get; set; }
	}
}
