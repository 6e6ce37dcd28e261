// Stand-in only (part of the Facebook SDK stand-in, Facebook.Unity): the in-memory table that
// Graph calls, app requests and shares answer from, in place of Facebook's servers. It holds one
// local player and starts with no friends, requests, posts or scores, or with the rows of the JSON
// file named by FACEBOOK_GRAPH: {"friends": [{"id", "name", "usesApp"}], "requests": [{"from",
// "message", "data"}], "comments": [{"post", "from", "message"}], "scores": [{"id", "score"}]};
// a test may add them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Facebook.Unity
{
	/// <summary>
	/// Answer splits a Graph path from its query string and serves a handful of POST, DELETE and
	/// GET paths from the static tables, giving back Graph-style dictionaries that hold a data
	/// list, a success flag or an error object. SendRequest and Share record requests and posts.
	/// Each new request, comment and post takes the next number from the one counter in NewId. Any
	/// other path gets the error answer instead of reaching a server.
	/// </summary>
	public static class LocalGraph
	{
		public const string PlayerId = "100000000000001";
		public const string PlayerName = "Local Player";

		private class Friend
		{
			public string id;
			public string name;
			public bool usesApp;
		}

		private static readonly List<Friend> _friends = new List<Friend>();
		// Requests sent to the local player, as me/apprequests lists them.
		private static readonly List<object> _requests = new List<object>();
		// Comments by post id; every post the local player made has an entry.
		private static readonly Dictionary<string, List<object>> _comments = new Dictionary<string, List<object>>();
		// Each player's score in this app, by id.
		private static readonly Dictionary<string, long> _scores = new Dictionary<string, long>();
		private static long _lastId = 900000000000000;

		/// <summary>The app requests the local player sent, oldest first.</summary>
		public static readonly List<Dictionary<string, object>> SentRequests = new List<Dictionary<string, object>>();

		static LocalGraph()
		{
			string file = Environment.GetEnvironmentVariable("FACEBOOK_GRAPH");
			if (string.IsNullOrEmpty(file))
			{
				return;
			}
			Dictionary<string, object> graph = (Dictionary<string, object>)PlainJson.Parse(File.ReadAllText(file));
			foreach (Dictionary<string, object> row in Rows(graph, "friends"))
			{
				AddFriend((string)row["id"], (string)row["name"], !row.ContainsKey("usesApp") || (bool)row["usesApp"]);
			}
			foreach (Dictionary<string, object> row in Rows(graph, "requests"))
			{
				AddRequest((string)row["from"], (string)row["message"], (string)row["data"]);
			}
			foreach (Dictionary<string, object> row in Rows(graph, "comments"))
			{
				AddComment((string)row["post"], (string)row["from"], (string)row["message"]);
			}
			foreach (Dictionary<string, object> row in Rows(graph, "scores"))
			{
				_scores[(string)row["id"]] = Convert.ToInt64(row["score"]);
			}
		}

		private static IEnumerable<Dictionary<string, object>> Rows(Dictionary<string, object> graph, string table)
		{
			return graph.ContainsKey(table) ? ((List<object>)graph[table]).Cast<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
		}

		public static void AddFriend(string id, string name, bool usesApp = true)
		{
			_friends.Add(new Friend { id = id, name = name, usesApp = usesApp });
		}

		/// <summary>A request a friend sent to the local player; returns its id.</summary>
		public static string AddRequest(string fromId, string message, string data)
		{
			string id = NewId();
			_requests.Add(new Dictionary<string, object>
			{
				{ "id", id }, { "from", Person(fromId) }, { "to", Person(PlayerId) }, { "message", message }, { "data", data },
			});
			return id;
		}

		public static void AddComment(string postId, string fromId, string message)
		{
			if (!_comments.ContainsKey(postId))
			{
				_comments[postId] = new List<object>();
			}
			_comments[postId].Add(new Dictionary<string, object> { { "id", NewId() }, { "message", message }, { "from", Person(fromId) } });
		}

		public static void Clear()
		{
			_friends.Clear();
			_requests.Clear();
			_comments.Clear();
			_scores.Clear();
			SentRequests.Clear();
		}

		internal static Dictionary<string, object> Answer(string query, HttpMethod method, IDictionary<string, string> form = null)
		{
			string[] parts = query.Split(new[] { '?' }, 2);
			string path = parts[0].Trim('/');
			Dictionary<string, string> args = new Dictionary<string, string>();
			if (parts.Length > 1)
			{
				foreach (string pair in parts[1].Split('&'))
				{
					string[] keyValue = pair.Split(new[] { '=' }, 2);
					args[keyValue[0]] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : string.Empty;
				}
			}

			if (method == HttpMethod.POST && (path == "me/photos" || path == "me/feed"))
			{
				string postId = NewPost();
				return new Dictionary<string, object> { { "id", postId }, { "post_id", PlayerId + "_" + postId } };
			}
			if (method == HttpMethod.POST && path == "me/scores" && form != null && form.ContainsKey("score"))
			{
				_scores[PlayerId] = long.Parse(form["score"]);
				return new Dictionary<string, object> { { "success", true } };
			}
			if (method == HttpMethod.DELETE)
			{
				// Only an app request can be deleted here, matched by its id. A post or any other
				// object id gets the error answer, whereas Facebook's Graph API also lets a player
				// delete their own posts.
				int removed = _requests.RemoveAll(r => (string)((Dictionary<string, object>)r)["id"] == path);
				return removed > 0 ? new Dictionary<string, object> { { "success", true } } : Error("Unknown object: " + path);
			}
			if (method == HttpMethod.GET)
			{
				switch (path)
				{
					case "me":
						return Fields(Me(), args);
					case "me/friends":
						return List(_friends.Where(f => f.usesApp).Select(f => (object)Person(f.id)));
					case "me/invitable_friends":
						string excluded = args.ContainsKey("excluded_ids") ? args["excluded_ids"] : string.Empty;
						string[] excludedIds = excluded.Split(new[] { ',', '[', ']', '\'', '"', ' ' }, StringSplitOptions.RemoveEmptyEntries);
						return List(_friends.Where(f => !f.usesApp && !excludedIds.Contains(f.id)).Select(f => (object)Person(f.id)));
					case "me/apprequests":
						return List(_requests);
					case "app/scores":
						// The player's and the playing friends' scores, best first.
						return List(_scores.Where(s => s.Key == PlayerId || _friends.Any(f => f.id == s.Key && f.usesApp)).OrderByDescending(s => s.Value)
							.Select(s => (object)new Dictionary<string, object> { { "score", s.Value }, { "user", Person(s.Key) } }));
				}
				if (_friends.Any(f => f.id == path))
				{
					return Fields(Person(path), args);
				}
				if (path.EndsWith("/comments") && _comments.ContainsKey(path.Substring(0, path.Length - "/comments".Length)))
				{
					return List(_comments[path.Substring(0, path.Length - "/comments".Length)]);
				}
			}
			return Error("Unsupported " + method + " request: " + path);
		}

		/// <summary>Sends an app request; with no recipients named, the local player picks every friend.</summary>
		internal static Dictionary<string, object> SendRequest(List<string> to, string message, string data)
		{
			List<object> recipients = (to ?? _friends.Select(f => f.id).ToList()).Cast<object>().ToList();
			if (recipients.Count == 0)
			{
				return new Dictionary<string, object> { { "cancelled", true } };
			}
			string id = NewId();
			SentRequests.Add(new Dictionary<string, object> { { "id", id }, { "to", recipients }, { "message", message }, { "data", data } });
			return new Dictionary<string, object> { { "request", id }, { "to", recipients } };
		}

		internal static Dictionary<string, object> Share()
		{
			return new Dictionary<string, object> { { "postId", NewPost() } };
		}

		internal static Dictionary<string, object> Error(string message)
		{
			return new Dictionary<string, object>
			{
				{ "error", new Dictionary<string, object> { { "message", message }, { "type", "GraphMethodException" }, { "code", 100L } } },
			};
		}

		private static Dictionary<string, object> Me()
		{
			return new Dictionary<string, object>
			{
				{ "id", PlayerId }, { "name", PlayerName }, { "first_name", "Local" }, { "last_name", "Player" },
				{ "currency", new Dictionary<string, object> { { "user_currency", "USD" }, { "usd_exchange_inverse", 1.0 }, { "currency_offset", 100L } } },
			};
		}

		private static Dictionary<string, object> Person(string id)
		{
			Friend friend = _friends.FirstOrDefault(f => f.id == id);
			return new Dictionary<string, object> { { "id", id }, { "name", id == PlayerId ? PlayerName : friend != null ? friend.name : string.Empty } };
		}

		// The fields asked for (id and name when none are), or an error naming one the node lacks.
		private static Dictionary<string, object> Fields(Dictionary<string, object> node, Dictionary<string, string> args)
		{
			string fields = args.ContainsKey("fields") ? args["fields"] : "id,name";
			Dictionary<string, object> answer = new Dictionary<string, object> { { "id", node["id"] } };
			foreach (string field in fields.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()))
			{
				if (!node.ContainsKey(field))
				{
					return Error("(#100) Tried accessing nonexisting field (" + field + ")");
				}
				answer[field] = node[field];
			}
			return answer;
		}

		private static Dictionary<string, object> List(IEnumerable<object> items)
		{
			return new Dictionary<string, object> { { "data", items.ToList() } };
		}

		private static string NewPost()
		{
			string id = NewId();
			_comments[id] = new List<object>();
			return id;
		}

		private static string NewId()
		{
			_lastId++;
			return _lastId.ToString();
		}
	}
}
