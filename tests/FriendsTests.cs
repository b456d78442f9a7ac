using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Friends (nickname search, friend requests) and push against the game server stand-in, started per test. The
/// player runs through the host's scenes; other users that only have to exist or act are driven by plain HTTP.</summary>
public class FriendsTests : OnlineTestEnv
{

	public FriendsTests()
	{
		server.Start();
	}

	static bool Shown(string name) { return GameObject.Find(name) != null; }
	static bool Ready() { return InteractableElement.IsInteractionAllowed(); }


	/// <summary>Registers another user by device and returns its token.</summary>
	string Other(string nick)
	{
		// The fbId is "dv" plus the lowercase nick: BOB becomes dvbob. This is the same form the
		// Relogin posts below use to get a user's token again.
		Tuple<int, string> r = Post("RegisterUser", "postNickname=" + nick + "&postFbId=dv" + nick.ToLowerInvariant());
		Assert.Equal(200, r.Item1);
		return Value(r.Item2, "jwtoken");
	}

	static string Value(string record, string key)
	{
		// The body alternates key and value. Only even positions are keys, and an odd trailing
		// item is ignored. For example, "a;1;b;2" gives "2" for key b, while key 1 gives null.
		string[] kv = record.Split(';');
		for (int i = 0; i + 1 < kv.Length; i += 2) if (kv[i] == key) return kv[i + 1];
		return null;
	}

	/// <summary>From the menu: online, register by device with this nickname, the hub.</summary>
	static Example.Host RegisterInScenes(Example.Host host, string nick)
	{
		// The device id is set before Online is tapped, so the app registers as this device. A
		// later Relogin under the same id gives back this user.
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", nick.ToLowerInvariant());
		OpenNickPage(host, nick);
		host.Tap("ChooseNick");
		AtHub();
		return host;
	}

	static void AtHub()
	{
		// The hub counts as reached only when scene 9 is inited, input is allowed and the register
		// popup has gone.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 9 && OnlineHub.hubIsInited && Ready() && !Shown("RegisterPopup(Clone)"), 20f, 2), "the hub never came");
	}

	static void OpenFriends(Example.Host host)
	{
		host.Tap("NewCoop");
		Assert.True(Engine.RunUntil(() => Shown("SearchFriends") && Ready(), 5f, 2), "no friends view");
		// A short wait after the view shows, so the next tap is not lost while the view is still
		// coming in.
		host.Wait(0.5f);
	}

	static void Search(Example.Host host, string nick)
	{
		// After an earlier search the popup shows SearchAgain, which is tapped first so that the
		// nick field can be used again.
		if (Shown("SearchAgain")) host.Tap("SearchAgain");
		host.Tap("EnterNick");
		host.Command("type " + nick);
		host.Tap("SearchNick");
		// Either answer ends the wait, but only after the loading indicator has gone and input is
		// allowed.
		Assert.True(Engine.RunUntil(() => (Shown("NoHit") || Shown("AskFriendship")) && !Shown("SearchLoading") && Ready(), 10f, 2), "the search never ended");
	}

	static void Ask(Example.Host host)
	{
		host.Tap("AskFriendship");
		// A request is done when SearchAgain is back and nothing is loading, whatever its status
		// was.
		Assert.True(Engine.RunUntil(() => Shown("SearchAgain") && !Shown("SearchLoading") && Ready(), 10f, 2), "the request never ended");
	}

	/// <summary>The request rows (FriendRequest) on screen, by nickname.</summary>
	static FriendRequest Row(string nick)
	{
		// Only rows with an x position under 10 count as shown. A row placed further out counts as
		// absent.
		return UnityEngine.Object.FindObjectsOfType<FriendRequest>().FirstOrDefault(r => r.buttonName.text == nick && r.transform.position.x < 10);
	}

	static string[] FriendRows()
	{
		// Sorted, so that the friend names can be compared with a fixed array whatever order the
		// objects come in.
		return UnityEngine.Object.FindObjectsOfType<Interact_Online_Friend>().Select(f => f.buttonName.text).OrderBy(s => s).ToArray();
	}

	[Fact]
	public void SearchRequestAndAcceptBetweenTwoUsers()
	{
		Other("BOB");
		Example.Host host = RegisterInScenes(Boot(), "ann");
		OpenFriends(host);
		host.Tap("SearchFriends");
		Assert.True(Engine.RunUntil(() => Shown("EnterNick") && Ready(), 5f, 2), "no search popup");
		Search(host, "bob");
		Assert.True(Shown("AskFriendship"));
		Ask(host);
		Assert.True(Shown("RequestSent"));
		Assert.Contains("RequestFriendship.php -> 200", Calls());
		Assert.True(Engine.RunUntil(() => Row("BOB") != null, 3f, 2), "no row of the request made");
		// Our own request shows its waiting indicator.
		Assert.True(Row("BOB").waitingIndicator.activeSelf);

		// BOB logs in on his device and accepts in his friends view (no hub auto refresh while it is open)
		host.Tap("CloseSearch");
		host.Tap("Logout");
		// The logout must bring back the menu with Online tappable before the device is switched.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && Shown("Online") && Ready(), 30f, 2), "no menu after logout");
		host.Wait(1f);
		// Switching the device id makes Relogin log in as BOB on the same app.
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", "bob");
		host.Tap("Online");
		Assert.True(Engine.RunUntil(() => Shown("Relogin") && Ready(), 5f, 2), "no register popup");
		host.Tap("Relogin");
		AtHub();
		Assert.Equal("BOB", UserProfile.GetCurrentNickname());
		OpenFriends(host);
		Assert.True(Engine.RunUntil(() => Row("ANN") != null, 3f, 2), "no row of the request received");
		// A request received from someone shows the accept button.
		Assert.True(Row("ANN").acceptButton.activeSelf);
		host.Tap("Accept@ANN");
		// Accepting turns the request row into a friend row, and the request row goes away.
		Assert.True(Engine.RunUntil(() => FriendRows().Contains("ANN") && Row("ANN") == null, 10f, 2), "ANN did not become a friend row");
		Assert.Contains("UpdateFriendship.php -> 200", Calls());

		// the stand-in keeps the friendship for both
		string ann = Value(Post("Relogin", "postFbId=dvann").Item2, "jwtoken");
		// The record is read with ANN's token, got again through Relogin with her device id, so
		// the friendship is checked from her side.
		string record = Post("CheckUser", "postJWT=" + ann).Item2;
		Assert.Contains(";n;1;0;BOB;", record);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheFacebookLinkMakesAFacebookFriendWhoPlaysAFriendRow()
	{
		string anna = (string)typeof(Facebook.Unity.FB).GetMethod("UserIdOf", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "Anna" });
		Assert.Equal(200, Post("RegisterUser", "postNickname=ANNA&postFbId=" + anna).Item1);
		// Anna is listed as this device's Facebook friend before the boot.
		Environment.SetEnvironmentVariable("GAME_FB_FRIENDS", "Anna");
		Example.Host host = RegisterInScenes(Boot(), "dora");
		OpenFriends(host);
		// There are no friend rows before the link.
		Assert.Empty(FriendRows());
		host.Tap("FacebookLink");
		// the popup of new friends takes the input after its in-clip (a press begun before is dropped)
		Assert.True(Engine.RunUntil(() => Shown("RateNowButton") && Ready() && !GameObject.Find("GenericPopup").GetComponent<Animation>().isPlaying, 10f, 2), "no popup of new friends");
		host.Wait(0.5f);
		Assert.Contains("UpdateFacebookAccess.php -> 200", Calls());
		host.Tap("RateNowButton");
		// Confirming the popup adds ANNA as a friend row.
		Assert.True(Engine.RunUntil(() => FriendRows().Contains("ANNA"), 10f, 2), "no row of the Facebook friend");
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EachFriendRequestStateShowsItsRow()
	{
		Example.Host host = RegisterInScenes(Boot(), "ann");
		// ANN's token is taken from the app's current auth, so she can post requests by HTTP while
		// logged in.
		string annToken = JWT.JsonWebToken.GetAuth();
		string cat = Other("CAT"), dan = Other("DAN"), eve = Other("EVE"), fay = Other("FAY");
		Other("BOB");
		Assert.Equal(200, Post("RequestFriendship", "postJWT=" + annToken + "&postCoopFriendNick=BOB").Item1); // 0: ours, waiting
		Assert.Equal(200, Post("RequestFriendship", "postJWT=" + cat + "&postCoopFriendNick=ANN").Item1);      // 1: asks us
		Assert.Equal(200, Post("RequestFriendship", "postJWT=" + eve + "&postCoopFriendNick=ANN").Item1);      // 1: asks us
		Assert.Equal(200, Post("RequestFriendship", "postJWT=" + annToken + "&postCoopFriendNick=DAN").Item1);
		Assert.Equal(200, Post("UpdateFriendship", "postJWT=" + dan + "&postFriendRequestIDs=ANN&postFriendRequestStates=2").Item1); // 2: denied
		Assert.Equal(200, Post("RequestFriendship", "postJWT=" + annToken + "&postCoopFriendNick=FAY").Item1);
		Assert.Equal(200, Post("UpdateFriendship", "postJWT=" + fay + "&postFriendRequestIDs=ANN&postFriendRequestStates=4").Item1); // 4: accepted

		// CheckUser calls are counted first, so only a new one proves that the pull refreshed.
		int checks = Calls().Count(c => c == "CheckUser.php -> 200");
		HubAskedLongAgo();
		// PullDown reports whether the pull armed a refresh. If it did not, the test fails at
		// once.
		Assert.True(Example.Scenes.PullDown(host), "the pull did not arm the refresh");
		Assert.True(Engine.RunUntil(() => Calls().Count(c => c == "CheckUser.php -> 200") > checks && Ready() && !Shown("RefreshingHub"), 20f, 2), "no refresh");
		OpenFriends(host);
		// Waits until the request rows and at least one friend row are built.
		Assert.True(Engine.RunUntil(() => Row("BOB") != null && Row("CAT") != null && Row("EVE") != null && FriendRows().Length > 0, 5f, 2), "rows missing");

		FriendRequest bob = Row("BOB"), cat1 = Row("CAT");
		Assert.True(bob.waitingIndicator.activeSelf && bob.removeButton.activeSelf && !bob.acceptButton.activeSelf);
		Assert.Equal(0, bob.GetState());
		Assert.True(cat1.acceptButton.activeSelf && cat1.denyButton.activeSelf && cat1.newRequestIndicator.activeSelf && !cat1.removeButton.activeSelf);
		// CAT's request to us shows accept, deny and the new indicator, but no remove button.
		Assert.Equal(1, cat1.GetState());
		Assert.Null(Row("DAN"));                        // 2: a denied request is not shown
		Assert.Null(Row("FAY"));                        // 4: an accepted friend is a friend row, not a request
		// Only the accepted friend is a friend row.
		Assert.Equal(new[] { "FAY" }, FriendRows());

		// 3: denied and blocked by us; the row of a denied request goes
		host.Tap("Deny@EVE");
		// The denied request row goes away.
		Assert.True(Engine.RunUntil(() => Row("EVE") == null && Ready(), 5f, 2), "the denied row stayed");
		// Counted before the block, so only a new UpdateFriendship proves the block was sent.
		int updates = Calls().Count(c => c == "UpdateFriendship.php -> 200");
		host.Tap("Block@CAT");
		Assert.True(Engine.RunUntil(() => Calls().Count(c => c == "UpdateFriendship.php -> 200") > updates && Ready(), 5f, 2), "no block");
		string record = Post("CheckUser", "postJWT=" + JWT.JsonWebToken.GetAuth()).Item2;
		// Both the deny of EVE and the block of CAT leave state 3 in our record.
		Assert.Contains(";fi;CAT;fs;3;", record);
		Assert.Contains(";fi;EVE;fs;3;", record);
		// our waiting request removed from the list: kept away on this device
		host.Tap("Remove@BOB");
		// Our own waiting request row goes away when it is removed.
		Assert.True(Engine.RunUntil(() => Row("BOB") == null && Ready(), 5f, 2), "the removed row stayed");
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SearchAnswersUnknownNickYourselfAndAlreadyPending()
	{
		Other("BOB");
		Example.Host host = RegisterInScenes(Boot(), "ann");
		OpenFriends(host);
		host.Tap("SearchFriends");
		Assert.True(Engine.RunUntil(() => Shown("EnterNick") && Ready(), 5f, 2), "no search popup");

		Search(host, "nobody");
		Assert.True(Shown("NoHit"));
		Assert.False(Shown("AskFriendship"));
		// An unknown nick is answered with status 202 and the NoHit view, and no ask button is
		// shown.
		Assert.Contains("SearchNick.php -> 202", Calls());

		Search(host, "ann");
		Ask(host);
		// Asking ourselves is answered with status 409: nothing is marked as sent and no row is
		// made.
		Assert.Contains("RequestFriendship.php -> 409", Calls());
		Assert.False(Shown("RequestSent"));
		Assert.Null(Row("ANN"));

		Search(host, "bob");
		Ask(host);
		Assert.True(Shown("RequestSent"));
		Search(host, "bob");
		Ask(host);
		// A second request to BOB is answered with status 417, and Single asserts that one BOB row
		// remains.
		Assert.Contains("RequestFriendship.php -> 417", Calls());
		Assert.False(Shown("RequestSent"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<FriendRequest>(), r => r.buttonName.text == "BOB");
		Assert.Empty(Engine.Errors);
	}

	/// <summary>The ask-for-push popup as Global and Coop show it after an upload.</summary>
	static void AskForPush(Example.Host host)
	{
		OnlineData od = UnityEngine.Object.FindObjectOfType<OnlineData>();
		// The coroutine is started directly on OnlineData, the same way it runs after an upload.
		od.StartCoroutine(od.AskForPush());
		// Waits until the popup's animation has stopped, so that the tap on it is taken.
		Assert.True(Engine.RunUntil(() => Shown("AskForPushPopup(Clone)") && !GameObject.Find("AskForPushPopup(Clone)").GetComponent<Animation>().isPlaying, 5f, 2), "no push popup");
		host.Wait(0.2f);
	}

	[Fact]
	public void PushAllowedSendsTheTokenAndAHandedInMessageRefreshesTheHub()
	{
		Example.Host host = RegisterInScenes(Boot(), "ann");
		AskForPush(host);
		host.Tap("Button - I Want Push");
		Assert.True(Engine.RunUntil(() => Calls().Contains("UpdatePush.php -> 200") && !Shown("AskForPushPopup(Clone)") && Ready(), 10f, 2), "no token sent: " + string.Join(", ", Calls()));
		string token = Value(Post("CheckUser", "postJWT=" + JWT.JsonWebToken.GetAuth()).Item2, "y");
		Assert.StartsWith("token-", token);
		// The device keeps state 1 after push is allowed.
		Assert.Equal(1, PPS.GetInt(PPS.PushState));

		int checks = Calls().Count(c => c.StartsWith("CheckUser.php"));
		HubAskedLongAgo();	// (its auto refresh may have asked just now)
		// Simulates an incoming push message. The count taken just before shows whether the hub
		// asks again.
		host.Command("push cp=1 f=BOB");
		// at once, not with the hub's auto refresh (every 20 s)
		Assert.True(Engine.RunUntil(() => Calls().Count(c => c.StartsWith("CheckUser.php")) > checks, 1.5f, 2), "the push did not refresh the hub");
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PushDeniedSendsAnEmptyTokenAndMessagesAreIgnored()
	{
		Example.Host host = RegisterInScenes(Boot(), "ann");
		AskForPush(host);
		host.Tap("Button - No thanks");
		Assert.True(Engine.RunUntil(() => Calls().Contains("UpdatePush.php -> 200") && !Shown("AskForPushPopup(Clone)") && Ready(), 10f, 2), "no answer sent");
		// Denying sends an empty token, and the device keeps state 2.
		Assert.Equal("", Value(Post("CheckUser", "postJWT=" + JWT.JsonWebToken.GetAuth()).Item2, "y"));
		Assert.Equal(2, PPS.GetInt(PPS.PushState));

		int checks = Calls().Count(c => c.StartsWith("CheckUser.php"));
		host.Command("push cp=1 f=BOB");
		host.Wait(1f);
		// After a denial, a push message causes no CheckUser.
		Assert.Equal(checks, Calls().Count(c => c.StartsWith("CheckUser.php")));
		// asked again (after the next upload): no popup
		OnlineData od = UnityEngine.Object.FindObjectOfType<OnlineData>();
		od.StartCoroutine(od.AskForPush());
		host.Wait(1f);
		// Once push has been denied, asking again shows no popup.
		Assert.False(Shown("AskForPushPopup(Clone)"));
		Assert.Empty(Engine.Errors);
	}
}
