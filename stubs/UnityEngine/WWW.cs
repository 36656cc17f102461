// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm as Unity 4 has them, over real HTTP (HttpClient).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		internal static List<WWW> inFlight = new List<WWW>();
		static HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, ConnectTimeout = TimeSpan.FromSeconds(2) }) { Timeout = TimeSpan.FromSeconds(60) };
		static string baseUrl;

		Task task;
		CancellationTokenSource cancel = new CancellationTokenSource();
		bool finished, disposed;
		byte[] _bytes;
		string _error;
		Dictionary<string, string> _headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			string service = Environment.GetEnvironmentVariable("SERVICE_URL");
			if (baseUrl == null)
			{
				Type routes = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("LocalRoutes")).FirstOrDefault(t => t != null);
				FieldInfo f = routes == null ? null : routes.GetField("BASE_URL");
				baseUrl = f == null ? "" : (string)f.GetValue(null);
			}
			// Requests under LocalRoutes.BASE_URL go to SERVICE_URL instead when that variable is
			// set; Unity sends every URL as given.
			if (!string.IsNullOrEmpty(service) && baseUrl != "" && url.StartsWith(baseUrl))
				url = service + url.Substring(baseUrl.Length);
			task = fetch(url, postData, headers);
			inFlight.Add(this);
		}

		async Task fetch(string url, byte[] postData, Hashtable headers)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					_bytes = File.ReadAllBytes("/" + url.Substring(7).TrimStart('/'));
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (DictionaryEntry h in headers)
					{
						string key = h.Key.ToString(), value = Convert.ToString(h.Value);
						if (request.Content != null && key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(key);
							request.Content.Headers.TryAddWithoutValidation(key, value);
						}
						else
							request.Headers.TryAddWithoutValidation(key, value);
					}
				using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
				{
					_bytes = await response.Content.ReadAsByteArrayAsync();
					foreach (var h in response.Headers.Concat(response.Content.Headers))
						_headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					_headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					if (!response.IsSuccessStatusCode)
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				_error = (e.InnerException ?? e).Message;
			}
		}

		internal static void poll()
		{
			if (inFlight.Count == 0)
				return;
			// Blocks the frame up to three seconds for pending requests, and isDone turns true
			// only here; Unity never waits for the network within a frame.
			Task.WhenAll(inFlight.Select(w => w.task)).Wait(3000);
			foreach (WWW w in inFlight.ToArray())
				if (w.task.IsCompleted)
				{
					w.finished = true;
					inFlight.Remove(w);
				}
		}

		internal static void reset()
		{
			foreach (WWW w in inFlight.ToArray())
				w.Dispose();
		}

		internal bool ended { get { return finished || disposed; } }

		void check()
		{
			if (disposed)
				throw new NullReferenceException("WWW class has already been disposed.");
		}

		public bool isDone { get { check(); return finished; } }
		/// <summary>
		/// Only 0 or 1 in this stub; Unity reports progress as the upload goes.
		/// </summary>
		public float uploadProgress { get { check(); return finished ? 1 : 0; } }
		public string error { get { check(); return finished ? _error : null; } }
		public byte[] bytes { get { check(); return finished && _bytes != null ? _bytes : new byte[0]; } }
		public string text { get { check(); return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { check(); return finished ? _headers : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				if (bytes.Length > 0)
					t.LoadImage(bytes);
				return t;
			}
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			cancel.Cancel();
			inFlight.Remove(this);
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}

	public class WWWForm
	{
		/// <summary>
		/// A fixed boundary; Unity makes a random one for each form.
		/// </summary>
		const string boundary = "UnityFormBoundary4f9c2e";
		List<string> names = new List<string>(), fileNames = new List<string>(), types = new List<string>();
		List<byte[]> values = new List<byte[]>();
		bool multipart;

		public void AddField(string fieldName, string value)
		{
			add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			multipart = true;
			add(fieldName, contents, fileName, mimeType);
		}

		void add(string name, byte[] value, string fileName, string type)
		{
			names.Add(name);
			values.Add(value);
			fileNames.Add(fileName);
			types.Add(type);
		}

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream s = new MemoryStream();
				for (int i = 0; i < names.Count; i++)
				{
					string head;
					if (!multipart)
						head = (i > 0 ? "&" : "") + WebUtility.UrlEncode(names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(values[i]));
					else if (fileNames[i] == null)
						head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"\r\n\r\n";
					else
						head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"; filename=\"" + fileNames[i] + "\"\r\nContent-Type: " + types[i] + "\r\n\r\n";
					s.Write(Encoding.UTF8.GetBytes(head));
					if (multipart)
					{
						s.Write(values[i]);
						s.Write(Encoding.UTF8.GetBytes("\r\n"));
					}
				}
				if (multipart)
					s.Write(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
				return s.ToArray();
			}
		}
	}
}
