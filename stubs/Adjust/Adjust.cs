// Stands in for the game's Adjust attribution SDK (com.adjust.sdk): the event tokens the game
// names, AdjustEvent, and trackEvent in its standard form and the game's (token, key, value)
// form. Nothing is sent: every tracked event is recorded here.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class Adjust
	{
		public static string adEvent = "ad";
		public static string appLaunchEvent = "app_launch";
		public static string iapBuyEvent = "iap_buy";

		/// <summary>Stand-in only: the events tracked, oldest first.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			TrackedEvents.Add(adjustEvent);
		}

		/// <summary>Tracks the event with the one callback parameter key = value.</summary>
		public static void trackEvent(string eventToken, string key, string value)
		{
			AdjustEvent adjustEvent = new AdjustEvent(eventToken);
			adjustEvent.addCallbackParameter(key, value);
			trackEvent(adjustEvent);
		}
	}

	public class AdjustEvent
	{
		public string EventToken { get; private set; }
		public Dictionary<string, string> CallbackParameters { get; private set; }
		public double? Revenue { get; private set; }
		public string Currency { get; private set; }

		public AdjustEvent(string eventToken)
		{
			EventToken = eventToken;
			CallbackParameters = new Dictionary<string, string>();
		}

		public void addCallbackParameter(string key, string value)
		{
			CallbackParameters[key] = value;
		}

		public void setRevenue(double amount, string currency)
		{
			Revenue = amount;
			Currency = currency;
		}
	}
}
