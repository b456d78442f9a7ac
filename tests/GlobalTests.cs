using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Online Global mode (scene 10) through the host's scenes against the game server stand-in: each user is a phone of
/// its own (a fresh app with its own data and device id); strangers' photos that the job only reads are put on the server
/// by direct calls.</summary>
public class GlobalTests : OnlineTestEnv
{
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo photoField = typeof(Game).GetField("waitForPhotoInput", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo teamStatsField = typeof(Game).GetField("teamStats", BindingFlags.Instance | BindingFlags.NonPublic);

	Phone phone;

	/// <summary>Another phone: a fresh start of the app with its own data path and device id.</summary>
	sealed class Phone : TestEnv
	{
		public Phone(string device, string copyDataFrom)
		{
			Environment.SetEnvironmentVariable("GAME_DEVICE_ID", device);
			if (copyDataFrom != null)
				foreach (string f in Directory.GetFiles(copyDataFrom)) File.Copy(f, Path.Combine(dataPath, Path.GetFileName(f)), true);
		}
		public string Data { get { return dataPath; } }
		public Example.Host Start() { return Boot(); }
	}

	public GlobalTests()
	{
		server.Start();
	}

	public override void Dispose()
	{
		if (phone != null) phone.Dispose();
		base.Dispose();
	}


	// ---------------- the players ----------------

	/// <summary>Switches to a phone (a fresh app; with <c>sameDataAs</c> the app restarts on that phone's data) and boots to the menu.</summary>
	Example.Host SwitchTo(string device, Phone sameDataAs = null)
	{
		Phone old = phone;
		phone = new Phone(device, sameDataAs != null ? sameDataAs.Data : null);
		if (old != null) old.Dispose();	// before the boot: a Dispose resets the engine
		if (sameDataAs != null && sameDataAs != old) sameDataAs.Dispose();
		return phone.Start();
	}

	static bool Shown(string name) { return GameObject.Find(name) != null; }

	static void HubReady(string why)
	{
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 9 && OnlineHub.hubIsInited && Shown("Global") && InteractableElement.IsInteractionAllowed(), 40f, 2), why + ": " + string.Join("; ", Engine.Errors));
	}

	/// <summary>From the menu: online, register by device with this nickname, the hub.</summary>
	static void Register(Example.Host host, string nick)
	{
		OpenNickPage(host, nick);
		host.Tap("ChooseNick");
		HubReady("the hub never came");
	}

	static OnlineModi Mode() { return UnityEngine.Object.FindObjectOfType<OnlineModi>(); }
	static int Step() { return (int)stepField.GetValue(Mode()); }
	static OnlineData Od() { return UnityEngine.Object.FindObjectOfType<OnlineData>(); }

	/// <summary>Waits until the mode takes a tap (the next step or the photo) and taps beside the pictures.</summary>
	static void Next(Example.Host host)
	{
		Assert.True(Engine.RunUntil(() => Mode() != null && ((bool)interactableField.GetValue(Mode()) || (bool)photoField.GetValue(Mode())) && !Shown("GenericPopup"), 30f, 2),
			"the mode never took a tap " + string.Join("; ", Engine.Errors));
		host.Tap("Continue");
	}

	/// <summary>From the hub: global, then the own photo of a new round: the picture, the photo, keep it, no push; the upload.</summary>
	static void PlayAndUpload(Example.Host host)
	{
		host.Tap("Global");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.GlobalScene && Mode() != null, 10f, 2), "no global scene");
		Next(host);	// the start page
		Assert.True(Engine.RunUntil(() => Step() == 5, 30f, 2), "the picture to imitate never came " + string.Join("; ", Engine.Errors));
		Next(host);	// the lens opens
		Next(host);	// the photo
		Assert.True(Engine.RunUntil(() => Shown("KeepPhoto") && !GameObject.Find("OkOrRetake").GetComponent<Animation>().isPlaying && InteractableElement.IsInteractionAllowed(), 30f, 2), "no keep-or-retake");
		host.Wait(0.5f);	// OkOrRetake calls SetInteraction a frame after its clip ends, and that drops a press begun before it
		host.Tap("KeepPhoto");
		Assert.True(Engine.RunUntil(() => !Shown("KeepPhoto"), 10f, 2), "the photo was not kept");
		if (Engine.RunUntil(() => Shown("Button - No thanks"), 5f, 2)) host.Tap("Button - No thanks");
	}

	/// <summary>Waits for the three pictures of a stranger's photo (the photo of the next stranger in the list, not the one
	/// just reported); the stranger's nickname.</summary>
	static string RiddleShown()
	{
		Assert.True(Engine.RunUntil(() => Mode() != null && Step() == 6 && Shown("Report") && InteractableElement.IsInteractionAllowed()
			&& Od().GetGlobalStrangerTriple() != null && Mode().webcamMeshRenderer.sharedMaterial.mainTexture == Od().GetGlobalStrangerTriple().otherPeoplesPic, 40f, 2),
			"no stranger's photo to guess " + string.Join("; ", Engine.Errors));
		return Od().GetGlobalStrangerTriple().strangerNick;
	}

	static void Guess(Example.Host host, bool right)
	{
		GameObject pick = Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect() == right);
		host.Tap(pick.name);
		Assert.True(Engine.RunUntil(() => Shown("OpenEmotions") && (bool)interactableField.GetValue(Mode()), 20f, 2), "no emotions after the guess");
	}

	/// <summary>Taps through the level-up's stages (each waits for a touch; a touch during an animation would also go on with the round).</summary>
	static void ThroughLevelUp(Example.Host host)
	{
		Animation levelUp = GameObject.Find("LevelUp").GetComponent<Animation>();
		for (int i = 0; i < 10 && Engine.RunUntil(() => !Shown("LevelUp") || !levelUp.isPlaying, 10f, 2) && Shown("LevelUp"); i++)
			host.Tap("Continue");
		Assert.False(Shown("LevelUp"), "the level-up never ended");
	}

	static void DismissPopupsUntil(Example.Host host, Func<bool> done, string why)
	{
		for (int i = 0; i < 10; i++)
		{
			Assert.True(Engine.RunUntil(() => done() || (Shown("RateNowButton") && InteractableElement.IsInteractionAllowed()), 30f, 2), why + " " + string.Join("; ", Engine.Errors));
			if (done()) return;
			host.Tap("RateNowButton");
		}
		Assert.True(done(), why);
	}

	// ---------------- strangers on the server (direct calls) ----------------


	string Post(string endpoint, string body, out HttpStatusCode code)
	{
		HttpResponseMessage r = http.PostAsync(server.BaseUrl + endpoint + ".php", new StringContent(body)).Result;
		code = r.StatusCode;
		return r.Content.ReadAsStringAsync().Result;
	}

	string Value(string reply, string key)
	{
		string[] p = reply.Split(';');
		for (int i = 0; i + 1 < p.Length; i += 2) if (p[i] == key) return p[i + 1];
		return null;
	}

	/// <summary>Registers a stranger by device and returns its token.</summary>
	string Stranger(string nick)
	{
		HttpStatusCode code;
		string reply = Post("RegisterUser", "postNickname=" + nick + "&postFbId=dv" + nick, out code);
		Assert.Equal(HttpStatusCode.OK, code);
		return Value(reply, "jwtoken");
	}

	static readonly int photoTriple = Example.Scenes.LoadCategories().First(c => c.pics.All(p => !p.isText)).udid;

	/// <summary>Uploads a photo for the holder of this token (the right picture is the second); the photo's id.</summary>
	string UploadPhoto(string token)
	{
		Texture2D t = new Texture2D(16, 16);
		t.SetPixels32(Enumerable.Repeat(new Color32(200, 90, 40, 255), 256).ToArray());
		HttpStatusCode code;
		string reply = Post("CreateGlobal", "postJWT=" + token + "&postCorrect=1&postTripleId=" + photoTriple + "&postPicBytes=" + Convert.ToBase64String(t.EncodeToJPG()), out code);
		Assert.Equal(HttpStatusCode.OK, code);
		return Value(reply, "q");
	}

	void ReportPhoto(string token, string owner, string photo)
	{
		HttpStatusCode code;
		Post("Report", "postJWT=" + token + "&postReportUser=" + owner + "&postGlobalUID=" + photo, out code);
		Assert.Equal(HttpStatusCode.OK, code);
	}

	/// <summary>The first guess on the photo of this token's holder (-1: none yet).</summary>
	int FirstGuessOn(string token)
	{
		HttpStatusCode code;
		string reply = Post("GetGlobalState", "postJWT=" + token, out code);
		Assert.Equal(HttpStatusCode.OK, code);
		return int.Parse(Value(reply, "z"));
	}

	// ---------------- the job ----------------

	[Fact]
	public void TwoUsersARoundFromUploadToGuessEmotionReportAndTheReplayWithTheShareScreen()
	{
		// A plays first: uploads a photo; nobody else has one yet, so after the popups A is back in the hub.
		Example.Host host = SwitchTo("deva");
		Register(host, "alpha");
		PlayAndUpload(host);
		DismissPopupsUntil(host, () => SceneManagerIndex() == 9 && OnlineHub.hubIsInited, "A never came back to the hub");
		Assert.Contains("CreateGlobal.php -> 200", Calls());
		Phone a = phone;
		phone = null;

		// Two strangers' photos come after A's.
		UploadPhoto(Stranger("stranger1"));
		UploadPhoto(Stranger("stranger2"));

		// B: uploads its own, then the three photos it got back: the first and A's guessed right, each with an emotion
		// (the first guess of a round, and the one after a report, are where the emotion panel first comes up), one reported.
		host = SwitchTo("devb");
		Register(host, "bravo");
		PlayAndUpload(host);
		int emotions = 0;
		for (int i = 0; i < 3; i++)
		{
			if (RiddleShown() == "stranger1")
			{
				// asked, then not reported: the popup goes and the report button comes back
				host.Tap("Report");
				Assert.True(Engine.RunUntil(() => Shown("ReportNo") && InteractableElement.IsInteractionAllowed(), 10f, 2), "no report popup");
				host.Tap("ReportNo");
				Assert.True(Engine.RunUntil(() => !Shown("ReportPopup") && Shown("Report") && InteractableElement.IsInteractionAllowed(), 10f, 2), "the report popup stayed");
				host.Tap("Report");
				Assert.True(Engine.RunUntil(() => Shown("ReportYes") && InteractableElement.IsInteractionAllowed(), 10f, 2), "no report popup");
				host.Tap("ReportYes");
				Assert.True(Engine.RunUntil(() => Calls().Contains("Report.php -> 200") && !Shown("ReportPopup"), 20f, 2), "no report sent or the popup stayed");
				continue;
			}
			Guess(host, true);
			host.Tap("OpenEmotions");
			host.Tap("Emotion2");
			emotions++;
			Assert.True(Engine.RunUntil(() => Calls().Count(c => c == "PostEmotion.php -> 200") == emotions, 10f, 2), "no emotion sent on photo " + (i + 1));
			if (i < 2) Next(host);
		}
		Next(host);	// the run of three ends: nobody guessed B's photo yet, so back to the hub
		HubReady("B never came back to the hub");
		Assert.Empty(Engine.Errors);
		Assert.Equal(1, Calls().Count(c => c == "Report.php -> 200"));
		Assert.Contains("UpdateGlobalState.php -> 200", Calls());

		// A comes back: the replay of B's right guess on A's photo, with B's emotion, then the share screen.
		host = SwitchTo("deva", a);
		host.Tap("Online");
		HubReady("A's hub never came");
		host.Tap("Global");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.GlobalScene && Mode() != null, 10f, 2), "no global scene");
		Next(host);	// the start page: the replay
		Assert.True(Engine.RunUntil(() => Mode() != null && Step() == 8 && (bool)interactableField.GetValue(Mode()), 30f, 2), "no replay " + string.Join("; ", Engine.Errors));
		Assert.True(Shown("GlobalSummary"));
		Assert.True(((System.Collections.Generic.List<bool>[])teamStatsField.GetValue(Mode()))[0][0], "the replay shows a wrong guess");
		Assert.NotNull(GameObject.Find("ReceivedEmotion2(Clone)"));
		Assert.True(((Texture2D)Mode().ourMimicedPicForResult.sharedMaterial.mainTexture).width > 16, "A's photo is not in the replay");
		host.Tap("PauseButton");	// hidden during the replay and shown again: it opens the pause menu
		Assert.True(Engine.RunUntil(() => Interact_ScriptThing.isPaused && Shown("Resume"), 5f, 2), "the pause button took no tap");
		host.Tap("Resume");
		Next(host);
		Assert.True(Engine.RunUntil(() => Shown("GlobalShare") && Shown("GlobalGoOn") && Shown("GlobalLayoutPhoto1"), 10f, 2), "no share screen");
		Assert.Same(Mode().ourMimicedPicForResult.sharedMaterial.mainTexture, GameObject.Find("GlobalLayoutPhoto1").GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
		Assert.Empty(Engine.Errors);
	}

	// ---------------- the rules ----------------

	/// <summary>45 XP on the server for the holder of this token (who has a photo up), which the hub hands to the app: right
	/// guesses on nine of the strangers' photos handed out to it, a wrong one on a tenth (none is left to guess).</summary>
	void Give45Xp(string token)
	{
		HttpStatusCode code;
		string[] handedOut = Post("GetGlobalTriple", "postJWT=" + token + "&postGlobalTriplesWeWant=10", out code).Split(';');
		string form = "postJWT=" + token;
		int n = 0;
		for (int i = 0; i + 1 < handedOut.Length; i++)
			if (handedOut[i] == "oid")
			{
				n++;
				form += "&postTripleId" + n + "=" + handedOut[i + 1] + "&postGuessed" + n + "=1&postCorrect" + n + "=" + (n <= 9 ? 1 : 0);
			}
		Assert.True(n >= 9, "fewer than nine photos to guess");
		Post("UpdateGlobalState", form, out code);
		Assert.Equal(HttpStatusCode.OK, code);
	}

	[Fact]
	public void ARightGuessThatReachesTheLevelCapShowsTheLevelUpAndTheRoundGoesOn()
	{
		// A user with 45 XP whose photo a stranger guessed right: the 10 XP come with the replay of that guess, once.
		Example.Host host = SwitchTo("devv");
		Register(host, "victor");
		PlayAndUpload(host);	// the photo to replay; nobody else has one yet, so back to the hub
		DismissPopupsUntil(host, () => SceneManagerIndex() == 9 && OnlineHub.hubIsInited, "never back to the hub");
		string token = JWT.JsonWebToken.GetAuth();
		HttpStatusCode code;
		string own = Value(Post("CheckUser", "postJWT=" + token, out code), "q");
		for (int i = 1; i <= 9; i++) UploadPhoto(Stranger("stranger" + i));
		Give45Xp(token);
		string guesser = Stranger("stranger10");
		UploadPhoto(guesser);
		string[] handedOut = Post("GetGlobalTriple", "postJWT=" + guesser + "&postGlobalTriplesWeWant=10", out code).Split(';');
		string right = handedOut[Array.IndexOf(handedOut, "c", Array.IndexOf(handedOut, own)) + 1];	// the picture victor imitated
		Post("UpdateGlobalState", "postJWT=" + guesser + "&postTripleId1=" + own + "&postGuessed1=" + right + "&postCorrect1=1", out code);
		Assert.Equal(HttpStatusCode.OK, code);

		host = SwitchTo("devv", phone);
		host.Tap("Online");
		HubReady("no hub");
		UserProfile user = Od().GetUserScript();
		Assert.Equal(45, user.GetUserXP());
		Assert.Equal(0, user.GetUserLevel());
		UserProfile.phpGlobalTripleInRow = 1;	// one guess ends the run
		host.Tap("Global");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.GlobalScene && Mode() != null, 10f, 2), "no global scene");
		Next(host);	// the start page: the replay
		Assert.True(Engine.RunUntil(() => Shown("LevelUp"), 30f, 2), "no level-up at the replay " + string.Join("; ", Engine.Errors));
		Assert.Equal(1, user.GetUserLevel());
		Assert.Equal(55, user.GetUserXP());
		ThroughLevelUp(host);
		Assert.True(Engine.RunUntil(() => Step() == 8 && (bool)interactableField.GetValue(Mode()), 30f, 2), "the replay never ended " + string.Join("; ", Engine.Errors));
		Assert.Empty(Engine.Errors);
		UploadPhoto(JWT.JsonWebToken.GetAuth());	// the next round's photo: from then on the server counts the replay's 10 XP too
		host = SwitchTo("devv", phone);
		host.Tap("Online");
		HubReady("no hub after the replay");
		Assert.Equal(1, Od().GetUserScript().GetUserLevel());
		Assert.Equal(55, Od().GetUserScript().GetUserXP());

		// Another user with 45 XP guesses a stranger's photo right.
		host = SwitchTo("devu");
		Register(host, "uniform");
		token = JWT.JsonWebToken.GetAuth();
		own = UploadPhoto(token);
		Give45Xp(token);
		string last = Stranger("stranger11");
		UploadPhoto(last);	// the photo to guess
		Post("UpdateGlobalState", "postJWT=" + last + "&postTripleId1=" + own + "&postGuessed1=0&postCorrect1=0", out code);	// our photo is guessed (wrong): the mode may start

		host = SwitchTo("devu", phone);
		host.Tap("Online");
		HubReady("no hub");
		user = Od().GetUserScript();
		Assert.Equal(45, user.GetUserXP());
		Assert.Equal(0, user.GetUserLevel());
		UserProfile.phpGlobalTripleInRow = 1;	// one guess ends the run
		PlayAndUpload(host);
		Assert.Equal("stranger11", RiddleShown());
		host.Tap(Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect()).name);
		Assert.True(Engine.RunUntil(() => Shown("LevelUp"), 20f, 2), "no level-up " + string.Join("; ", Engine.Errors));
		Assert.Equal(1, user.GetUserLevel());
		Assert.Equal(50, user.GetUserXP());
		ThroughLevelUp(host);
		Assert.True(Engine.RunUntil(() => Shown("OpenEmotions") && (bool)interactableField.GetValue(Mode()), 20f, 2), "no emotions after the level-up");
		Next(host);	// the run ends: back to the hub
		HubReady("no hub after the run");
		Assert.Equal(1, user.GetUserLevel());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AWrongGuessScoresNothingAndTheStrangerLearnsTheWrongPicture()
	{
		string stranger = Stranger("stranger1");
		UploadPhoto(stranger);
		Example.Host host = SwitchTo("devw");
		Register(host, "whisky");
		UserProfile.phpGlobalTripleInRow = 1;	// the server's "guesses in a row" setting (the stand-in sends none): one guess ends the run
		PlayAndUpload(host);
		RiddleShown();
		Guess(host, false);
		Assert.Equal(new[] { false }, ((System.Collections.Generic.List<bool>[])teamStatsField.GetValue(Mode()))[0]);
		Assert.Equal(0, Game.teamPoints[0]);
		Next(host);	// the run ends: the guess goes up, nobody guessed our photo yet, so back to the hub
		HubReady("no hub after the run");
		int guessed = FirstGuessOn(stranger);
		Assert.InRange(guessed, 0, 2);
		Assert.NotEqual(1, guessed);
	}

	[Fact]
	public void WithNoStrangersPhotoToGuessTheModeGoesBackToTheHub()
	{
		Example.Host host = SwitchTo("devn");
		Register(host, "november");
		PlayAndUpload(host);
		DismissPopupsUntil(host, () => SceneManagerIndex() == 9 && OnlineHub.hubIsInited, "never back to the hub");
		Assert.Equal(2, Calls().Count(c => c == "GetGlobalTriple.php -> 200"));	// the load and its one retry
		Assert.True(Engine.RunUntil(() => Mode() == null, 5f, 2), "the mode is still there");
	}

	[Fact]
	public void AReportedUserUploadsThroughCreateAnotherGlobal()
	{
		Example.Host host = SwitchTo("devr");
		Register(host, "romeo");
		string photo = UploadPhoto(JWT.JsonWebToken.GetAuth());	// an earlier photo of romeo, reported once, guessed once
		ReportPhoto(Stranger("stranger1"), "ROMEO", photo);
		string guesser = Stranger("stranger2");
		UploadPhoto(guesser);
		HttpStatusCode code;
		Post("UpdateGlobalState", "postJWT=" + guesser + "&postTripleId1=" + photo + "&postGuessed1=1&postCorrect1=1", out code);
		Assert.Equal(HttpStatusCode.OK, code);

		host = SwitchTo("devr", phone);	// romeo's app starts again and reads its user record
		host.Tap("Online");
		HubReady("no hub");
		PlayAndUpload(host);
		Assert.True(Engine.RunUntil(() => Calls().Contains("CreateAnotherGlobal.php -> 200"), 10f, 2), "no upload as a reported user");
		Assert.Equal(2, Calls().Count(c => c == "CreateGlobal.php -> 200"));	// only the direct ones
	}

	[Fact]
	public void OverTheReportLimitAReportIsNotSentAndTheRoundGoesOn()
	{
		string[] strangers = { Stranger("stranger1"), Stranger("stranger2"), Stranger("stranger3") };
		string[] photos = strangers.Select(UploadPhoto).ToArray();
		Example.Host host = SwitchTo("devl");
		Register(host, "lima");
		string token = JWT.JsonWebToken.GetAuth();
		ReportPhoto(token, "stranger1", photos[0]);	// two reports already: the limit below level 3
		ReportPhoto(token, "stranger2", photos[1]);

		host = SwitchTo("devl", phone);
		host.Tap("Online");
		HubReady("no hub");
		Assert.Equal(0, Od().GetUserScript().GetUserLevel());
		PlayAndUpload(host);
		Assert.Equal("stranger3", RiddleShown());
		host.Tap("Report");
		Assert.True(Engine.RunUntil(() => Shown("ReportYes") && InteractableElement.IsInteractionAllowed(), 10f, 2), "no report popup");
		host.Tap("ReportYes");
		// The round goes on as after a report (counted wrong) but without Report.php: the next photo to guess comes.
		Assert.True(Engine.RunUntil(() => Step() == 2, 20f, 2), "the round stopped");
		Assert.Equal("stranger3", RiddleShown());	// not reported, so the server hands it out again
		Assert.Equal(new[] { false }, ((System.Collections.Generic.List<bool>[])teamStatsField.GetValue(Mode()))[0]);
		Assert.Equal(2, Calls().Count(c => c == "Report.php -> 200"));
	}

	[Fact]
	public void ARefusedTokenOnTheCheckOfTheOwnPhotoKeepsTheServersAnswerOfTheRetry()
	{
		Example.Host host = SwitchTo("devs");
		Register(host, "sierra");
		UploadPhoto(JWT.JsonWebToken.GetAuth());	// nobody guessed it yet: the check answers -1
		int checks = Calls().Count(c => c == "CheckUser.php -> 200");

		host = SwitchTo("devs", phone);	// the app starts again: the user record starts the check of the own photo
		Vector3 online = Camera.main.WorldToScreenPoint(GameObject.Find("Online").transform.position);	// a tap, then only until the user check
		Input.QueueTouches(new Touch { fingerId = 0, position = online, phase = TouchPhase.Began });
		Input.QueueTouches(new Touch { fingerId = 0, position = online, phase = TouchPhase.Ended });
		Assert.True(Engine.RunUntil(() => Calls().Count(c => c == "CheckUser.php -> 200") > checks, 20f, 2), "no user check");
		JWT.JsonWebToken.SaveJWT("stale");
		Assert.True(Engine.RunUntil(() => Calls().Contains("VerifyGlobalState.php -> 200"), 20f, 2), "no check of the own photo: " + string.Join(", ", Calls()));
		Engine.RunFor(1f, 2);
		Assert.Contains("VerifyGlobalState.php -> 401", Calls());
		Assert.Equal(-1, Od().GetUserScript().globalGameLatestResult);
	}
}
