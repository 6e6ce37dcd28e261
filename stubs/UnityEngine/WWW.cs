// Stand-in for UnityEngine.WWW and WWWForm. Real HTTP only to this machine (loopback), off-thread;
// file:// reads the file. WWW_HOSTS maps named hosts to servers on this machine, e.g.
// "api.wordgame.example=127.0.0.1:8000,elb.wordgame-dev.example=localhost:8001": a request to such a
// host goes over plain HTTP to that address and port, path and query kept (a target that is not
// loopback maps nothing). A request to any other host is not sent: it is recorded in Requests and
// finishes with an error, as when offline. A coroutine yielding a WWW waits until isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<(string name, byte[] value, string fileName, string mimeType)> _fields = new List<(string, byte[], string, string)>();
		readonly string _boundary = "----form" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) =>
			_fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
			_fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

		bool multipart => _fields.Any(f => f.fileName != null);

		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + _boundary + "\"" : "application/x-www-form-urlencoded"
		};

		public byte[] data
		{
			get
			{
				if (!multipart)
					return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f =>
						WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.value)))));
				var body = new MemoryStream();
				void Write(string s) => body.Write(Encoding.UTF8.GetBytes(s));
				foreach (var f in _fields)
				{
					Write("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
					Write(f.fileName != null ? "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n" : "\r\n\r\n");
					body.Write(f.value);
					Write("\r\n");
				}
				Write("--" + _boundary + "--\r\n");
				return body.ToArray();
			}
		}
	}

	public class WWW : IDisposable
	{
		// Stand-in only: every request not sent because its host is not this machine (url, form or null).
		public static readonly List<(string url, WWWForm form)> Requests = new List<(string, WWWForm)>();

		// No proxy and no redirects, so a request never goes beyond the local server.
		static readonly HttpClient _http = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false });

		// The hosts WWW_HOSTS maps, each to its loopback server.
		static readonly Dictionary<string, Uri> _hosts = (Environment.GetEnvironmentVariable("WWW_HOSTS") ?? "")
			.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Select(entry => entry.Split('=', 2))
			.Select(pair => (host: pair[0], target: new Uri("http://" + pair[pair.Length - 1])))
			.Where(pair => pair.target.IsLoopback)
			.ToDictionary(pair => pair.host, pair => pair.target, StringComparer.OrdinalIgnoreCase);

		readonly Task _task;
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		byte[] _bytes = new byte[0];
		string _error;

		public WWW(string url) : this(url, (WWWForm)null) { }

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		public WWW(string url, WWWForm form)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				_error = "Malformed URL: " + url;
			else if (uri.IsFile)
			{
				if (File.Exists(uri.LocalPath)) _bytes = File.ReadAllBytes(uri.LocalPath);
				else _error = "Couldn't open file " + uri.LocalPath;
			}
			else if (_hosts.TryGetValue(uri.Host, out Uri server))
				_task = Send(new UriBuilder(uri) { Scheme = "http", Host = server.Host, Port = server.Port }.Uri, form);
			else if (!uri.IsLoopback)
			{
				Requests.Add((url, form));
				_error = "Could not resolve host: " + uri.Host;
			}
			else
				_task = Send(uri, form);
		}

		async Task Send(Uri uri, WWWForm form)
		{
			try
			{
				var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (form != null)
				{
					request.Content = new ByteArrayContent(form.data);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", form.headers["Content-Type"]);
				}
				using (var response = await _http.SendAsync(request, _cancel.Token).ConfigureAwait(false))
				{
					_bytes = await response.Content.ReadAsByteArrayAsync(_cancel.Token).ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				_error = e is HttpRequestException ? "Failed to connect to " + uri.Authority : e.Message;
			}
		}

		// Frames run on simulated time, so asking waits (up to 10 s of real time) for the local server's
		// answer: a coroutine yielding the request resumes on the next frame, and runs repeat exactly.
		public bool isDone => _task == null || _task.Wait(TimeSpan.FromSeconds(10));
		public float progress => isDone ? 1f : 0f;
		public string error => isDone ? _error : null;
		public byte[] bytes => isDone ? _bytes : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);

		// The downloaded image as a texture; bytes that are no image give Unity's 8 x 8 error texture.
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(8, 8);
				t.LoadImage(bytes);
				return t;
			}
		}

		public Texture2D textureNonReadable => texture;

		AssetBundle _bundle;

		// A downloaded bundle (its assets are blank placeholders); null while loading or on an error.
		public AssetBundle assetBundle => isDone && _error == null && _bytes.Length > 0 ? _bundle ?? (_bundle = new AssetBundle()) : null;

		// Aborts a request still under way.
		public void Dispose() => _cancel.Cancel();
	}
}
