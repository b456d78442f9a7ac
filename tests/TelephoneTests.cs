/*
 * Plays telephone mode from the menu tap to the way back, reading the mode's private Game fields
 * by reflection to wait for each step. Player 1 imitates a real picture, and each later player
 * imitates the photo taken before, so the chain holds three photos. The last-player button leads
 * to the riddle at step 5, and the right guess runs a slideshow of all three photos and scores the
 * point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Telephone mode through the host's scene 6: the chain of photos, the last-player button, the guess, the slideshow, the menu.</summary>
public class TelephoneTests : TestEnv
{
	/// <summary>
	/// The Game fields are read off the TeamModi_Telephone instance, which has them as a Game.
	/// </summary>
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo triplesField = typeof(Game).GetField("teamTriples", BindingFlags.Instance | BindingFlags.NonPublic);

	static TeamModi_Telephone Mode() { return Object.FindObjectOfType<TeamModi_Telephone>(); }
	static int Step() { return (int)stepField.GetValue(Mode()); }
	/// <summary>
	/// The triples are one list per team; telephone mode keeps its chain in team 0's list.
	/// </summary>
	static List<Game.TripleClass> Chain() { return ((List<Game.TripleClass>[])triplesField.GetValue(Mode()))[0]; }
	static Texture ToMimic() { return Mode().picToFaceItMr.sharedMaterial.mainTexture; }

	/// <summary>Waits until the mode takes a tap at this step, then taps the screen beside the pictures.</summary>
	static void Next(Example.Host host, int step)
	{
		// Waiting for both the step and the interactable flag keeps a tap from landing between
		// steps and being lost.
		Assert.True(Engine.RunUntil(() => Mode() != null && Step() == step && (bool)interactableField.GetValue(Mode()), 30f, 2), "the mode never took a tap at step " + step + "; " + string.Join("; ", Engine.Errors));
		host.Tap("Continue");
	}

	[Fact]
	public void ThreePlayersImitateInTurnAndTheRightGuessEndsInTheSlideshowAndTheMenu()
	{
		Example.Host host = Boot();
		host.Tap("Telephone");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == Example.Scenes.TelephoneScene && Mode() != null, 10f, 2), "scene " + SceneManagerIndex());
		Next(host, 1);	// the rules: player 1 sees a real picture
		Assert.True(Engine.RunUntil(() => Step() == 2, 30f, 2));
		Texture original = ToMimic();
		// At step 2 the picture to imitate is the correct texture of the chain's first triple.
		Assert.Same(Chain()[0].allTextures[Chain()[0].correctTexture], original);

		List<Texture2D> photos = new List<Texture2D>();
		for (int player = 1; player <= 3; player++)
		{
			// The last-player button stays hidden while photos are still being taken.
			Assert.False(Mode().lastPlayerGameObject.activeInHierarchy);
			Next(host, 2);	// the photo, taken after the countdown
			Next(host, 3);	// the next player
			Assert.True(Engine.RunUntil(() => Step() == 2 && (bool)interactableField.GetValue(Mode()), 30f, 2));
			photos.Add(Chain()[player - 1].mimicedPic);
			// A photo more than 2 pixels wide was really taken.
			Assert.True(photos[player - 1].width > 2);
			Assert.Same(photos[player - 1], ToMimic());	// each next player imitates the previous player's photo
			// The screen already names the next player, one above the player whose photo was just
			// taken.
			Assert.Equal("" + (player + 1), TextOf("PlayerNr"));
		}

		Assert.True(Mode().lastPlayerGameObject.activeInHierarchy);
		host.Tap("LastPlayer");
		Assert.True(Engine.RunUntil(() => Step() == 5, 10f, 2), "no riddle; step " + Step());
		Assert.Equal(3, Chain().Count);
		// The riddle shows the third, last photo.
		Assert.Same(photos[2], Mode().picToRiddle.sharedMaterial.mainTexture);
		GameObject right = Mode().picturesToChoose.Single(p => p.GetComponent<GuessPics>().IsCorrect());
		Assert.Same(original, right.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);

		host.Tap(right.name);
		HashSet<Texture> shown = new HashSet<Texture>();
		// Slides may appear one after another, so their textures are gathered across frames until
		// three differ and the mode takes taps again.
		Assert.True(Engine.RunUntil(() =>
		{
			foreach (GameObject g in Engine.AllObjects().Where(o => o.activeInHierarchy && o.name == "SlidePic(Clone)"))
				shown.Add(g.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
			return shown.Count == 3 && (bool)interactableField.GetValue(Mode());
		}, 20f, 2), "the slideshow showed " + shown.Count + " photos");
		// The one right guess gives team 0 its point.
		Assert.Equal(new[] { 1 }, Game.teamPoints);
		Assert.True(shown.SetEquals(photos));
		Assert.Equal("Right!", TextOf("ResultRightText"));	// the verdict
		Assert.Null(GameObject.Find("ResultWrong"));

		host.Tap("Continue");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && Mode() == null && InteractableElement.IsInteractionAllowed(), 10f, 2), "not back at the menu");
		Assert.Empty(Engine.Errors);
	}
}
