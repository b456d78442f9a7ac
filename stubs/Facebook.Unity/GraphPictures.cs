// Stand-in for the Facebook Graph API's profile pictures (graph.facebook.com/ID/picture), which the game fetches over
// HTTP (SocialPicLoader): a server on 127.0.0.1 (a free port, started when Address is first read) answers
// "ID/picture?redirect=false" for the sign-in stand-in's own users (GAME_FB_USER and GAME_FB_FRIENDS, ids as FB gives
// them) with the Graph API's JSON (data.is_silhouette false, data.url), and data.url with a blank PNG of the user's own
// flat colour; any other id or path with a Graph error (404).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Facebook.Unity
{
	public static class GraphPictures
	{
		const int Size = 50;
		static readonly Lazy<string> address = new Lazy<string>(Start);

		/// <summary>The server's address, "http://127.0.0.1:PORT/", which stands for https://graph.facebook.com/.</summary>
		public static string Address { get { return address.Value; } }

		static string Start()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string url = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			new Thread(() => Serve(listener, url)) { IsBackground = true, Name = "GraphPictures" }.Start();
			return url;
		}

		static void Serve(HttpListener listener, string url)
		{
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				string[] path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
				string name = path.Length == 2 ? NameOf(path[0]) : null;
				int code = 200;
				byte[] body;
				if (name != null && path[1] == "picture" && ctx.Request.QueryString["redirect"] == "false")
				{
					body = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object> { { "data", new Dictionary<string, object> {
						{ "height", Size }, { "is_silhouette", false }, { "url", url + path[0] + "/picture.png" }, { "width", Size } } } });
					ctx.Response.ContentType = "application/json";
				}
				else if (name != null && path[1] == "picture.png")
				{
					body = Png(path[0]);
					ctx.Response.ContentType = "image/png";
				}
				else
				{
					code = 404;
					body = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object> { { "error", new Dictionary<string, object> {
						{ "message", "Unsupported get request: " + ctx.Request.Url.AbsolutePath }, { "type", "GraphMethodException" }, { "code", 100 } } } });
					ctx.Response.ContentType = "application/json";
				}
				try
				{
					ctx.Response.StatusCode = code;
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
				catch (Exception) { } // the game went away
			}
		}

		/// <summary>The user of the sign-in stand-in (the logged-in user or a friend) with this id; null for none.</summary>
		static string NameOf(string id)
		{
			IEnumerable<string> friends = (Environment.GetEnvironmentVariable("GAME_FB_FRIENDS") ?? string.Empty).Split(',').Select(f => f.Trim());
			return new[] { FB.UserName() }.Concat(friends).FirstOrDefault(n => n.Length > 0 && FB.UserIdOf(n) == id);
		}

		/// <summary>A blank picture of one flat colour, taken from the id.</summary>
		static byte[] Png(string id)
		{
			ulong v = ulong.Parse(id);
			byte[] rgba = new byte[Size * Size * 4];
			for (int i = 0; i < rgba.Length; i += 4)
			{
				rgba[i] = (byte)v;
				rgba[i + 1] = (byte)(v >> 8);
				rgba[i + 2] = (byte)(v >> 16);
				rgba[i + 3] = 255;
			}
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(rgba, Size, Size, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
	}
}
