// Stand-in for UnityEngine.WWW and WWWForm (Unity engine): requests handed on to one HttpClient in the background (file:// read from disk); a body given means POST.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly string m_Url;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string m_Error;
		byte[] m_Bytes = new byte[0];

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_Url = url;
			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (DictionaryEntry h in headers)
				{
					string name = h.Key.ToString(), value = h.Value != null ? h.Value.ToString() : "";
					if (request.Content != null && name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						request.Content.Headers.Remove(name);
						request.Content.Headers.TryAddWithoutValidation(name, value);
					}
					else
						request.Headers.TryAddWithoutValidation(name, value);
				}
			}
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				// a file:// address is read from the disk, as Unity's WWW does
				if (request.RequestUri.IsAbsoluteUri && request.RequestUri.IsFile)
					m_Bytes = await File.ReadAllBytesAsync(request.RequestUri.LocalPath, cancel.Token);
				else
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
					{
						m_Bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				request.Dispose();
				done = true;
			}
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return done; } }
		public string error { get { return done ? m_Error : null; } }
		public byte[] bytes { get { return done ? m_Bytes : new byte[0]; } }
		public string text { get { return done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

		// A new texture from the downloaded image each time
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public void Dispose() { cancel.Cancel(); }
	}

	/// <summary>
	/// This form has no AddField, so data is always empty and a request made from it posts a body
	/// of zero bytes; Unity's WWWForm encodes the fields added to it.
	/// </summary>
	public class WWWForm
	{
		// the game adds no field to a form
		public byte[] data { get { return new byte[0]; } }

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}
}
