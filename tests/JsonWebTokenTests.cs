using System.Collections.Generic;
using JWT;
using UnityEngine;
using Xunit;

public class JsonWebTokenTests : TestEnv
{
	[Fact]
	public void SavedTokenIsWhatEveryRequestCarriesAfterPostJWT()
	{
		JsonWebToken.SaveJWT("tok.en.1");
		List<string> request = new List<string> { "k", "v" };
		JsonWebToken.AddJWTData(ref request);
		Assert.Equal(new[] { "k", "v", OnlineData.postJWT, "tok.en.1" }, request);
		Assert.Equal("postJWT", OnlineData.postJWT);

		// It lives in PlayerPrefs under the user's SecToken key, so it survives a restart,
		// and logout (PPS.DeleteKey) takes it away.
		Assert.True(PPS.HasKey(PPS.SecToken));
		PPS.DeleteKey(PPS.SecToken);
		request = new List<string>();
		JsonWebToken.AddJWTData(ref request);
		Assert.Equal("", request[1]);
	}
}
