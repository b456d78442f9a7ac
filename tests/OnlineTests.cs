using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Register, log in and the hub against the game server stand-in, started on a free port per test.</summary>
public class OnlineTests : OnlineTestEnv
{

	public OnlineTests()
	{
		ResetGameStatics();
	}

	public override void Dispose()
	{
		// The base goes first: it stops the server, clears the environment and restores statics,
		// and only then are these login fields set again.
		base.Dispose();
		ResetGameStatics();
	}

	/// <summary>The game's statics that a login leaves behind, as a fresh app start has them (one process runs all tests).</summary>
	static void ResetGameStatics()
	{
		Set(typeof(UserProfile), "userNickname", "");
		Set(typeof(Interact_RegisterLogin), "nicknameToEdit", "MN");
		Set(typeof(Interact_RegisterLogin), "registerButtonPressedType", -1);
		Set(typeof(OnlineHandler), "refreshJWT", false);
		Set(typeof(OnlineData), "popupsIncoming", false);
		Set(typeof(OnlineHub), "hubIsInited", false);
		// CurrentAccessToken is a static property, so its setter is invoked with a null target,
		// which clears any Facebook login left from an earlier test.
		typeof(Facebook.Unity.AccessToken).GetProperty("CurrentAccessToken").SetValue(null, null);
	}

	static void Set(Type t, string field, object value)
	{
		// Takes a static field of any visibility; a name that no longer exists makes GetField
		// return null and the call fail at once.
		t.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(null, value);
	}


	/// <summary>
	/// GameObject.Find only finds active objects, so this also answers false for a hidden one.
	/// </summary>
	static bool Shown(string name) { return GameObject.Find(name) != null; }

	static void ChooseAndReachHub(Example.Host host)
	{
		host.Tap("ChooseNick");
		// Scene 9 is the hub: the wait needs it active, the hub's init flag set and taps allowed,
		// or it fails after 20 s.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 9 && OnlineHub.hubIsInited && InteractableElement.IsInteractionAllowed(), 20f, 2), "the hub never came");
	}

	Example.Host Register(string nick)
	{
		// The server has to listen before Boot, so the game's first calls find it.
		server.Start();
		Example.Host host = Boot();
		OpenNickPage(host, nick);
		ChooseAndReachHub(host);
		return host;
	}

	[Fact]
	public void FromTheMenuARegisterByDeviceReachesTheHub()
	{
		server.Start();
		// Registers TAKEN straight over HTTP before the game runs, so that nickname is already
		// held on the server.
		Assert.Equal(200, Post("RegisterUser", "postNickname=TAKEN&postFbId=dvother").Item1);
		Example.Host host = Boot();
		List<int> loaded = new List<int>();
		// Records every scene load from here on; the test later requires the hub (9) to be the
		// only one.
		SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.buildIndex);
		OpenNickPage(host, "ab");
		host.Tap("ChooseNick");
		Assert.Equal(1, SceneManagerIndex());
		// "ab" has two letters, under the minimum of three, so ChooseNick stays on menu scene 1
		// and sends nothing: the only RegisterUser in the log is the direct one.
		Assert.Single(Calls(), c => c.StartsWith("RegisterUser"));	// TAKEN's, made directly

		// a taken nickname: the popup, then another nickname on the same page
		host.Tap("ChangeNick");
		// Upper-cased, this becomes TAKEN, so the server answers RegisterUser with 412 and the
		// game shows the popup.
		host.Command("type taken");
		host.Tap("ChooseNick");
		Assert.True(Engine.RunUntil(() => Shown("RateNowButton") && InteractableElement.IsInteractionAllowed(), 20f, 2), "no popup");
		Assert.EndsWith("(0R2)", TextOf("Text"));
		host.Tap("RateNowButton");
		Assert.True(Engine.RunUntil(() => !Shown("GenericPopup") && InteractableElement.IsInteractionAllowed(), 5f, 2), "the popup stayed");
		host.Tap("ChangeNick");
		// The space becomes an underscore, which gives MY_NICK on the hub.
		host.Command("type my nick");
		ChooseAndReachHub(host);
		Assert.Equal(new[] { 9 }, loaded);
		Assert.Contains("RegisterUser.php -> 412", Calls());
		Assert.Contains("RegisterUser.php -> 200", Calls());
		Assert.Equal("MY_NICK", TextOf("HubNickname"));
		Assert.Equal("LEVEL 1", TextOf("HubLevel"));
		Assert.Equal("0 / 50 XP", TextOf("HubXP"));
		Assert.True(Engine.RunUntil(() => !Shown("RegisterPopup(Clone)"), 2f, 2), "the register popup stayed");
		// PullDown reports whether the drag armed the hub's refresh.
		Assert.True(Example.Scenes.PullDown(host), "the pull did not arm the refresh");
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATapOnAHubButtonWithAFingerThatJittersAFewPixelsIsATapNotAScroll()
	{
		Example.Host host = Register("jitter");
		Assert.True(Engine.RunUntil(() => !Shown("RegisterPopup(Clone)") && InteractableElement.IsInteractionAllowed(), 10f, 2));
		Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find("NewCoop").transform.position);
		float speed = Engine.Speed;
		// At speed 1 the frames are not stretched, so the 4-pixel drag spreads over short frames
		// and still has to count as a tap that opens SearchFriends.
		Engine.Speed = 1;	// frames as short as a phone's
		host.Drag(new Vector2(p.x, p.y), new Vector2(0, 4));
		Engine.Speed = speed;
		Assert.True(Engine.RunUntil(() => Shown("SearchFriends"), 5f, 2), "the tap was taken for a scroll");
	}

	[Fact]
	public void TheNicknameIsUpperCasedOnlyLettersAndDigitsAndAtMost20AndNeedsThree()
	{
		Example.Host host = Boot();
		OpenNickPage(host, "hi");
		Assert.Equal("HI", TextOf("Nickname"));
		host.Tap("ChooseNick");
		// Two letters are too few, so the page stays and no popup comes.
		Assert.True(Shown("NickPage"));
		Assert.False(Shown("GenericPopup"));

		host.Tap("ChangeNick");
		// Worked through: Ü is upper-cased, and space, dot and hyphen each become an underscore,
		// giving ÜBER_COOL_NICK_NAME_ at 20 characters, so the digits are cut off.
		host.Command("type Über cool.nick-name 1234567");
		Assert.Equal("ÜBER_COOL_NICK_NAME_", TextOf("Nickname"));
	}

	[Fact]
	public void A401RefreshesTheJwtOnceAndRetries()
	{
		Register("token");
		// The server refuses this token, so the next CheckUser gets 401.
		JWT.JsonWebToken.SaveJWT("stale");
		Assert.True(Engine.RunUntil(() => Calls().Contains("CheckUser.php -> 200"), 40f, 2), "no CheckUser answered: " + string.Join(", ", Calls()));
		string[] calls = Calls();
		int first = Array.IndexOf(calls, "CheckUser.php -> 401");
		// first is above 0 because Register's own calls come earlier in the log.
		Assert.True(first > 0, "the stale token was not refused");
		// These three entries in a row show one refresh between the refusal and the retry.
		Assert.Equal(new[] { "CheckUser.php -> 401", "JWTRefresh.php -> 200", "CheckUser.php -> 200" }, calls.Skip(first).Take(3));
		// Over the whole test the refresh is made only once.
		Assert.Single(calls, "JWTRefresh.php -> 200");
		Assert.NotEqual("stale", JWT.JsonWebToken.GetAuth());
	}

	[Fact]
	public void LogoutClearsTheUserAndOnlineAsksToRegisterAgain()
	{
		Example.Host host = Register("leaver");
		host.Tap("Logout");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && Shown("Online") && InteractableElement.IsInteractionAllowed(), 30f, 2), "no menu after logout");
		UserProfile user = UnityEngine.Object.FindObjectOfType<UserProfile>();
		Assert.Equal("", UserProfile.GetCurrentNickname());
		Assert.False(user.DoesUserExist());
		// One second passes before the next tap so the menu takes it.
		host.Wait(1f);
		host.Tap("Online");
		Assert.True(Engine.RunUntil(() => Shown("RegisterDevice"), 5f, 2), "no register popup");
	}

	static void Logout(Example.Host host)
	{
		host.Tap("Logout");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && Shown("Online") && InteractableElement.IsInteractionAllowed(), 30f, 2), "no menu after logout");
		host.Wait(1f);
	}

	static void Relogin(Example.Host host)
	{
		host.Tap("Online");
		// Unlike the register path, the hub wait below does not also need taps allowed.
		Assert.True(Engine.RunUntil(() => Shown("Relogin") && InteractableElement.IsInteractionAllowed(), 5f, 2), "no register popup");
		host.Tap("Relogin");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 9 && OnlineHub.hubIsInited, 20f, 2), "the hub never came");
	}

	[Fact]
	public void ReloginAfterLogoutReachesTheHubAsTheSameUserByFacebookAfterANewStartAndByDevice()
	{
		// by Facebook: logged out, the app starts again on the same data and logs in
		Environment.SetEnvironmentVariable("GAME_FB_USER", "Anna");
		server.Start();
		Example.Host host = Boot();
		host.Tap("Online");
		Assert.True(Engine.RunUntil(() => Shown("RegisterFacebook") && InteractableElement.IsInteractionAllowed(), 5f, 2), "no register popup");
		host.Tap("RegisterFacebook");
		Assert.True(Engine.RunUntil(() => Shown("ChangeNick") && !Shown("ChoicePage") && InteractableElement.IsInteractionAllowed(), 5f, 2), "no nickname page");
		host.Tap("ChangeNick");
		host.Command("type anna");
		ChooseAndReachHub(host);
		for (int start = 0; start < 2; start++)	// twice: the device login that fails on the way keeps no device key
		{
			Logout(host);
			Engine.Reset();
			// RestoreStatics is private to TestEnv, so it is reached by reflection; the data path
			// stays the same, so the new start finds the old saved data.
			typeof(TestEnv).GetMethod("RestoreStatics", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			host = Boot();
			Relogin(host);
			Assert.Equal("ANNA", TextOf("HubNickname"));
		}

		// by device, in the same run of the app
		Logout(host);
		OpenNickPage(host, "again");
		ChooseAndReachHub(host);
		Logout(host);
		Relogin(host);
		// Three relogins: two after Facebook restarts and one by device.
		Assert.Equal(3, Calls().Count(c => c == "Relogin.php -> 200"));
		Assert.Equal("AGAIN", TextOf("HubNickname"));
		Assert.Equal("AGAIN", UserProfile.GetCurrentNickname());
	}

	[Fact]
	public void WithTheServerDownRegisterShowsTheNetworkPopup()
	{
		Example.Host host = Boot();
		OpenNickPage(host, "lonely");
		host.Tap("ChooseNick");
		// The port was free when it was found, and nothing listens there now, so the register call
		// fails and the network popup comes.
		Assert.True(Engine.RunUntil(() => Shown("GenericPopup"), 20f, 2), "no popup");
		Assert.Equal("Slow connection", TextOf("Headline"));
		Assert.Equal(1, SceneManagerIndex());
	}

	[Fact]
	public void AnAnswerCutOffMidwayCountsAsNoAnswer()
	{
		TcpListener cut = new TcpListener(IPAddress.Loopback, 0);
		cut.Start();
		// Replaces the URL that the constructor set with this listener's port, so the game talks
		// to the truncating socket and not to the server.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)cut.LocalEndpoint).Port + "/");
		// Answers on a pool thread while the frame loop keeps this thread.
		System.Threading.Tasks.Task.Run(() => AnswerCutOff(cut));
		Example.Host host = Boot();
		OpenNickPage(host, "cut");
		host.Tap("ChooseNick");
		Assert.True(Engine.RunUntil(() => Shown("GenericPopup"), 20f, 2), "no popup: the request never ended");
		Assert.Equal("Slow connection", TextOf("Headline"));
		cut.Stop();
	}

	/// <summary>Reads one request and answers 200 with a body shorter than its length, then ends the connection.</summary>
	static void AnswerCutOff(TcpListener l)
	{
		// Accepts exactly one connection.
		using (TcpClient c = l.AcceptTcpClient())
		{
			StreamReader r = new StreamReader(c.GetStream(), Encoding.ASCII);
			int length = 0;
			// Reads header lines up to the blank line that ends them, keeping the Content-Length
			// value; the 15 skipped characters are the length of "Content-Length:".
			for (string line = r.ReadLine(); line != ""; line = r.ReadLine())
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
			// Consumes the whole request body before answering.
			for (int read = 0; read < length; ) read += r.Read(new char[length], 0, length - read);
			// The answer announces 100 body bytes but sends 3.
			byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\nabc");
			c.GetStream().Write(answer, 0, answer.Length);
			// Closing the sending side gives the client end of stream with 97 bytes still missing.
			c.Client.Shutdown(SocketShutdown.Send);
		}
	}
}
