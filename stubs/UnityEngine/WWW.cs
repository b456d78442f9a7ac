// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm doing real HTTP (System.Net.Http).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly MultipartFormDataContent content = new MultipartFormDataContent();
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			ByteArrayContent b = new ByteArrayContent(contents ?? new byte[0]);
			if (mimeType != null) b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
			content.Add(b, fieldName, fileName ?? "file");
		}
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool done;
		byte[] data = new byte[0];
		string err;
		public string url { get; private set; }

		public WWW(string url) { this.url = url; Run(() => client.GetAsync(url)); }
		public WWW(string url, WWWForm form) { this.url = url; Run(() => client.PostAsync(url, form.content)); }

		void Run(Func<Task<HttpResponseMessage>> send)
		{
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage r = await send();
					data = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { err = e.Message; }
				done = true;
			});
		}
		public bool isDone { get { return done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return done ? System.Text.Encoding.UTF8.GetString(data) : ""; } }
		/// <summary>
		/// Empty: a download in progress keeps running; Unity's Dispose aborts it.
		/// </summary>
		public void Dispose() { }
	}
}

namespace UnityEngine.Networking
{
	/// <summary>The scripts only import this namespace; nothing here is called.</summary>
	public static class NetworkingStandIn { }
}
