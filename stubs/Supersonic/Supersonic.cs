// Stands in for the Supersonic ads SDK (Supersonic.Agent, SupersonicConfig, SupersonicEvents,
// SupersonicError, SupersonicPlacement), with the members the game calls. No ad network is
// reached: once initialised, rewarded videos, interstitials and the offerwall are available;
// showing one completes on a later frame with its events, and a video rewards the placement it
// was shown for; each ad shown is logged. The offerwall credits only what AddOfferwallCredits owes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Supersonic
{
	public static readonly Supersonic Agent = new Supersonic();

	private bool _videoReady;
	private bool _interstitialInitialised;
	private bool _interstitialReady;
	private bool _offerwallReady;
	private int _owedCredits;
	private int _totalCredits;

	public void start()
	{
	}

	/// <summary>
	/// This method and onResume do nothing here, while the real SDK passes the app's pause and
	/// resume on to its native side.
	/// </summary>
	public void onPause()
	{
	}

	public void onResume()
	{
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		// The video is ready at once, and showing it never clears the flag, so
		// isRewardedVideoAvailable stays true for every later call. The real SDK's availability
		// instead follows the ads its networks have loaded and used.
		_videoReady = true;
	}

	public void initInterstitial(string appKey, string userId)
	{
		StandInRunner.Later(() =>
		{
			_interstitialInitialised = true;
			SupersonicEvents.Raise(SupersonicEvents.onInterstitialInitSuccessEvent);
		});
	}

	public void initOfferwall(string appKey, string userId)
	{
		StandInRunner.Later(() =>
		{
			_offerwallReady = true;
			SupersonicEvents.Raise(SupersonicEvents.onOfferwallInitSuccessEvent);
		});
	}

	public bool isRewardedVideoAvailable()
	{
		return _videoReady;
	}

	public void showRewardedVideo(string placementName)
	{
		if (!_videoReady)
		{
			return;
		}
		StandInRunner.Later(() =>
		{
			Debug.Log("Supersonic: rewarded video shown, placement " + placementName + " rewarded");
			SupersonicEvents.Raise(SupersonicEvents.onRewardedVideoAdOpenedEvent);
			if (SupersonicEvents.onRewardedVideoAdRewardedEvent != null)
			{
				SupersonicEvents.onRewardedVideoAdRewardedEvent(new SupersonicPlacement(placementName));
			}
			SupersonicEvents.Raise(SupersonicEvents.onRewardedVideoAdClosedEvent);
		});
	}

	public void loadInterstitial()
	{
		StandInRunner.Later(() =>
		{
			if (!_interstitialInitialised)
			{
				SupersonicEvents.Raise(SupersonicEvents.onInterstitialLoadFailedEvent, new SupersonicError(510, "Interstitial not initialised"));
				return;
			}
			_interstitialReady = true;
			SupersonicEvents.Raise(SupersonicEvents.onInterstitialReadyEvent);
		});
	}

	public bool isInterstitialReady()
	{
		return _interstitialReady;
	}

	public void showInterstitial()
	{
		if (!_interstitialReady)
		{
			StandInRunner.Later(() => SupersonicEvents.Raise(SupersonicEvents.onInterstitialShowFailedEvent, new SupersonicError(509, "No interstitial loaded")));
			return;
		}
		_interstitialReady = false;
		StandInRunner.Later(() =>
		{
			Debug.Log("Supersonic: interstitial shown");
			SupersonicEvents.Raise(SupersonicEvents.onInterstitialOpenEvent);
			SupersonicEvents.Raise(SupersonicEvents.onInterstitialShowSuccessEvent);
			SupersonicEvents.Raise(SupersonicEvents.onInterstitialCloseEvent);
		});
	}

	public bool isOfferwallAvailable()
	{
		return _offerwallReady;
	}

	public void showOfferwall()
	{
		if (!_offerwallReady)
		{
			StandInRunner.Later(() => SupersonicEvents.Raise(SupersonicEvents.onOfferwallShowFailEvent, new SupersonicError(509, "Offerwall not initialised")));
			return;
		}
		StandInRunner.Later(() =>
		{
			Debug.Log("Supersonic: offerwall shown");
			SupersonicEvents.Raise(SupersonicEvents.onOfferwallOpenedEvent);
			SupersonicEvents.Raise(SupersonicEvents.onOfferwallClosedEvent);
		});
	}

	/// <summary>Reports the credits owed since the last report, if any, on a later frame.</summary>
	public void getOfferwallCredits()
	{
		StandInRunner.Later(() =>
		{
			if (!_offerwallReady)
			{
				SupersonicEvents.Raise(SupersonicEvents.onGetOfferwallCreditsFailEvent, new SupersonicError(509, "Offerwall not initialised"));
				return;
			}
			if (_owedCredits == 0 || SupersonicEvents.onOfferwallAdCreditedEvent == null)
			{
				return;
			}
			_totalCredits += _owedCredits;
			Dictionary<string, object> credits = new Dictionary<string, object> { { "credits", _owedCredits }, { "totalCredits", _totalCredits }, { "totalCreditsFlag", false } };
			_owedCredits = 0;
			SupersonicEvents.onOfferwallAdCreditedEvent(credits);
		});
	}

	/// <summary>Stand-in only: credits the network owes, as after the player completed an offer.</summary>
	public void AddOfferwallCredits(int credits)
	{
		_owedCredits += credits;
	}
}

public class SupersonicConfig
{
	public static readonly SupersonicConfig Instance = new SupersonicConfig();

	public bool ClientSideCallbacks { get; private set; }

	public void setClientSideCallbacks(bool status)
	{
		ClientSideCallbacks = status;
	}
}

public class SupersonicError
{
	private readonly int _code;
	private readonly string _description;

	public SupersonicError(int code, string description)
	{
		_code = code;
		_description = description;
	}

	public int getErrorCode()
	{
		return _code;
	}

	public string getDescription()
	{
		return _description;
	}

	public override string ToString()
	{
		return _code + " : " + _description;
	}
}

public class SupersonicPlacement
{
	private readonly string _name;

	public SupersonicPlacement(string name)
	{
		_name = name;
	}

	public string getPlacementName()
	{
		return _name;
	}
}

public static class SupersonicEvents
{
	public static Action onRewardedVideoAdOpenedEvent;
	public static Action onRewardedVideoAdClosedEvent;
	public static Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static Action<SupersonicError> onRewardedVideoInitFailEvent;

	public static Action onInterstitialInitSuccessEvent;
	public static Action<SupersonicError> onInterstitialInitFailedEvent;
	public static Action onInterstitialReadyEvent;
	public static Action<SupersonicError> onInterstitialLoadFailedEvent;
	public static Action onInterstitialOpenEvent;
	public static Action onInterstitialClickEvent;
	public static Action onInterstitialCloseEvent;
	public static Action onInterstitialShowSuccessEvent;
	public static Action<SupersonicError> onInterstitialShowFailedEvent;

	public static Action onOfferwallInitSuccessEvent;
	public static Action<SupersonicError> onOfferwallInitFailEvent;
	public static Action onOfferwallOpenedEvent;
	public static Action onOfferwallClosedEvent;
	public static Action<SupersonicError> onOfferwallShowFailEvent;
	public static Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static Action<SupersonicError> onGetOfferwallCreditsFailEvent;

	internal static void Raise(Action handlers)
	{
		if (handlers != null)
		{
			handlers();
		}
	}

	internal static void Raise(Action<SupersonicError> handlers, SupersonicError error)
	{
		if (handlers != null)
		{
			handlers(error);
		}
	}
}
