/*
 * Drives the game through a host that taps named objects, and advances the engine's frame loop
 * until a condition holds or a time limit fails the test. Reflection reads private fields of Game,
 * ShareFaceAdjustments and MenuGalleryScript, so the helpers know when the Versus mode takes a
 * tap, which step it is on, and which gallery slots show a photo. SavePhotos writes files and keys
 * the way PicFunctions stores them, and gives each photo its own width, so a slot's texture width
 * tells which photo it shows. Every test starts with Boot, so it begins from restored statics and
 * an empty data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The share screen after a Versus match and the menu's in-game gallery through the host's scenes.</summary>
public class ShareTests : TestEnv
{
	/// <summary>
	/// The photo keys are suffixed with an index. Count holds the last index, not the number of
	/// photos: SavePhotos stores n - 1, and an emptied gallery reads -1.
	/// </summary>
	const string Count = PPS.IngameGalleryPicsSavedNr, PathKey = PPS.IngameGalleryPicPath, IdKey = PPS.MimicedSavedPicTripleID,
		CorrectKey = PPS.MimicedSavedPicTripleCorrect, MimicPathKey = PPS.MimicedSavedPicPath;
	/// <summary>
	/// The private field names must match the game's. If they don't, GetField returns null and the
	/// first GetValue throws.
	/// </summary>
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo photoField = typeof(Game).GetField("waitForPhotoInput", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo adjustingField = typeof(ShareFaceAdjustments).GetField("activated", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo pageField = typeof(MenuGalleryScript).GetField("galleryPics", BindingFlags.Instance | BindingFlags.NonPublic);

	/// <summary>
	/// This is null outside the Versus scene, which is why Next checks for null before it reads any
	/// field.
	/// </summary>
	static TeamModi_Versus Mode() { return Object.FindObjectOfType<TeamModi_Versus>(); }
	static bool Ready() { return InteractableElement.IsInteractionAllowed(); }

	/// <summary>Touches this very object (names repeat on the gallery's pages).</summary>
	static void TapAt(Example.Host host, GameObject g)
	{
		// Only x and y of the screen point are used. The z component is depth from the camera.
		Vector3 p = Camera.main.WorldToScreenPoint(g.transform.position);
		host.Touch(new Vector2(p.x, p.y));
	}

	/// <summary>
	/// Waits until the mode is either interactable or waiting for photo input, then taps Continue.
	/// Tapping earlier would be ignored.
	/// </summary>
	static void Next(Example.Host host)
	{
		Assert.True(Engine.RunUntil(() => Mode() != null && ((bool)interactableField.GetValue(Mode()) || (bool)photoField.GetValue(Mode())), 30f, 2), "the mode never took a tap");
		host.Tap("Continue");
	}

	static void Turn(Example.Host host, bool right)
	{
		// Four taps bring the turn to step 5, where the pictures to guess appear.
		for (int i = 0; i < 4; i++) Next(host);
		Assert.True(Engine.RunUntil(() => (int)stepField.GetValue(Mode()) == 5, 30f, 2), "the pictures to guess never came");
		// Picks the first picture whose correctness matches the wanted answer. First throws if
		// none matches.
		host.Tap(Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect() == right).name);
		Next(host);
	}

	/// <summary>The current gallery page's slots that show a photo.</summary>
	static List<MeshRenderer> Page() { return ((List<MeshRenderer>)pageField.GetValue(Object.FindObjectOfType<MenuGalleryScript>())).Where(m => m.gameObject.activeSelf).ToList(); }

	/// <summary>
	/// The camera's y is compared exactly, so the camera must settle at GalleryY itself and not
	/// just near it.
	/// </summary>
	void OpenGallery(Example.Host host)
	{
		host.Tap("Gallery");
		Assert.True(Engine.RunUntil(() => Ready() && Camera.main.transform.position.y == Example.Scenes.GalleryY, 10f, 2), "the gallery never opened");
	}

	/// <summary>In-game photos as PicFunctions saves them: a file and its keys at each index; each photo is
	/// (8 + index) pixels wide so that a slot's texture tells which one it shows.</summary>
	string[] SavePhotos(int n)
	{
		string[] paths = new string[n];
		for (int i = 0; i < n; i++)
		{
			// Index i is used both in the file name and in every key, so entry i always points at
			// its own file.
			paths[i] = Path.Combine(dataPath, "Mimic_" + i + ".jpeg");
			// Width is 8 + i: photo 3 is 11 pixels wide and photo 7 is 15.
			File.WriteAllBytes(paths[i], new Texture2D(8 + i, 8).EncodeToJPG());
			PPS.SaveValueWithoutPrefix(PathKey + i, paths[i]);
			// Ids cycle 1 to 6 and the correct slot cycles 0 to 2. For i = 7 that gives id 2,
			// correct 1 and mimic path "/pics/202.jpeg".
			PPS.SaveValueWithoutPrefix(IdKey + i, 1 + i % 6);
			PPS.SaveValueWithoutPrefix(CorrectKey + i, i % 3);
			PPS.SaveValueWithoutPrefix(MimicPathKey + i, "/pics/" + (1 + i % 6) + "0" + (1 + i % 3) + ".jpeg");
		}
		// Stores the last index, so for n = 4 this is 3.
		PPS.SaveValueWithoutPrefix(Count, n - 1);
		return paths;
	}

	[Fact]
	public void AfterAMatchThePhotosAreSharedSavedAndFoundInTheGalleryWithThePictureTheyImitated()
	{
		Example.Host host = Boot();
		// The sets of text pictures count as shown often, so the match imitates photos (mostly: a text picture has no art to switch to).
		foreach (CategoryClass c in Example.Scenes.LoadCategories().Where(c => c.pics.Any(p => p.isText)))
			PlayerPrefs.SetInt(SessionClass.TripleOccurencPrefix + c.udid, 1000);
		host.Tap("Versus");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4 && Mode() != null, 10f, 2));
		Next(host);
		// With one point per team in round 1, two more turns end the match.
		Game.teamPoints[0] = 1; Game.teamPoints[1] = 1; Game.recentRound = 1;	// the last round: two turns to the end
		Turn(host, true);
		Turn(host, false);
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 2 && GameObject.Find("Score") != null, 10f, 2), "no triumph screen");
		TriumphScreen tri = Object.FindObjectOfType<TriumphScreen>();
		// One triple is expected per turn, so the two turns give two entries in turn order.
		Game.TripleClass[] taken = tri.GetAllTriples().SelectMany(t => t).ToArray();
		Assert.Equal(2, taken.Length);
		// the art of the picture imitated in each turn (each placeholder has a colour of its own); none for a text picture
		Color?[] imitated = taken.Select(t => t.picPaths[t.correctTexture] == "" ? null
			: (Color?)((Texture2D)SessionClass.GetUnlockPic(Path.GetFileNameWithoutExtension(t.picPaths[t.correctTexture]))).GetPixel(8, 8)).ToArray();

		// A tap opens the share screen with one of its layouts showing the match photos.
		Engine.RunFor(1.5f, 2);
		// The wait above lets the triumph screen settle before the tap, or the touch could be
		// lost.
		host.Touch(new Vector2(540, 300));
		// Waits for the share screen's opening animation to end, so the face meshes are in their
		// final places.
		Assert.True(Engine.RunUntil(() => Ready() && GameObject.Find("ShareRoot") != null && !GameObject.Find("ShareRoot").GetComponent<Animation>().isPlaying, 10f, 2), "no share screen");
		Engine.RunFor(0.2f, 2);
		// Every face slot must show one of the photos taken during the match.
		Assert.All(Object.FindObjectOfType<ShareScreenPhotoConnection>().allFacePics, mr => Assert.Contains(mr.sharedMaterial.mainTexture, taken.Select(t => t.mimicedPic)));
		// Two fingers held on a photo, then spread apart by 30 pixels: the photo zooms in (its texture scale 1 becomes 0.7).
		MeshRenderer face = Object.FindObjectOfType<ShareScreenPhotoConnection>().allFacePics[0];
		Vector3 p = Camera.main.WorldToScreenPoint(face.transform.position);
		Vector2 at = new Vector2(p.x, p.y);
		// Builds two touches, the second one "apart" pixels to the right of the first, both in the
		// same phase.
		System.Func<float, TouchPhase, Touch[]> fingers = (apart, phase) => new[] {
			new Touch { fingerId = 0, position = at, phase = phase }, new Touch { fingerId = 1, position = at + new Vector2(apart, 0), phase = phase } };
		Input.QueueTouches(fingers(100, TouchPhase.Began));
		// Moved touches keep coming at 100 pixels until the adjustment activates, so the pinch
		// only starts counting once it is active.
		Assert.True(Engine.RunUntil(() => { Input.QueueTouches(fingers(100, TouchPhase.Moved)); return (bool)adjustingField.GetValue(Object.FindObjectOfType<ShareFaceAdjustments>()); }, 5f, 2), "no adjustment");
		// Spreads the fingers to 110, 120 and 130 pixels: 30 pixels in all.
		for (int i = 1; i <= 3; i++) Input.QueueTouches(fingers(100 + 10 * i, TouchPhase.Moved));
		Input.QueueTouches(fingers(130, TouchPhase.Ended));
		// Waits until the engine has consumed every queued touch before it reads the scale.
		Assert.True(Engine.RunUntil(() => !Input.HasQueuedInput, 5f, 2));
		Assert.Equal(0.7f, face.sharedMaterial.GetTextureScale("_MainTex").x, 3);
		host.Tap("Share");
		Assert.True(Engine.RunUntil(() => Ready() && Directory.Exists(Path.Combine(dataPath, "shared")) && Directory.GetFiles(Path.Combine(dataPath, "shared"), "*.png").Length == 1, 10f, 2), "nothing shared");

		// Back to the menu: the photos are saved in-game (the save target starts at 0) with the ids of what they imitated.
		host.Tap("BackToMenu");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && Ready() && GameObject.Find("Gallery") != null && Object.FindObjectOfType<ShareScreen>() == null, 20f, 2), "no menu");
		// Count 1 is the last index, so both photos were stored, at 0 and 1.
		Assert.Equal(0, PicFunctions.WhereToSave());
		Assert.Equal(1, PPS.GetIntWithoutPrefix(Count));
		for (int i = 0; i < 2; i++)
		{
			Assert.True(File.Exists(PPS.GetStringWithOutPrefix(PathKey + i)));
			// Turn i's triple is saved at index i.
			Assert.Equal((int)taken[i].uid, PPS.GetIntWithoutPrefix(IdKey + i));
			Assert.Equal(taken[i].correctTexture, PPS.GetIntWithoutPrefix(CorrectKey + i));
		}
		MeshRenderer icon = GameObject.Find("GalleryIcon").GetComponent<MeshRenderer>();	// RandomTexture: a saved photo
		Assert.True(icon.enabled);
		// An enabled icon that no longer shows the stock texture means it shows a saved photo.
		Assert.NotEqual("GalleryIconStock", icon.sharedMaterial.mainTexture.name);

		// The gallery shows both photos, the newest first; each enlarged one switches to the picture imitated in its turn and back.
		OpenGallery(host);
		List<MeshRenderer> page = Page();
		Assert.Equal(2, page.Count);
		// Each slot must carry a real texture wider than 2 pixels.
		Assert.All(page, mr => Assert.True(mr.sharedMaterial.mainTexture.width > 2));
		// Slot 0 holds the newest photo, which is the second turn's.
		TapAt(host, page[0].gameObject);
		for (int k = 0; k < 2; k++)
		{
			Assert.True(Engine.RunUntil(() => Ready() && GameObject.Find("MimicSwitch") != null, 5f, 2), "nothing enlarged");
			MeshRenderer big = GameObject.Find("BigPic(Clone)").GetComponent<MeshRenderer>();
			Texture photo = big.sharedMaterial.mainTexture;
			// Slots show the newest photo first, so page[k] belongs to turn 1 - k. For k = 0 that
			// is taken[1], which is why imitated[1 - k] is used below.
			Assert.Same(page[k].sharedMaterial.mainTexture, photo);
			host.Tap("MimicSwitch");
			// A text picture has no art, so the switch keeps showing the photo.
			if (imitated[1 - k] == null) Assert.Same(photo, big.sharedMaterial.mainTexture);
			else Assert.Equal(imitated[1 - k].Value, ((Texture2D)big.sharedMaterial.mainTexture).GetPixel(8, 8));
			host.Tap("MimicSwitch");
			Assert.Same(photo, big.sharedMaterial.mainTexture);
			// Moves the enlarged view to the next, older photo.
			if (k == 0) host.Tap("GalleryNext");
		}
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EntriesWhoseFilesAreMissingAreDroppedAndTheRestPackedWithTheirIds()
	{
		Example.Host host = Boot();
		string[] paths = SavePhotos(4);
		// Removes photo 1's file while its keys stay, so opening the gallery must drop that entry.
		File.Delete(paths[1]);
		OpenGallery(host);
		// Three entries remain, so the last index is 2.
		Assert.Equal(2, PPS.GetIntWithoutPrefix(Count));
		// Entries 0, 2 and 3 move down to indices 0, 1 and 2, and each keeps its id, correct slot
		// and mimic path.
		int[] kept = { 0, 2, 3 };
		for (int i = 0; i < kept.Length; i++)
		{
			Assert.Equal(paths[kept[i]], PPS.GetStringWithOutPrefix(PathKey + i));
			Assert.Equal(1 + kept[i] % 6, PPS.GetIntWithoutPrefix(IdKey + i));
			Assert.Equal(kept[i] % 3, PPS.GetIntWithoutPrefix(CorrectKey + i));
			Assert.Equal("/pics/" + (1 + kept[i] % 6) + "0" + (1 + kept[i] % 3) + ".jpeg", PPS.GetStringWithOutPrefix(MimicPathKey + i));
		}
		// Newest first: photo 3 (width 11), then 2 (width 10), then 0 (width 8).
		Assert.Equal(new[] { 11, 10, 8 }, Page().Select(m => m.sharedMaterial.mainTexture.width));
	}

	[Fact]
	public void TheGalleryShowsSixPhotosAPageAndSwipesToTheNextAndBack()
	{
		Example.Host host = Boot();
		SavePhotos(8);
		OpenGallery(host);
		// Eight photos with six a page: the first page shows photos 7 down to 2, whose widths are
		// 15 to 10.
		Assert.Equal(new[] { 15, 14, 13, 12, 11, 10 }, Page().Select(m => m.sharedMaterial.mainTexture.width));
		// The first page has no previous button.
		Assert.Null(GameObject.Find("GalleryPrev"));
		host.Tap("GalleryNext");
		Assert.True(Engine.RunUntil(() => Ready() && Page().Count == 2, 10f, 2), "no second page");
		// The second page holds photos 1 and 0, which are 9 and 8 pixels wide.
		Assert.Equal(new[] { 9, 8 }, Page().Select(m => m.sharedMaterial.mainTexture.width));
		host.Tap("GalleryPrev");
		Assert.True(Engine.RunUntil(() => Ready() && Page().Count == 6, 10f, 2), "not back on the first page");
		Assert.Equal(15, Page()[0].sharedMaterial.mainTexture.width);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheMenuStripMovesLeftAndEachPhotoPastTheBorderGoesBehindTheOthers()
	{
		Boot();
		// GameObject.Find returns null for a missing name, and .transform then throws.
		Transform[] strip = Enumerable.Range(0, 4).Select(i => GameObject.Find("StripPic" + i).transform).ToArray();
		Engine.RunFor(9f, 2);	// each photo passes the border once
		float[] x = strip.Select(t => t.localPosition.x).OrderBy(v => v).ToArray();
		// Every photo stays between -5.9 and 3.7, so none keeps moving left past the border.
		Assert.All(x, v => Assert.InRange(v, -5.9f, 3.7f));
		// Neighbouring photos, sorted by x, stay 1.8 to 2.6 apart after wrapping around.
		for (int i = 1; i < x.Length; i++) Assert.InRange(x[i] - x[i - 1], 1.8f, 2.6f);
	}

	[Fact]
	public void EachSlotShowsThePhotoOfItsNumberWhenThePageHoldsItsSlotsInAnotherOrder()
	{
		Example.Host host = Boot();
		SavePhotos(8);
		Transform first = Object.FindObjectOfType<MenuGalleryScript>().galleryPicsPrefab.transform.Find(MenuGalleryScript.mrToChangePic + 0);
		first.parent = first.parent;	// pic_0 becomes the page's last child
		OpenGallery(host);
		// Page lists slots 0 to 5 in name order, even though the children are no longer in that
		// order.
		Assert.Equal(Enumerable.Range(0, 6).Select(i => MenuGalleryScript.mrToChangePic + i), Page().Select(m => m.name));
		Assert.Equal(new[] { 15, 14, 13, 12, 11, 10 }, Page().Select(m => m.sharedMaterial.mainTexture.width));
	}

	[Fact]
	public void DeletingRemovesThePhotosAndTheirPathsAndTheGalleryIsEmptyThen()
	{
		Example.Host host = Boot();
		string[] paths = SavePhotos(3);
		OpenGallery(host);
		Assert.Equal(3, Page().Count);
		host.Tap("DeletePhotos");
		// -1 in Count marks the saved list as empty.
		Assert.True(Engine.RunUntil(() => Ready() && PPS.GetIntWithoutPrefix(Count) == -1, 10f, 2), "not deleted");
		Assert.All(paths, p => Assert.False(File.Exists(p)));
		// The path key is gone for every former index.
		Assert.All(paths.Select((p, i) => i), i => Assert.False(PPS.HasKeyPlain(PathKey + i)));
		Assert.Equal(0, PicFunctions.GetSavedPicturesCount());
		host.Tap("CloseGallery");
		// Camera y 0 is the menu position, so the gallery has closed before it is opened again.
		Assert.True(Engine.RunUntil(() => Ready() && Camera.main.transform.position.y == 0, 10f, 2));
		OpenGallery(host);
		Assert.NotNull(GameObject.Find("NoPhotos"));
		Assert.All(Page(), m => Assert.Equal(4, m.sharedMaterial.mainTexture.width));	// blank slots, no photo
		Assert.Empty(Engine.Errors);
	}
}
