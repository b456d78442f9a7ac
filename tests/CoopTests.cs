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

/// <summary>Online Coop with a friend against the game server stand-in, started per test: two users take turns through the
/// host's scenes (hub 9, coop 11, coop triumph 12), switched by logout and login on the one device; a friend who only has
/// to act is driven by plain HTTP.</summary>
public class CoopTests : OnlineTestEnv
{
	readonly StringWriter hostOut = new StringWriter();
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo photoField = typeof(Game).GetField("waitForPhotoInput", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);

	public CoopTests()
	{
		server.Start();
	}

	int Count(string call) { return Calls().Count(c => c == call); }
	string Why() { return " [" + string.Join(", ", Calls()) + "] " + string.Join("; ", Engine.Errors); }
	static bool Shown(string name) { return GameObject.Find(name) != null; }
	static bool Ready() { return InteractableElement.IsInteractionAllowed(); }
	static OnlineCoop Mode() { return UnityEngine.Object.FindObjectsOfType<OnlineCoop>().FirstOrDefault(m => !m.name.EndsWith("toDelete")); }


	static string Value(string record, string key)
	{
		string[] kv = record.Split(';');
		for (int i = 0; i + 1 < kv.Length; i += 2) if (kv[i] == key) return kv[i + 1];
		return null;
	}

	/// <summary>Registers a user by device (as the game's device register does) and returns its token.</summary>
	string User(string nick)
	{
		Tuple<int, string> r = Post("RegisterUser", "postNickname=" + nick + "&postFbId=dv" + nick.ToLowerInvariant());
		Assert.Equal(200, r.Item1);
		return Value(r.Item2, "jwtoken");
	}

	void Befriend(string token, string nick, string friendToken, string ourNick)
	{
		Assert.Equal(200, Post("RequestFriendship", "postJWT=" + token + "&postCoopFriendNick=" + nick).Item1);
		Assert.Equal(200, Post("UpdateFriendship", "postJWT=" + friendToken + "&postFriendRequestIDs=" + ourNick + "&postFriendRequestStates=4").Item1);
	}

	/// <summary>The coop games of a user as the stand-in lists them (CheckUser): id and state.</summary>
	string CoopOf(string nick)
	{
		string token = Value(Post("Relogin", "postFbId=dv" + nick.ToLowerInvariant()).Item2, "jwtoken");
		return Post("CheckUser", "postJWT=" + token).Item2;
	}

	/// <summary>From the menu: online, log in on this device as that user, the hub.</summary>
	static void Login(Example.Host host, string nick)
	{
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", nick.ToLowerInvariant());
		PPS.DeleteKeyPlain(nick + PPS.LastHubRefresh);	// the user's last hub refresh: its 10 s throttle counts real seconds
		host.Tap("Online");
		Assert.True(Engine.RunUntil(() => Shown("Relogin") && Ready(), 5f, 2), "no register popup");
		host.Tap("Relogin");
		AtHub();
		Assert.Equal(nick, UserProfile.GetCurrentNickname());
	}

	static void AtHub()
	{
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 9 && OnlineHub.hubIsInited && Ready() && !Shown("RegisterPopup(Clone)") && Mode() == null, 30f, 2), "the hub never came");
		Engine.RunFor(0.5f, 2);
	}

	static void Logout(Example.Host host)
	{
		Func<bool> menu = () => SceneManagerIndex() == 1 && Shown("Online") && Ready();
		// (a hub refresh that resets the buttons while the finger is down drops the tap: the player taps again)
		for (int i = 0; i < 3 && !menu(); i++)
		{
			if (Shown("Logout") && Ready()) host.Tap("Logout");
			Engine.RunUntil(menu, 10f, 2);
		}
		Assert.True(menu(), "no menu after logout");
		host.Wait(1f);
	}

	/// <summary>Plays our turn in scene 11 until it leaves: taps on, guesses (right or wrong) when the pictures come,
	/// takes the photo, declines push, and stops at the hub or the triumph scene.</summary>
	void PlayTurn(Example.Host host, bool? guessRight)
	{
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 11 && Mode() != null, 20f, 2), "no coop scene" + Why());
		bool guessed = !guessRight.HasValue;
		Func<OnlineCoop, bool> toGuess = m => !guessed && (int)stepField.GetValue(m) == 4 && Shown("Riddle");
		for (int i = 0; i < 60; i++)
		{
			Engine.RunUntil(() => Mode() == null || Shown("Button - No thanks") || Taps(Mode()) || toGuess(Mode()), 20f, 2);
			OnlineCoop m = Mode();
			if (m == null) break;
			if (Shown("Button - No thanks")) { host.Wait(0.5f); host.Tap("Button - No thanks"); continue; }
			if (toGuess(m))
			{
				host.Wait(0.5f);
				int results = m.GetTeamStats()[Game.teamsTurnX].Count;
				host.Tap(m.picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect() == guessRight.Value).name);
				Assert.True(Engine.RunUntil(() => m.GetTeamStats()[Game.teamsTurnX].Count > results && m.GetTeamStats()[Game.teamsTurnX].Last() == guessRight.Value, 10f, 2), "the guess was not taken" + Why());
				guessed = true;
				continue;
			}
			host.Tap("Continue");
		}
		Assert.True(guessed, "no pictures to guess came" + Why());
		Assert.True(Engine.RunUntil(() => (SceneManagerIndex() == 9 && OnlineHub.hubIsInited && Ready()) || SceneManagerIndex() == 12, 30f, 2), "the turn never ended" + Why());
		host.Wait(1f);
	}

	static bool Taps(OnlineCoop m) { return (bool)interactableField.GetValue(m) || (bool)photoField.GetValue(m); }

	/// <summary>Opens our coop game with this friend from its row in the hub (the tap again while no curtain came: a hub
	/// refresh that rebuilt the rows, or a row whose game had not loaded yet, took the tap).</summary>
	void OpenRow(Example.Host host, string friend)
	{
		OnlineData od = UnityEngine.Object.FindObjectOfType<OnlineData>();
		for (int i = 0; i < 3 && od.activeCodedCurtain == null && SceneManagerIndex() == 9; i++)
		{
			Assert.True(Engine.RunUntil(() => Ready() && UnityEngine.Object.FindObjectsOfType<Interact_Online_Coop>().Any(c => c.ourTurnText.activeSelf), 10f, 2), "no coop row of our turn" + Why());	// (no CoopOf here: its login over HTTP would end the app's token)
			host.Tap("CoopRow(Clone)@" + friend);
			Engine.RunUntil(() => od.activeCodedCurtain != null || SceneManagerIndex() != 9, 5f, 2);
		}
	}

	/// <summary>The triumph / game over screen of scene 12: a tap opens the share screen, then one of its buttons.</summary>
	static void ShareAndTap(Example.Host host, string button)
	{
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 12 && Shown("GameOver"), 20f, 2), "no game over screen");
		host.Wait(4f);
		host.Touch(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
		Assert.True(Engine.RunUntil(() => Shown(button) && Ready(), 10f, 2), "no share screen");
		host.Wait(0.5f);
		host.Tap(button);
	}

	[Fact]
	public void ACoopGameIsPlayedFromCreationToItsEndBetweenTwoFriends()
	{
		string ann = User("ANN"), bob = User("BOB");
		Befriend(ann, "BOB", bob, "ANN");
		Example.Host host = Boot();

		// ANN starts a game with her friend BOB from the friends view and imitates the first picture
		Login(host, "ANN");
		host.Tap("NewCoop");
		Assert.True(Engine.RunUntil(() => Shown("SearchFriends") && Ready() && UnityEngine.Object.FindObjectOfType<Interact_Online_Friend>() != null, 5f, 2), "no friends view");
		host.Wait(0.5f);
		host.Tap("FriendRow(Clone)@BOB");
		PlayTurn(host, null);
		Assert.Contains("CreateCoopGame.php -> 200", Calls());
		Assert.Contains("UpdateCoop.php -> 200", Calls());
		Assert.Equal(9, SceneManagerIndex());
		Assert.Contains(";s;0;f;BOB;l;1;", CoopOf("ANN"));	// waiting for BOB

		// BOB opens it from his hub, sees ANN's photo, guesses right and imitates his own
		Logout(host);
		Login(host, "BOB");
		OpenRow(host, "ANN");
		PlayTurn(host, true);
		Assert.Equal(9, SceneManagerIndex());
		Assert.Contains(";s;0;f;ANN;l;2;", CoopOf("BOB"));

		// ANN sees BOB's right guess on her photo, then guesses wrong on his: the game is over; she asks for a revenge
		Logout(host);
		Login(host, "ANN");
		OpenRow(host, "BOB");
		PlayTurn(host, false);
		Assert.Contains("UpdateCoopGameFinished.php -> 200", Calls());
		ShareAndTap(host, "CoopRevenge");
		AtHub();
		Assert.Contains("AskForCoopRevenge.php -> 200", Calls());
		Assert.Contains(";s;-1;f;ANN;l;2;", CoopOf("BOB"));	// over: BOB sees the end on his turn

		// BOB sees ANN's wrong guess on his photo: over for him too; he ends the game and it is deleted
		Logout(host);
		Login(host, "BOB");
		OpenRow(host, "ANN");
		PlayTurn(host, null);
		int finished = Count("UpdateCoopGameFinished.php -> 200");
		ShareAndTap(host, "CoopEnd");
		AtHub();
		Assert.Contains("DeleteCoop.php -> 200", Calls());
		Assert.Equal(1, finished);
		Assert.Contains(";c;0;", CoopOf("BOB"));
		Assert.Contains(";c;0;", CoopOf("ANN"));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Interact_Online_Coop>());
		Assert.Empty(Engine.Errors);
	}

	/// <summary>BOB (by HTTP) starts a game with ANN and uploads his photo of triple 7 (the first picture is the right one).</summary>
	string FriendStarts(string bob)
	{
		Tuple<int, string> r = Post("CreateCoopGame", "postCoopFriendNick=ANN&postJWT=" + bob);
		Assert.Equal(200, r.Item1);
		string id = r.Item2.Substring(r.Item2.LastIndexOf(';') + 1);
		Assert.Equal(200, Post("UpdateCoop", "postJWT=" + bob + "&postCoopId=" + id + "&postCoopFriendNick=ANN&postTripleId=7&postCorrect=0&postPicBytes="
			+ Convert.ToBase64String(new Texture2D(8, 8).EncodeToPNG()) + "&postEmotion=-1&postCoopOurNr=0").Item1);
		return id;
	}

	/// <summary>BOB (by HTTP) starts a game with ANN and uploads; ANN opens it from her hub.</summary>
	Example.Host AnnOpensBobsGame(out string bob, out string id)
	{
		User("ANN");
		bob = User("BOB");
		id = FriendStarts(bob);
		Example.Host host = Boot();
		Login(host, "ANN");
		OpenRow(host, "BOB");
		return host;
	}

	/// <summary>A new start of the app on this device (the data kept on it stay), then online to the hub.</summary>
	Example.Host Restart()
	{
		Engine.Reset();
		typeof(TestEnv).GetMethod("RestoreStatics", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		Boot();
		Example.Host host = new Example.Host(hostOut) { FrameMs = 2 };
		host.Tap("Online");
		Assert.True(Engine.RunUntil(() => (SceneManagerIndex() == 9 && OnlineHub.hubIsInited && Ready()) || (Shown("Relogin") && Ready()), 30f, 2), "neither hub nor login");
		if (Shown("Relogin")) host.Tap("Relogin");
		AtHub();
		OnlineData od = UnityEngine.Object.FindObjectOfType<OnlineData>();
		Assert.True(Engine.RunUntil(() => od.activeCodedCurtain == null, 20f, 2), "the curtain stays over the hub " + od.activeCodedCurtain);
		return host;
	}

	/// <summary>ANN opens BOB's game and goes on until its pictures to guess take a tap.</summary>
	Example.Host AnnAtBobsRiddle(out string id)
	{
		string bob;
		Example.Host host = AnnOpensBobsGame(out bob, out id);
		Func<bool> riddleUp = () => Mode() != null && (int)stepField.GetValue(Mode()) == 4 && Shown("Riddle");
		for (int i = 0; i < 5 && !riddleUp(); i++)
			if (Engine.RunUntil(() => riddleUp() || (Mode() != null && Taps(Mode())), 20f, 2) && !riddleUp()) host.Tap("Continue");
		Assert.True(riddleUp(), "no pictures to guess" + Why());
		host.Wait(0.5f);
		return host;
	}

	[Fact]
	public void AGuessMadeBeforeTheAppWasClosedCountsWhenTheGameIsOpenedAgain()
	{
		string id;
		Example.Host host = AnnAtBobsRiddle(out id);
		GameObject wrong = Mode().picturesToChoose.First(p => !p.GetComponent<GuessPics>().IsCorrect());
		host.Tap(wrong.name);
		int wrongNr = PPS.GetInt(PPS.CoopTripleGuessed + id);	// the guess kept on the device for a resume
		Assert.NotEqual(0, wrongNr);	// picture 0 is the right one

		// closed before the result went up: opened again, the stored wrong guess ends the game without a new guess
		host = Restart();
		Assert.Equal(0, Count("UpdateCoopGameFinished.php -> 200"));
		OpenRow(host, "BOB");
		bool riddle = false;
		Func<bool> over = () => { riddle |= Shown("Riddle"); return SceneManagerIndex() == 12 && Shown("GameOver"); };
		for (int i = 0; i < 5 && !over(); i++)
			if (Engine.RunUntil(() => over() || (Mode() != null && Taps(Mode())), 20f, 2) && !over()) host.Tap("Continue");
		Assert.True(over(), "no game over " + SceneManagerIndex() + Why());
		Assert.False(riddle);
		Assert.Equal(1, Count("UpdateCoopGameFinished.php -> 200"));
		string game = Post("GetCoopGame", "postJWT=" + Value(Post("Relogin", "postFbId=dvbob").Item2, "jwtoken") + "&postCoopId=" + id).Item2;
		Assert.Contains(";g;" + wrongNr + ";", game);	// BOB's photo: the stored guess
		Assert.Contains(";s;-1;f;ANN;", CoopOf("BOB"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ARightGuessWhosePhotoFailedToUploadStillCountsWhenTheGameIsOpenedAgain()
	{
		string id;
		Example.Host host = AnnAtBobsRiddle(out id);
		host.Tap(Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect()).name);
		Assert.True(Engine.RunUntil(() => Mode().GetTeamStats()[Game.teamsTurnX].Count == 1, 10f, 2), "the guess was not taken" + Why());

		// the photo is taken while the server is down: its upload fails
		server.Stop();
		OnlineData od = UnityEngine.Object.FindObjectOfType<OnlineData>();
		for (int i = 0; i < 20 && od.GetCoopTripleUploadState() != OnlineData.UploadState.failed; i++)
		{
			Engine.RunUntil(() => od.GetCoopTripleUploadState() == OnlineData.UploadState.failed || Shown("Button - No thanks") || (Shown("RateNowButton") && Ready()) || Taps(Mode()), 20f, 2);
			if (Shown("Button - No thanks")) { host.Wait(0.5f); host.Tap("Button - No thanks"); }
			else if (Shown("RateNowButton")) host.Tap("RateNowButton");	// the push answer found no server either
			else if (od.GetCoopTripleUploadState() != OnlineData.UploadState.failed) host.Tap("Continue");
		}
		Assert.True(od.GetCoopTripleUploadState() == OnlineData.UploadState.failed, "the upload did not fail" + Why());

		// opened again after a new start: the right guess counts and the photo is taken again, without a new guess
		server.Start();
		host = Restart();
		OpenRow(host, "BOB");
		bool riddle = false;
		Func<bool> photo = () => { riddle |= Shown("Riddle"); return Mode() != null && (int)stepField.GetValue(Mode()) == 6; };
		for (int i = 0; i < 5 && !photo(); i++)
			if (Engine.RunUntil(() => photo() || (Mode() != null && Taps(Mode())), 20f, 2) && !photo()) host.Tap("Continue");
		Assert.True(photo(), "no photo to take" + Why());
		Assert.False(riddle);
		Assert.Equal(new[] { true }, Mode().GetTeamStats()[Game.teamsTurnX]);
	}

	[Fact]
	public void AfterTheFriendsWrongGuessARevengeStartsANewGameThatWeOpen()
	{
		string bob, id;
		Example.Host host = AnnOpensBobsGame(out bob, out id);
		PlayTurn(host, true);
		// BOB guesses wrong on ANN's photo: the game is over; he asks for a revenge
		int ours = int.Parse(Value(Post("GetCoopGame", "postJWT=" + bob + "&postCoopId=" + id).Item2.Split(new[] { ";t;" }, StringSplitOptions.None)[2].Insert(0, "t;"), "c"));
		Assert.Equal(200, Post("UpdateCoopGameFinished", "postJWT=" + bob + "&postCoopId=" + id + "&postCoopFriendNick=ANN&postCoopOurNr=0&postGuessed=" + (ours + 1) % 3 + "&postCorrect1=0").Item1);
		Assert.Equal(200, Post("AskForCoopRevenge", "postJWT=" + bob + "&postCoopId=" + id).Item1);

		// ANN sees his wrong guess, the game over, and takes the revenge: the game starts anew and she imitates first
		PPS.DeleteKeyPlain("ANNl4grb3");
		Logout(host);
		Login(host, "ANN");
		OpenRow(host, "BOB");
		PlayTurn(host, null);
		ShareAndTap(host, "CoopRevenge");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 11 && Mode() != null, 30f, 2), "no revenge game" + Why());
		Assert.Contains("ResetCoopForRevenge.php -> 200", Calls());
		PlayTurn(host, null);
		Assert.Equal(9, SceneManagerIndex());
		Assert.Contains(";c;1;i;" + id + ";s;1;f;ANN;l;1;", CoopOf("BOB"));	// BOB's turn in round 1
		Assert.StartsWith("u;ANN;", Post("GetCoopGame", "postJWT=" + Value(Post("Relogin", "postFbId=dvbob").Item2, "jwtoken") + "&postCoopId=" + id).Item2);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void WithoutPremiumANinthGameCannotBeStarted()
	{
		string ann = User("ANN"), cat = User("CAT");
		Befriend(ann, "CAT", cat, "ANN");
		for (int i = 0; i < 8; i++)
			Assert.Equal(200, Post("CreateCoopGame", "postCoopFriendNick=ANN&postJWT=" + User("P" + i + "X")).Item1);
		Example.Host host = Boot();
		Login(host, "ANN");
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Interact_Online_Coop>().Length == 8, 10f, 2), "not 8 games");
		host.Tap("NewCoop");
		Assert.True(Engine.RunUntil(() => Ready() && UnityEngine.Object.FindObjectOfType<Interact_Online_Friend>() != null, 5f, 2), "no friends view");
		host.Wait(0.5f);
		host.Tap("FriendRow(Clone)@CAT");
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<TextMesh>().Any(t => t.text.Contains("Unlock Premium")), 5f, 2), "no premium popup");
		host.Wait(2f);
		Assert.Equal(8, Count("CreateCoopGame.php -> 200"));
		Assert.Equal(9, SceneManagerIndex());
		Assert.Empty(Engine.Errors);
	}
}
