// Stand-in for the Facebook Unity SDK (Facebook.Unity): FB. Init and login need no network; login
// signs in as the user named by the setting GAME_FB_USER (default "Player") with a user id derived
// from that name, granting the asked permissions. Graph calls answer from the stand-in's own data:
// "/me/friends" (names from GAME_FB_FRIENDS, comma-separated, default none); any other path
// (e.g. pictures) answers with a graph error. Callbacks run on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			UnityEngine.Engine.Post(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			CheckInitialized();
			var granted = new List<string> { "public_profile" };
			if (permissions != null)
				granted.AddRange(permissions);
			granted = granted.Distinct().ToList();
			UnityEngine.Engine.Post(() =>
			{
				string name = UserName();
				var token = new AccessToken("EAA" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"), UserIdOf(name), DateTime.UtcNow.AddDays(60), granted);
				AccessToken.CurrentAccessToken = token;
				if (callback != null)
					callback(new FacebookResult(token.ToJson(), null));
			});
		}

		public static void LogOut()
		{
			CheckInitialized();
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			CheckInitialized();
			string raw = GraphAnswer(query, method);
			UnityEngine.Engine.Post(() =>
			{
				if (callback != null)
					callback(new FacebookResult(raw, null));
			});
		}

		public static class Mobile
		{
			/// <summary>There is no invite dialog here: the callback gets an error result.</summary>
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				CheckInitialized();
				UnityEngine.Engine.Post(() =>
				{
					if (callback != null)
						callback(new FacebookResult(null, "App invites are not available"));
				});
			}
		}

		static void CheckInitialized()
		{
			if (!IsInitialized)
				throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
		}

		internal static string UserName()
		{
			string name = Environment.GetEnvironmentVariable("GAME_FB_USER");
			return string.IsNullOrEmpty(name) ? "Player" : name;
		}

		/// <summary>A stable numeric id (16 digits) for a user name.</summary>
		internal static string UserIdOf(string name)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(name));
			return (1000000000000000UL + BitConverter.ToUInt64(hash, 0) % 9000000000000000UL).ToString();
		}

		/// <summary>The graph's JSON answer to a query, from the logged-in user and the friends setting.</summary>
		static string GraphAnswer(string query, HttpMethod method)
		{
			if (!IsLoggedIn)
				return GraphError("An active access token must be used to query information about the current user.", "OAuthException", 2500);
			string path = query;
			int q = query.IndexOf('?');
			if (q >= 0)
				path = query.Substring(0, q);
			path = path.TrimEnd('/');
			if (!path.StartsWith("/", StringComparison.Ordinal))
				path = "/" + path;
			string me = "/" + AccessToken.CurrentAccessToken.UserId;
			if (method == HttpMethod.GET && (path == "/me/friends" || path == me + "/friends"))
			{
				var data = new List<Dictionary<string, string>>();
				string friends = Environment.GetEnvironmentVariable("GAME_FB_FRIENDS") ?? string.Empty;
				foreach (string f in friends.Split(','))
				{
					string name = f.Trim();
					if (name.Length > 0)
						data.Add(new Dictionary<string, string> { { "name", name }, { "id", UserIdOf(name) } });
				}
				return JsonSerializer.Serialize(new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, int> { { "total_count", data.Count } } } });
			}
			return GraphError("Unsupported request: " + method + " " + path, "GraphMethodException", 100);
		}

		static string GraphError(string message, string type, int code)
		{
			return JsonSerializer.Serialize(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message }, { "type", type }, { "code", code } } } });
		}
	}
}
