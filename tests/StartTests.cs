/*
 * Boots to the menu in German and loads a scene from a tap, hides a switch button at once, and
 * localises a text by an id given from script. LocalisationTests feeds CSV text to a Localisation
 * component and reads strings back by id, by missing id, by language and for a short row.
 */
using System;
using UnityEngine;
using Xunit;

public class StartTests : TestEnv
{
	[Fact]
	public void BootReachesTheMenuWithLocalisedTextsAndATapLoadsItsScene()
	{
		// Read at boot; the TestEnv constructor clears it before each test.
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", "German");
		Example.Host host = Boot();
		Assert.Equal("Telefon", TextOf("TelephoneText"));
		Assert.Empty(Engine.Errors);

		host.Tap("Versus");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4, 10f, 2));
	}

	[Fact]
	public void AButtonThatSwitchesToItsPanelAndHidesItselfAtOnceIsHidden()
	{
		Example.Host host = Boot();
		Interact_SwitchGameObject sw = GameObject.Find("Info").GetComponent<Interact_SwitchGameObject>();
		sw.disableThis = true;
		sw.disableInstantly = true;
		host.Tap("Info");
		Assert.NotNull(GameObject.Find("InfoPanel"));
		Assert.Null(GameObject.Find("Info"));
		// Taps are still allowed after the button hid itself in the same tap.
		Assert.True(InteractableElement.IsInteractionAllowed());
	}

	[Fact]
	public void AScriptLocalisesATextWithoutAnIdOfItsOwnByTheIdItGives()
	{
		Boot();
		TextMesh tm = Example.Build.Text("Label", null, 0, 0, "editor text");
		LocalizeThis label = tm.gameObject.AddComponent<LocalizeThis>();
		Engine.Step();
		// A component with no id of its own leaves the editor text after a frame.
		Assert.Equal("editor text", tm.text);	// id 0: not localised by itself
		label.ScriptLocalisation(146);
		Assert.Equal("Later", tm.text);
	}
}

public class LocalisationTests : TestEnv
{
	static Localisation Load(string csv)
	{
		GameObject g = new GameObject("Loca");
		g.tag = "LocaObject";
		Localisation loca = g.AddComponent<Localisation>();
		loca.csvFile = new TextAsset(csv);
		// One frame lets the component read csvFile before any lookup.
		Engine.Step();
		return loca;
	}

	/// <summary>
	/// Fifteen columns: id first, then one per language, cells split by ';'.
	/// </summary>
	const string Header = "id;english;german;spanish;italian;france;russian;portuguese;turkish;chinese;chineseS;japanese;korean;saSpanish;saPortuguese\n";

	[Fact]
	public void IdsAfterAnEmptyIdRowKeepTheirTextAndAMissingIdIsReported()
	{
		// The row with an empty id sits between ids 1 and 2; id 3 is missing, and the third
		// argument ends up in the parentheses of the report.
		Localisation loca = Load(Header + "1;One;Eins;;;;;;;;;;;;\n;;;;;;;;;;;;;;\n2;Two;Zwei;;;;;;;;;;;;\n");
		Assert.Equal("One", loca.GetString(1));
		Assert.Equal("Two", loca.GetString(2));
		Assert.Equal("ID NOT FOUND (x)", loca.GetString(3, -1, "x"));
	}

	[Fact]
	public void ALanguageWithoutItsColumnFallsBackToEnglish()
	{
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Russian");
		// Odin sits in the russian column, yet the answer is One: Russian is served from English.
		Assert.Equal("One", Load(Header + "1;One;Eins;;;;Odin;;;;;;;;\n").GetString(1));
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", "German");
		Assert.Equal("Eins", Load(Header + "1;One;Eins;;;;;;;;;;;;\n").GetString(1));
	}

	[Fact]
	public void ANumberForARowShorterThanTheHeaderGivesTheEmptyCell()
	{
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", "German");
		// The row has only two cells, and asking with 3 as the second argument gives an empty
		// string, not an error.
		Assert.Equal(string.Empty, Load(Header + "1;Round #\n").GetString(1, 3));
	}
}
