// Stand-in for the Facebook Unity SDK (Facebook.Unity): the access token of the logged-in user,
// made by the stand-in's FB.LogInWithReadPermissions.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.Unity
{
	public class AccessToken
	{
		/// <summary>The token of the logged-in user, null when nobody is logged in.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}

		/// <summary>The token as the SDK writes it: permissions, expiration_timestamp, access_token, user_id.</summary>
		public string ToJson()
		{
			var dict = new Dictionary<string, string>();
			dict["permissions"] = string.Join(",", Permissions);
			dict["expiration_timestamp"] = ((long)(ExpirationTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
			dict["access_token"] = TokenString;
			dict["user_id"] = UserId;
			return JsonSerializer.Serialize(dict);
		}
	}
}
