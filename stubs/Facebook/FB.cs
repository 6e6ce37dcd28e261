// Stands in for the Facebook SDK for Unity (Facebook.Unity): init, login, Graph calls, app
// requests, sharing, app events and Canvas payments, with the members the game calls. Nothing
// leaves this machine: init succeeds, login succeeds as LocalGraph's one local player, Graph
// calls, app requests and shares answer from LocalGraph's in-memory table, and FB.Canvas.Pay
// answers not paid. Callbacks come on a later frame, as the real SDK's do.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public static class FacebookSettings
	{
		public static int SelectedAppIndex { get; set; }
	}

	public static class AppEventName
	{
		public const string ActivatedApp = "fb_mobile_activate_app";
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions;
		}
	}

	public static class FB
	{
		private static int _loginCount;

		/// <summary>Stand-in only: the app events and purchases logged, by event name.</summary>
		public static readonly List<string> LoggedAppEvents = new List<string>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			StandInRunner.Later(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		// The local player grants every permission asked; a new token keeps those granted before.
		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			List<string> granted = permissions.ToList();
			StandInRunner.Later(() =>
			{
				if (AccessToken.CurrentAccessToken != null)
				{
					granted = AccessToken.CurrentAccessToken.Permissions.Union(granted).ToList();
				}
				_loginCount++;
				AccessToken.CurrentAccessToken = new AccessToken("local-token-" + _loginCount, LocalGraph.PlayerId, granted);
				Answer(callback, new Dictionary<string, object>
				{
					{ "user_id", LocalGraph.PlayerId },
					{ "access_token", AccessToken.CurrentAccessToken.TokenString },
					{ "granted_permissions", granted },
				});
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			StandInRunner.Later(() => Answer(callback, IsLoggedIn ? LocalGraph.Answer(query, method, formData) : NotLoggedIn()));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			// The form is dropped in this stub and the call goes on with no form data, unlike the
			// SDK, which sends the WWWForm's fields with the request.
			API(query, method, callback, (IDictionary<string, string>)null);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			List<string> recipients = to == null ? null : to.ToList();
			StandInRunner.Later(() => Answer(callback, IsLoggedIn ? LocalGraph.SendRequest(recipients, message, data) : NotLoggedIn()));
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			// Every argument is ignored here and no share dialog opens, unlike the SDK, which
			// shows one for the link given.
			StandInRunner.Later(() => Answer(callback, LocalGraph.Share()));
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			StandInRunner.Later(() => Answer(callback, LocalGraph.Share()));
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			// Only the event name is kept: valueToSum and the parameters are ignored in this stub,
			// while the SDK logs them with the event.
			LoggedAppEvents.Add(logEvent);
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			// The amount, currency and parameters are ignored here; the SDK logs the purchase with
			// its amount and currency.
			LoggedAppEvents.Add("fb_mobile_purchase");
		}

		private static Dictionary<string, object> NotLoggedIn()
		{
			return LocalGraph.Error("An active access token must be used to query information about the current user.");
		}

		private static void Answer<T>(FacebookDelegate<T> callback, Dictionary<string, object> answer) where T : IResult
		{
			if (callback != null)
			{
				callback((T)(IResult)new Result(Json.Serialize(answer)));
			}
		}

		public static class Canvas
		{
			/// <summary>No payment can be made here: the dialog answers not paid.</summary>
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				StandInRunner.Later(() => Answer(callback, new Dictionary<string, object>
				{
					{ "error_code", 1383010L },
					{ "error_message", "Payments are not available: no payment was made." },
				}));
			}
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null)
			{
				Debug.Log("Facebook app invite: " + appLinkUrl);
			}
		}
	}
}
