using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Burst mode through the host's scenes (5, co-op end 8, triumph 2, draw 3).</summary>
public class BurstTests : TestEnv
{
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo riddleField = typeof(Game).GetField("riddleMode", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo pressedField = typeof(GuessPics).GetField("pressed", BindingFlags.Instance | BindingFlags.NonPublic);

	static TeamModi_Burst Mode() { return Object.FindObjectOfType<TeamModi_Burst>(); }

	/// <summary>Waits until the mode takes a tap, then taps the screen beside the pictures.</summary>
	static void Next(Example.Host host)
	{
		Assert.True(Engine.RunUntil(() => Mode() != null && (bool)interactableField.GetValue(Mode()), 30f, 2), "the mode never took a tap " + string.Join(";", Engine.Errors));
		host.Tap("Continue");
	}

	/// <summary>Waits for the next riddle (its pictures in place and open to a tap), taps the right or a wrong picture, then the tap that goes on.</summary>
	static void Guess(Example.Host host, bool right)
	{
		Animation riddleIn = Mode().showRiddleIN_AnimationOrders[0].animation;
		Assert.True(Engine.RunUntil(() => (int)stepField.GetValue(Mode()) == 5 && (bool)riddleField.GetValue(Mode()) && !riddleIn.isPlaying
			&& Mode().picturesToChoose.All(p => !(bool)pressedField.GetValue(p.GetComponent<GuessPics>())), 30f, 2), "no riddle to guess " + string.Join(";", Engine.Errors));
		Engine.RunFor(0.2f, 2);	// the in-animation's end opens the pictures again: a finger down before it would count twice
		host.Tap(Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect() == right).name);
		Next(host);
	}

	/// <summary>A team's turn: the guide, the five shots, the five riddles.</summary>
	static void Turn(Example.Host host, params bool[] guesses)
	{
		for (int i = 0; i < 3; i++) Next(host);
		foreach (bool right in guesses) Guess(host, right);
	}

	Example.Host StartMatch(string button)
	{
		Example.Host host = Boot();
		host.Tap(button);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.BurstScene && Mode() != null, 10f, 2), "scene " + SceneManagerIndex() + " " + string.Join("; ", Engine.Errors));
		Next(host);	// the teams are built; the first team's five triples load
		return host;
	}

	[Fact]
	public void AMatchIsPlayedToTheTriumphScreenAndStoresBurstAsTheRevengeScene()
	{
		PPS.SaveValue(PPS.IsBurstCoop, 2);	// as a co-op game left it that never reached the share screen
		Example.Host host = StartMatch("Burst");
		Assert.Equal(0, PPS.GetInt(PPS.IsBurstCoop));	// the team game's revenge stays a team game
		Turn(host, true, false, true, true, false);
		Assert.True(Engine.RunUntil(() => (int)stepField.GetValue(Mode()) == 6 && (bool)interactableField.GetValue(Mode()), 10f, 2), "no result screen");
		Assert.Equal("3", TextOf("PointsRed"));
		Assert.True(GameObject.Find("ResultRed2Wrong").GetComponent<MeshRenderer>().enabled);
		Assert.False(GameObject.Find("ResultRed3Wrong").GetComponent<MeshRenderer>().enabled);
		Assert.Equal(Example.Scenes.BurstScene, SceneManagerIndex());
		Next(host);	// the other team's turn; its triples load
		Turn(host, false, true, false, false, true);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 2 && GameObject.Find("Score") != null, 10f, 2), "no triumph screen " + string.Join(";", Engine.Errors));
		Engine.RunFor(1f, 2);
		Assert.Equal("3 - 2", TextOf("Score"));
		Assert.Equal("Team Red", TextOf("WinnerTeam"));
		TriumphScreen tri = Object.FindObjectOfType<TriumphScreen>();
		Assert.Equal(10, tri.GetPicCountTaken());
		Assert.All(tri.GetAllTriples().SelectMany(t => t), t => Assert.True(t.mimicedPic.width > 2));
		Assert.Equal(10, tri.GetAllTriples().SelectMany(t => t).Select(t => t.uid).Distinct().Count());
		Assert.Equal(Example.Scenes.BurstScene, PPS.GetInt(PPS.RevengeSceneOverwrite));
		Assert.Null(Mode());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheCoopVariantEndsOnTheFirstWrongGuessWithTheGameOverScene()
	{
		Example.Host host = StartMatch("BurstCoop");
		Assert.Equal(2, PPS.GetInt(PPS.IsBurstCoop));	// co-op for this run; the share screen's revenge makes it 1 again
		Assert.Null(GameObject.Find("ExplanationText"));
		Turn(host, true, true, false);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.BurstCoopEndScene && GameObject.Find("GameOver") != null, 10f, 2), "no game over scene " + string.Join(";", Engine.Errors));
		Engine.RunFor(1f, 2);
		Assert.Equal("2", TextOf("ScoreTwoPlayer"));
		Assert.Null(GameObject.Find("Triumph"));
		Assert.Equal(Example.Scenes.BurstScene, PPS.GetInt(PPS.RevengeSceneOverwrite));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATieGoesToTheDrawScene()
	{
		Example.Host host = StartMatch("Burst");
		Turn(host, true, true, false, false, false);
		Next(host);
		Turn(host, false, false, true, false, true);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 3 && GameObject.Find("Score") != null, 10f, 2), "no draw scene, scene " + SceneManagerIndex());
		Engine.RunFor(1f, 2);
		Assert.Equal("2 - 2", TextOf("Score"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ACoopTieAboveThreeEachGoesToTheCoopSceneTriumph()
	{
		Example.Host host = StartMatch("BurstCoop");
		Turn(host, true, true, true, true, true);
		Next(host);
		Assert.Equal("Coop", TextOf("TurnText"));	// the second turn reads as co-op, not as the blue team's
		Assert.Null(GameObject.Find("TeamText"));
		Turn(host, true, true, true, true, true);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.BurstCoopEndScene && GameObject.Find("Score") != null, 10f, 2), "no co-op triumph, scene " + SceneManagerIndex());
		Engine.RunFor(1f, 2);
		Assert.Equal("5 - 5", TextOf("Score"));
		Assert.Equal("Coop", TextOf("WinnerTeam"));
		Assert.Null(GameObject.Find("GameOver"));
		Assert.Empty(Engine.Errors);
	}
}
