using System.Collections.Generic;

namespace JWT
{
	/// <summary>
	/// The token that the server hands out as "jwtoken" in its replies (register, login,
	/// JWTRefresh). It is kept under PPS.SecToken of the current user, which logout and version
	/// change delete, and sent with every authorised request as postJWT and the token.
	/// </summary>
	public static class JsonWebToken
	{
		public static void SaveJWT(string token)
		{
			PPS.SaveValue(PPS.SecToken, token);
		}

		public static string GetAuth()
		{
			return PPS.GetString(PPS.SecToken);
		}

		public static void AddJWTData(ref List<string> dataToSend)
		{
			dataToSend.Add(OnlineData.postJWT);
			dataToSend.Add(GetAuth());
		}
	}
}
