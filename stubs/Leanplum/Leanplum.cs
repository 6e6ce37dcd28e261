// Stands in for the Leanplum SDK (LeanplumSDK), the game's remote config and event tracking, with
// the members the game calls. No server is reached: Start raises VariablesChanged once, on a
// later frame; every variable keeps the default the game defines; tracked events, purchases and
// user attributes are recorded here.
using System;
using System.Collections.Generic;

namespace LeanplumSDK
{
	public static class Leanplum
	{
		/// <summary>Stand-in only: the events tracked, oldest first, each with a copy of its parameters.</summary>
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

		/// <summary>Stand-in only: the user attributes set so far, start attributes included.</summary>
		public static readonly Dictionary<string, object> UserAttributes = new Dictionary<string, object>();

		public static event Action VariablesChanged;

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
			StandInRunner.Later(() =>
			{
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

	/// <summary>A remote variable; no server changes it here, so it keeps its default.</summary>
	public abstract class Var
	{
		public string Name { get; protected set; }

		public static Var<T> Define<T>(string name, T defaultValue)
		{
			return new Var<T>(name, defaultValue);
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
