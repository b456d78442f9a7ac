// The host's part of Unity: the share screen of the triumph scene (ShareScreen with its layouts, ShareScreenPhotoConnection,
// ShareFaceAdjustments and buttons) and, in the menu, the in-game gallery (MenuGalleryScript with its page and big-picture
// prefabs, save target and delete buttons) with GalleryAnimatedPic and RandomTexture, with only the objects and inspector
// fields that the code reaches on the share and gallery job's path.
using UnityEngine;
using static Example.Build;
using IST = Interact_ScriptThing.InteractScriptThing;

namespace Example
{
	public static partial class Scenes
	{
		static readonly bool shareRegistered = RegisterMenuExtra(GalleryMenu);

		/// <summary>Where the gallery lies below the menu; the menu camera moves there and back.</summary>
		public const float GalleryY = -20f;

		// ---------------- scene 2: the share screen (a root object that the triumph screen shows on a tap) ----------------
		static void ShareScreenFor(TriumphScreen tri)
		{
			GameObject root = Inactive(Obj("ShareScreen", null, 0, 0, -5));
			tri.shareScreenIn = Clip("ShareIn", 0.4f);
			ShareScreen ss = root.AddComponent<ShareScreen>();
			ss.shareScreenOut = Clip("ShareOut", 0.4f);
			Anim(root, tri.shareScreenIn, ss.shareScreenOut);
			tri.shareScreen = root;

			// Revenge plays the mode again that ended here (its object lives on through the load).
			Game mode = Object.FindObjectOfType<Game>();
			ss.revengeSceneToLoad = mode is TeamModi_Burst ? 5 : mode is TeamModi_Telephone ? 6
				: mode is TeamModi_Versus && ((TeamModi_Versus)mode).isTwoPlayer ? VersusCoopScene : 4;

			GameObject shareRoot = Engine.NewPrefab("ShareRoot");
			Anim(shareRoot, Clip("ShareRootIn", 0.3f));
			ss.shareRootElementPrefab = shareRoot;
			ss.sharePrefabList = new[] {
				ShareLayout("LayoutOne", new Vector2(0, 1), 4.5f),
				ShareLayout("LayoutTwo", new Vector2(-2, 1), 3.5f, new Vector2(2, 1)),
				ShareLayout("LayoutThree", new Vector2(-2.2f, 2.3f), 3f, new Vector2(2.2f, 2.3f), new Vector2(0, -1.3f)) };

			GameObject save = Engine.NewPrefab("SavePicAnimation");
			save.transform.position = new Vector3(0, 0, -6);
			Renderer(save);
			TextureAnimation saving = Obj("SaveIcon", save.transform).AddComponent<TextureAnimation>();
			Renderer(saving.gameObject);
			saving.toAnimate = new[] { Blank("Saving1"), Blank("Saving2") };
			ss.savePicAnimationPrefab = save;

			DarkenerAndCamera(ss, root.transform);

			ShareButton(root.transform, "Shuffle", -2.4f, -4.5f, "Shuffle", 0, IST.randomizeShareScreen, true);
			ShareButton(root.transform, "Share", 2.4f, -4.5f, "Share", 917, IST.share, true);
			ShareButton(root.transform, "Revenge", -2.4f, -6.2f, "Revenge", 918, IST.revenge, false);
			ShareButton(root.transform, "BackToMenu", 2.4f, -6.2f, "Menu", 909, IST.shareScreenToMenu, false);
		}

		/// <summary>The share screen's darkener and the camera that renders the picture to share (its box is the screen).</summary>
		static void DarkenerAndCamera(ShareScreen ss, Transform parent)
		{
			ss.shareDarkener = Renderer(Inactive(Obj("ShareDarkener", parent, 0, 0, -2)));
			GameObject shareCam = Inactive(Obj("ShareCamera", parent, 0, 0, -10));
			ss.cam = shareCam.AddComponent<Camera>();
			ss.cam.orthographicSize = 8f;
			shareCam.AddComponent<BoxCollider>().size = new Vector3(9f, 16f, 0.1f);
		}

		static void ShareButton(Transform parent, string name, float x, float y, string text, uint locaId, IST type, bool again)
		{
			InteractableElement b = Button(name, parent, x, y, 3.6f, 1.2f);
			Text(name + "Text", b.transform, 0, 0, text, locaId);
			b.buttonInteractableOnlyOnce = !again;
			Interact_ScriptThing s = Action<Interact_ScriptThing>(b);
			s.buttonType = type;
			s.switchInteractionAllowed = again;
		}

		/// <summary>A share layout: its photos, each a button that shows the next match photo (RandomizePic).</summary>
		static GameObject ShareLayout(string name, Vector2 first, float size, params Vector2[] more)
		{
			GameObject layout = Engine.NewPrefab(name);
			Vector2[] at = new Vector2[more.Length + 1];
			at[0] = first;
			more.CopyTo(at, 1);
			MeshRenderer[] photos = new MeshRenderer[at.Length];
			for (int i = 0; i < at.Length; i++)
			{
				InteractableElement b = Button(name + "Photo" + (i + 1), layout.transform, at[i].x, at[i].y, size, size);
				b.buttonInteractableOnlyOnce = false;
				Interact_ScriptThing s = Action<Interact_ScriptThing>(b);
				s.buttonType = IST.randomizeSharePic;
				s.switchInteractionAllowed = true;
				photos[i] = b.GetComponent<MeshRenderer>();
				Label(b.gameObject, "Photo" + (i + 1) + "Label");
			}
			ShareScreenPhotoConnection spc = layout.AddComponent<ShareScreenPhotoConnection>();
			spc.allFacePics = photos;
			spc.globalModeMimicedPics = new MeshRenderer[0];
			layout.AddComponent<ShareFaceAdjustments>();
			return layout;
		}

		// ---------------- scene 1: the gallery, its menu button, the moving photos ----------------
		static void GalleryMenu(Transform menu)
		{
			// The menu camera moves to the gallery and back (the clips' end poses: no curves here).
			GameObject cam = GameObject.Find("Main Camera");
			cam.AddComponent<ClipPose>().rest = cam.transform.localPosition;
			AnimationClip toGallery = Clip("CameraToGallery", 0.3f, PoseEvent("PoseY", 0.3f, GalleryY));
			AnimationClip toMenu = Clip("CameraToMenu", 0.3f, PoseEvent("PoseY", 0.3f, cam.transform.localPosition.y));
			Animation camAnim = Anim(cam, toGallery, toMenu);

			GameObject gallery = Obj("GalleryPanel", menu, 0, GalleryY);
			MenuGalleryScript mgs = gallery.AddComponent<MenuGalleryScript>();
			mgs.galleryParent = Obj("GalleryPages", gallery.transform).transform;
			mgs.galleryPicsPrefab = GalleryPage(mgs);
			mgs.bigPicPrefab = BigPic(mgs);
			mgs.bigPicLightener = Renderer(Obj("BigPicLightener", gallery.transform, 0, 0, -0.5f));
			mgs.bigPicLightener.enabled = false;
			mgs.loadingGalleryPics = Inactive(Text("GalleryLoading", gallery.transform, 0, 1, "...").gameObject);
			mgs.noGalleryPicAvailable = Inactive(Text("NoPhotos", gallery.transform, 0, 1, "No photos yet").gameObject);
			mgs.nextGalleryArrow = GalleryButton("GalleryNext", gallery.transform, 3.7f, 0.7f, 1f, 2f, ">", IST.gallerySwipeFwd, mgs).transform;
			mgs.prevGalleryArrow = GalleryButton("GalleryPrev", gallery.transform, -3.7f, 0.7f, 1f, 2f, "<", IST.gallerySwipeBack, mgs).transform;

			// Back to the menu: the gallery closes, then the camera goes back and input is released.
			InteractableElement close = GalleryButton("CloseGallery", gallery.transform, 2.4f, -6.8f, 3f, 1f, "Back", IST.closeGallery, mgs, 908);
			close.buttonInteractableOnlyOnce = false;
			close.doAllThis[0].doSo = InteractableElement.HowWeDo.waitForEnd;
			CameraMove(close, camAnim, toMenu).switchInteractionAllowed = true;

			// Where the match photos are saved (PPS foawk34jnafbad): in-game files, the device gallery, nowhere.
			InteractableElement target = GalleryButton("SaveTarget", gallery.transform, 0, -5.3f, 4f, 1f, null, IST.changeSavePictures, mgs);
			target.buttonInteractableOnlyOnce = false;
			Interact_ScriptThing targetScript = target.GetComponent<Interact_ScriptThing>();
			targetScript.switchInteractionAllowed = true;
			targetScript.savePicsGalleryDeviceOff = new[] { ShownText(target.transform, "SaveInGame", "Save: in-game gallery"),
				ShownText(target.transform, "SaveDevice", "Save: device gallery"), ShownText(target.transform, "SaveOff", "Save: off") };

			// Delete the in-game photos; the code writes its progress into the first text beside the button.
			GameObject deleteHolder = Obj("DeleteHolder", gallery.transform, -2.4f, -6.8f);
			Text("DeleteText", deleteHolder.transform, 0, 0, "Delete photos");
			GalleryButton("DeletePhotos", deleteHolder.transform, 0, 0, 3f, 1f, null, IST.deleteIngamePhotos, mgs).buttonInteractableOnlyOnce = false;

			// In the menu: the gallery button with a saved photo on it, and a row of saved photos passing by; both open the gallery.
			InteractableElement open = Button("Gallery", menu, -3.3f, 3f, 2.2f, 1.2f);
			Text("GalleryText", open.transform, 0, 0, "Gallery", 904, 2.2f);
			GameObject icon = Obj("GalleryIcon", open.transform, 0, 0, -0.1f);
			Renderer(icon);
			RandomTexture rt = icon.AddComponent<RandomTexture>();
			rt.useSavedPics = true;
			rt.texturesToChoose = new[] { Blank("GalleryIconStock") };
			OpensGallery(open, camAnim, toGallery, mgs);

			GameObject strip = Obj("GalleryStrip", menu, 0, -7.5f);
			GalleryAnimatedPic[] pics = new GalleryAnimatedPic[4];
			for (int i = 0; i < pics.Length; i++)
			{
				InteractableElement b = Button("StripPic" + i, strip.transform, 3.3f - 2.2f * i, 0, 1.8f, 0.8f);
				pics[i] = b.gameObject.AddComponent<GalleryAnimatedPic>();
				pics[i].leftBorder = -5.5f;	// moving left, past it a photo goes 2.2 right of the next one (MoveBack takes xSpace off)
				pics[i].xSpace = -2.2f;
				OpensGallery(b, camAnim, toGallery, mgs);
			}
			for (int i = 0; i < pics.Length; i++) pics[i].picToGoBehind = pics[(i + 1) % pics.Length].transform;
		}

		static void OpensGallery(InteractableElement b, Animation camAnim, AnimationClip toGallery, MenuGalleryScript mgs)
		{
			b.buttonInteractableOnlyOnce = false;
			CameraMove(b, camAnim, toGallery);
			Interact_ScriptThing s = Action<Interact_ScriptThing>(b);
			s.buttonType = IST.openGallery;
			s.galleryScript = mgs;
		}

		static Interact_Animation CameraMove(InteractableElement b, Animation camAnim, AnimationClip clip)
		{
			Interact_Animation a = Action<Interact_Animation>(b, InteractableElement.HowWeDo.waitForEnd);
			a.anim = camAnim;
			a.clipToPlay = clip;
			return a;
		}

		static InteractableElement GalleryButton(string name, Transform parent, float x, float y, float w, float h, string text, IST type, MenuGalleryScript mgs, uint locaId = 0)
		{
			InteractableElement b = Button(name, parent, x, y, w, h);
			if (text != null) Text(name + "Text", b.transform, 0, 0, text, locaId);
			Interact_ScriptThing s = Action<Interact_ScriptThing>(b);
			s.buttonType = type;
			s.galleryScript = mgs;
			return b;
		}

		/// <summary>A page of six slots named pic_0..pic_5 (the code finds them by name), each a button that enlarges its photo.</summary>
		static GameObject GalleryPage(MenuGalleryScript mgs)
		{
			GameObject page = Engine.NewPrefab("GalleryPage");
			page.AddComponent<ClipPose>();
			mgs.currentGoLeftClip = Clip("PageGoLeft", 0.3f, PoseEvent("PoseX", 0.3f, -20));
			mgs.currentGoRightClip = Clip("PageGoRight", 0.3f, PoseEvent("PoseX", 0.3f, 20));
			mgs.prevGoCenterClip = Clip("PrevPageToCenter", 0.3f, PoseEvent("PoseX", 0.3f, 0));
			mgs.nextGoCenterClip = Clip("NextPageToCenter", 0.3f, PoseEvent("PoseX", 0.3f, 0));
			Anim(page, mgs.currentGoLeftClip, mgs.currentGoRightClip, mgs.prevGoCenterClip, mgs.nextGoCenterClip);
			Texture2D notAvailable = Blank("GalleryPicNotAvailable");
			for (int i = 0; i < MenuGalleryScript.galleryPicsShown; i++)
			{
				InteractableElement slot = Button(MenuGalleryScript.mrToChangePic + i, page.transform, i % 2 == 0 ? -1.5f : 1.5f, 3.2f - 2.5f * (i / 2), 2.6f, 2.2f);
				slot.buttonInteractableOnlyOnce = false;
				Interact_ScriptThing s = Action<Interact_ScriptThing>(slot);
				s.buttonType = IST.maximizeGalleryPic;
				s.galleryPicNotAvailable = notAvailable;
				Label(slot.gameObject, "Slot" + i + "Label");
			}
			return page;
		}

		/// <summary>The enlarged photo, with the switch to the picture it imitated below it.</summary>
		static GameObject BigPic(MenuGalleryScript mgs)
		{
			GameObject big = Engine.NewPrefab("BigPic");
			big.transform.localPosition = new Vector3(0, 0.7f, -1f);
			big.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
			Renderer(big);
			big.AddComponent<ClipPose>().rest = big.transform.localPosition;
			mgs.picFwdClip = Clip("BigPicGoLeft", 0.3f, PoseEvent("PoseX", 0.3f, -20));
			mgs.picBackClip = Clip("BigPicGoRight", 0.3f, PoseEvent("PoseX", 0.3f, 20));
			mgs.nextToCenterPicClip = Clip("BigPicNextToCenter", 0.3f, PoseEvent("PoseX", 0.3f, 0));
			mgs.prevToCenterPicClip = Clip("BigPicPrevToCenter", 0.3f, PoseEvent("PoseX", 0.3f, 0));
			Anim(big, mgs.picFwdClip, mgs.picBackClip, mgs.nextToCenterPicClip, mgs.prevToCenterPicClip);
			Label(big, "BigPicLabel");
			InteractableElement sw = Button("MimicSwitch", big.transform, 0, -2.9f, 1.5f, 0.5f);
			sw.buttonInteractableOnlyOnce = false;
			Text("MimicSwitchText", sw.transform, 0, 0, "Imitated");
			Interact_ScriptThing s = Action<Interact_ScriptThing>(sw);
			s.buttonType = IST.menuChangeMimic;
			s.switchInteractionAllowed = true;
			return big;
		}

		static AnimationEvent PoseEvent(string function, float time, float value)
		{
			AnimationEvent e = Event(function, time);
			e.floatParameter = value;
			return e;
		}

		/// <summary>A text that is one of a button's state renderers: empty while its renderer is off (nothing is drawn here).</summary>
		static MeshRenderer ShownText(Transform parent, string name, string text)
		{
			TextMesh tm = Text(name, parent, 0, 0, text);
			tm.gameObject.AddComponent<ShownWhenRendered>().text = text;
			return tm.GetComponent<MeshRenderer>();
		}

		public class ShownWhenRendered : MonoBehaviour
		{
			public string text;
			void LateUpdate() { GetComponent<TextMesh>().text = GetComponent<MeshRenderer>().enabled ? text : ""; }
		}

		/// <summary>A clip's end pose, which its curves would set: an animation event at the clip's end moves the object
		/// along one axis from its rest position, or deactivates it.</summary>
		public class ClipPose : MonoBehaviour
		{
			public Vector3 rest;
			void PoseX(float x) { transform.localPosition = new Vector3(x, rest.y, rest.z); }
			void PoseY(float y) { transform.localPosition = new Vector3(rest.x, y, rest.z); }
			void Deactivate() { gameObject.SetActive(false); }
		}
	}
}
