/*
 * Plays versus matches by taps through scene 4, the co-op scene and the end scene 2, and then
 * tests SessionClass's choice of triples directly. Next waits on the mode's private interactable
 * and photo flags before each tap, Turn chains one look, photo, guess and result, and StartMatch
 * boots and builds the teams. For the triple choice, a disabled Caller component holds the chosen
 * triple; Pick runs GetTriple as a coroutine until the triple arrives and maps it back to its
 * category. The render queue test of MakeInvisible stands on its own.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Versus mode through the host's scenes (4, co-op 7, triumph 2) and SessionClass's triple choice.</summary>
public class VersusTests : TestEnv
{
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo photoField = typeof(Game).GetField("waitForPhotoInput", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);

	static TeamModi_Versus Mode() { return Object.FindObjectOfType<TeamModi_Versus>(); }

	/// <summary>Waits until the mode takes a tap (the next step or the photo), then taps the screen beside the pictures.</summary>
	static void Next(Example.Host host)
	{
		// On a timeout the message lists the active clones and the engine errors, to show where
		// the match stopped.
		Assert.True(Engine.RunUntil(() => Mode() != null && ((bool)interactableField.GetValue(Mode()) || (bool)photoField.GetValue(Mode())), 30f, 2), "the mode never took a tap " + string.Join(",", Engine.AllObjects().Where(o => o.activeInHierarchy && o.name.Contains("Clone")).Select(o => o.name)) + string.Join(";", Engine.Errors));
		host.Tap("Continue");
	}

	/// <summary>One turn: look at the picture, imitate it (photo), the team guesses right or wrong, the result.</summary>
	static void Turn(Example.Host host, bool right)
	{
		// Four taps reach the guessing step: the look, the photo and the steps between them.
		for (int i = 0; i < 4; i++) Next(host);
		Assert.True(Engine.RunUntil(() => (int)stepField.GetValue(Mode()) == 5, 30f, 2), "the pictures to guess never came");
		// With right false this takes the first wrong picture.
		GameObject pick = Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect() == right);
		host.Tap(pick.name);
		Next(host);
	}

	Example.Host StartMatch(string button, int scene)
	{
		Example.Host host = Boot();
		host.Tap(button);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == scene && Mode() != null, 10f, 2), "scene " + SceneManagerIndex() + " " + string.Join("; ", Engine.Errors));
		// The first tap after the scene loads builds the teams.
		Next(host);	// the teams are built
		return host;
	}

	[Fact]
	public void AMatchIsPlayedToTheTriumphScreenWhichShowsTheWinnersScore()
	{
		Example.Host host = StartMatch("Versus", 4);
		// Traced with the teams taking turns from red: red right 1-0, blue wrong, red wrong, blue
		// right 1-1, red right 2-1.
		bool[] guesses = { true, false, false, true, true };
		int[][] points = { new[] { 1, 0 }, new[] { 1, 0 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { 2, 1 } };
		for (int i = 0; i < guesses.Length; i++)
		{
			Turn(host, guesses[i]);
			Assert.Equal(points[i], Game.teamPoints);
			Assert.Equal(4, SceneManagerIndex());	// 2 - 1 after the red team's turn: blue still has its turn
		}
		// Blue's wrong guess leaves 2-1, and the match ends on the triumph screen.
		Turn(host, false);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 2 && GameObject.Find("Score") != null, 10f, 2), "no triumph screen");
		Engine.RunFor(1f, 2);
		Assert.Equal("2 - 1", TextOf("Score"));
		Assert.Equal("Team Red", TextOf("WinnerTeam"));
		TriumphScreen tri = Object.FindObjectOfType<TriumphScreen>();
		// One photo for each of the six turns.
		Assert.Equal(6, tri.GetPicCountTaken());
		Assert.All(tri.GetAllTriples().SelectMany(t => t), t => Assert.True(t.mimicedPic.width > 2));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheAdCountReachesAnAdBetweenRounds()
	{
		List<string> log = new List<string>();
		// Gathers every log message; the finally block removes the listener so it does not outlive
		// the test.
		System.Action<string, string, LogType> listen = (m, st, t) => log.Add(m);
		Application.logMessageReceived += listen;
		try
		{
			Example.Host host = StartMatch("Versus", 4);
			Turn(host, true);	// ad points start at 35 and a turn adds 28: at 50 an ad shows, which takes 50 off
			Assert.True(Engine.RunUntil(() => log.Contains("The ad was successfully shown."), 10f, 2), "no ad");
			Turn(host, false);	// 13 + 28: the next turn comes without an ad
			Assert.True(Engine.RunUntil(() => (bool)interactableField.GetValue(Mode()), 30f, 2), "no next turn");
			// Over both turns the ad shows only once.
			Assert.Single(log, m => m == "The ad was successfully shown.");
			Assert.Null(GameObject.Find("PremiumPopup(Clone)"));
		}
		finally { Application.logMessageReceived -= listen; }
	}

	[Fact]
	public void OfflineTheAdCountReachesThePremiumPopup()
	{
		// The TestEnv constructor clears this again for the next test.
		System.Environment.SetEnvironmentVariable("GAME_NETWORK", "off");
		Example.Host host = StartMatch("Versus", 4);
		for (int i = 0; i < 4; i++) Next(host);
		Assert.True(Engine.RunUntil(() => (int)stepField.GetValue(Mode()) == 5, 30f, 2), "the pictures to guess never came");
		Assert.Null(GameObject.Find("PremiumPopup(Clone)"));
		// The first picture, right or wrong; only the round's ad points matter here.
		host.Tap(Mode().picturesToChoose[0].name);
		Next(host);	// the result; then the round adds its ad points, and offline the count shows the premium offer
		Assert.True(Engine.RunUntil(() => GameObject.Find("PremiumPopup(Clone)") != null, 10f, 2), "no premium popup");
		host.Tap("NoThanks");	// the match goes on
		// Either the next round's first step or a mode that takes taps shows the match went on.
		Assert.True(Engine.RunUntil(() => (int)stepField.GetValue(Mode()) == 1 || (bool)interactableField.GetValue(Mode()), 20f, 2), "the match did not go on");
	}

	[Fact]
	public void TheCoopVariantEndsOnTheFirstWrongGuessWithTheGameOverScreen()
	{
		Example.Host host = StartMatch("VersusCoop", Example.Scenes.VersusCoopScene);
		Assert.True(Mode().isTwoPlayer);
		Turn(host, true);
		// Two seconds after a right guess the co-op scene is still running.
		Engine.RunFor(2f, 2);
		Assert.Equal(Example.Scenes.VersusCoopScene, SceneManagerIndex());
		Turn(host, false);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 2 && GameObject.Find("GameOver") != null, 10f, 2), "no game over screen");
		Engine.RunFor(1f, 2);
		// The score is the one right guess made before the wrong one.
		Assert.Equal("1", TextOf("ScoreTwoPlayer"));
		Assert.Null(GameObject.Find("Triumph"));
		Assert.Empty(Engine.Errors);
	}

	// ---------------- SessionClass: the triple choice ----------------
	class Caller : Game { public TripleClass Triple { get { return triple; } } }

	/// <summary>
	/// Set by NewSession and read by Pick, Child and the session tests.
	/// </summary>
	Caller caller;
	SessionClass NewSession(params SessionClass.Session[] rounds)
	{
		Boot();
		GameObject g = new GameObject("Caller");
		caller = g.AddComponent<Caller>();
		// Disabled, so Unity calls none of its per-frame methods; it only holds the triple
		// SetTriple gives it.
		caller.enabled = false;
		SessionClass s = new GameObject("Session").AddComponent<SessionClass>();
		s.allRounds = rounds;
		return s;
	}
	static SessionClass.Session Round(CategoryClass.Difficulty[] d = null, CategoryClass.ThemeEnum[] t = null, CategoryClass.ChanceModifier[] c = null, CategoryClass.TriplePack[] p = null)
	{
		// A null argument becomes an empty array; Round() with all four empty is what the tests
		// use where any set may be chosen.
		return new SessionClass.Session { possibleDifficultiesThisRound = d ?? new CategoryClass.Difficulty[0], themesAllowed = t ?? new CategoryClass.ThemeEnum[0], possibleChances = c ?? new CategoryClass.ChanceModifier[0], chooseOnlyFromThisUpdates = p ?? new CategoryClass.TriplePack[0] };
	}
	CategoryClass Pick(SessionClass s, List<CategoryClass> cats, int round)
	{
		// The copy keeps every category for the udid lookup, since GetTriple takes the chosen one
		// out of cats.
		List<CategoryClass> all = new List<CategoryClass>(cats);
		caller.SetTriple(null);
		s.StartCoroutine(s.GetTriple(cats, round, caller, false));
		Assert.True(Engine.RunUntil(() => caller.Triple != null, 5f, 0));
		// Two more frames let the coroutine finish after it sets the triple.
		Engine.Step(); Engine.Step();
		return all.First(c => c.udid == caller.Triple.uid);
	}
	List<CategoryClass> Fresh(SessionClass s)
	{
		List<CategoryClass> cats = Example.Scenes.LoadCategories();
		// The probabilities are loaded into the list passed by ref before it is used.
		s.LoadProbabilites(ref cats);
		return cats;
	}

	[Fact]
	public void ARoundsRulesFilterTheSetsByDifficultyThemeChanceAndPack()
	{
		SessionClass s = NewSession(
			Round(new[] { CategoryClass.Difficulty.hard }),
			Round(null, new[] { CategoryClass.ThemeEnum.verySpecial }),
			Round(null, null, new[] { CategoryClass.ChanceModifier.rare }),
			Round(null, null, null, new[] { CategoryClass.TriplePack.version14_cats }),
			Round(new[] { CategoryClass.Difficulty.easy }, new[] { CategoryClass.ThemeEnum.themed }));
		// For each round, the set ids its rules allow; six picks per round must all land in them.
		int[][] allowed = { new[] { 2, 4, 5, 8 }, new[] { 5 }, new[] { 5 }, new[] { 6, 8 }, new[] { 6 } };
		for (int round = 0; round < allowed.Length; round++)
			for (int i = 0; i < 6; i++)
			{
				CategoryClass c = Pick(s, Fresh(s), round);
				Assert.Contains(c.udid, allowed[round]);
				// In the hard round the correct picture itself is hard.
				if (round == 0) Assert.Equal(CategoryClass.Difficulty.hard, c.difficulty[caller.Triple.correctTexture]);
			}
	}

	[Fact]
	public void EachShowCountsOnceAndTheLeastShownSetsAreChosenMostOften()
	{
		SessionClass s = NewSession(Round());
		CategoryClass first = Pick(s, Fresh(s), 0);
		Assert.Equal(1, PlayerPrefs.GetInt(SessionClass.TripleOccurencPrefix + first.udid));
		// One pick raises one set's count once, and nothing else moves.
		Assert.Equal(1, Example.Scenes.LoadCategories().Sum(c => PlayerPrefs.GetInt(SessionClass.TripleOccurencPrefix + c.udid)));

		int least = 0, middle = 0, most = 0;
		for (int i = 0; i < 200; i++)
		{
			foreach (CategoryClass c in Example.Scenes.LoadCategories())
				PlayerPrefs.SetInt(SessionClass.TripleOccurencPrefix + c.udid, c.udid == 1 ? 0 : c.udid == 2 ? 3 : 7);
			int udid = Pick(s, Fresh(s), 0).udid;
			if (udid == 1) least++; else if (udid == 2) middle++; else most++;
		}
		Assert.InRange(least, 150, 200);
		Assert.InRange(middle, 3, 40);
		Assert.InRange(most, 0, 20);
	}

	[Fact]
	public void WhenAllOfARoundsSetsAreStillLockedAnUnlockedSetIsChosen()
	{
		SessionClass s = NewSession(Round(new[] { CategoryClass.Difficulty.hard }));
		// Locking the four hard sets to the first level cap leaves no hard set unlocked, so the
		// pick falls outside them.
		Object.FindObjectOfType<UserProfile>().userLevelCaps[0].isPic.categories = new List<int> { 2, 4, 5, 8 };	// the hard sets come with the first level
		Assert.DoesNotContain(Pick(s, Fresh(s), 0).udid, new[] { 2, 4, 5, 8 });
	}

	[Fact]
	public void AnUpdateSessionIsChosenOnceAndThenTheSessionsThatStillCount()
	{
		NewSession();
		// Two update sessions exist; version 14 is the newest, and version 13 is never chosen in
		// this test.
		SessionClass normal = Child("Normal", false, 0), update = Child("Update", true, 14), older = Child("Older", true, 13);
		MethodInfo choose = typeof(Game).GetMethod("ChooseSession", BindingFlags.Instance | BindingFlags.NonPublic);
		FieldInfo chosen = typeof(Game).GetField("thisSessions", BindingFlags.Instance | BindingFlags.NonPublic);
		choose.Invoke(caller, null);
		// The first call picks the newest update session; the next twelve all pick the normal one.
		Assert.Same(update, chosen.GetValue(caller));	// the newest update session once, then its count is reached
		for (int i = 0; i < 12; i++)
		{
			choose.Invoke(caller, null);
			Assert.Same(normal, chosen.GetValue(caller));
		}
	}
	SessionClass Child(string name, bool update, int version)
	{
		SessionClass s = new GameObject(name).AddComponent<SessionClass>();
		s.transform.parent = caller.transform;
		s.probability = 100;
		s.justShowCertainRoundsAfterUpdate = update;
		s.updateProbability = 50;
		s.versionNr = version;
		// Only version 14 is tagged with its update; every other version counts as release.
		s.sessionUpdate = version == 14 ? SessionClass.SessionUpdates.version14_cats : SessionClass.SessionUpdates.release;
		return s;
	}

	[Fact]
	public void MaterialsTakenAgainAfterAChangeGetTheHidingRenderQueues()
	{
		MakeInvisible mi = new GameObject("Webcam").AddComponent<MakeInvisible>();	// awake, its materials not set yet
		mi.matToHide = new Material((Shader)null);
		mi.hideMat = new Material((Shader)null);
		mi.reconnectMatToHideOnChange = new GameObject("Face").AddComponent<MeshRenderer>();
		mi.reconnectHideMatOnChange = new GameObject("Mask").AddComponent<MeshRenderer>();
		Material face = mi.reconnectMatToHideOnChange.sharedMaterial = new Material((Shader)null);
		Material mask = mi.reconnectHideMatOnChange.sharedMaterial = new Material((Shader)null);
		// MaterialChanged takes the renderers' current materials and gives them the hiding render
		// queues.
		mi.MaterialChanged();
		Assert.Equal(MakeInvisible.QueueAfterRegGeometry, face.renderQueue);
		Assert.Equal(MakeInvisible.OffsetForMaskObject, mask.renderQueue);
	}

	[Fact]
	public void NoSetIsChosenTwiceInAMatch()
	{
		SessionClass s = NewSession(Round(new[] { CategoryClass.Difficulty.easy }), Round());
		List<CategoryClass> cats = Fresh(s);
		List<int> chosen = new List<int>();
		// The same list is passed every time, so each chosen set is removed from it.
		for (int round = 0; round < 8; round++) chosen.Add(Pick(s, cats, round).udid);
		Assert.Equal(8, chosen.Distinct().Count());
		// Eight sets left the list, one per round.
		Assert.Equal(Example.Scenes.LoadCategories().Count - 8, cats.Count);
	}
}
