// Stand-in for UnityEngine's WWW and WWWForm (Unity is absent): real HTTP through HttpClient. The request runs in the
// background; a coroutine that yields the WWW waits until it has finished (keepWaiting). A request to a loopback host
// (the local stand-in server) goes over plain http even when the URL says https.
// UnityEngine.Networking: src/ imports the namespace but calls nothing in it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder m_Data = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			m_Data.Append(m_Data.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}

		// The form, url-encoded.
		public byte[] data { get { return Encoding.UTF8.GetBytes(m_Data.ToString()); } }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly HttpClient s_Local = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

		readonly Task m_Task;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url) : this(url, null, null) { }

		// A POST of postData with the given headers (Content-Length is worked out from the data).
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_Task = Send(url, postData, headers);
		}

		public string url { get; private set; }

		async Task Send(string address, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = new Uri(address);
				if (uri.IsLoopback && uri.Scheme == Uri.UriSchemeHttps)
				{
					uri = new UriBuilder(uri) { Scheme = Uri.UriSchemeHttp, Port = uri.IsDefaultPort ? -1 : uri.Port }.Uri;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
						{
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else if (!h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						{
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using (HttpResponseMessage response = await (uri.IsLoopback ? s_Local : s_Client).SendAsync(request).ConfigureAwait(false))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
		}

		public override bool keepWaiting { get { return !m_Task.IsCompleted; } }
		public bool isDone { get { return m_Task.IsCompleted; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		// The downloaded image as a texture (its size read from the data; 8x8 when the data is no image).
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public void Dispose() { }
	}
}
