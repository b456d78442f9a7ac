// The host's part of Unity for the online start: the menu's online button, the register/login popup and the hub
// (scene 9), with only the objects and inspector fields that register, login, refresh and logout reach.
using System;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The field is read nowhere in this file; its initializer is what runs the registrations.
		/// Hub becomes the builder for scene 9, and because of the short-circuit &amp;&amp;
		/// OnlineButton is added to the menu only when RegisterScene returns true.
		/// </summary>
		static readonly bool onlineRegistered = RegisterScene(9, Hub) && RegisterMenuExtra(OnlineButton);

		// ---------------- menu: online (Interact_ScriptThing.onlineModiBeta) ----------------
		// A root object: the script keeps it (DontDestroyOnLoad) while the hub loads.
		static void OnlineButton(Transform menu)
		{
			InteractableElement b = Button("Online", null, 0, -3, 4f, 1.2f);
			Text("OnlineText", b.transform, 0, 0, "Online", 903);
			Interact_ScriptThing online = Action<Interact_ScriptThing>(b);
			online.buttonType = Interact_ScriptThing.InteractScriptThing.onlineModiBeta;
			// The same clip is built into the popup prefab's Animation and handed to the script as
			// playThisPopupClip, so the clip the script plays is one that the popup's Animation
			// holds.
			AnimationClip popupIn = Clip("register_in", 0.3f);
			online.userProfilePopupPrefab = RegisterPopupPrefab(popupIn);
			online.playThisPopupClip = popupIn;
		}

		/// <summary>The register/login popup: the choice (device, Facebook, login), then the nickname page.</summary>
		static GameObject RegisterPopupPrefab(AnimationClip popupIn)
		{
			GameObject p = Engine.NewPrefab("RegisterPopup");
			Renderer(p);
			AnimationClip popupOut = Clip("register_out", 0.3f);
			// popupAnim holds both the in and the out clip. The loop further down gives it, with
			// popupOut, to every register/login script.
			Animation popupAnim = Anim(p, popupIn, popupOut);

			// The loading overlay sits at z -0.5, in front of the popup, and starts inactive. All
			// five register/login scripts share this one object as loadingViz.
			GameObject loading = Inactive(Obj("RegisterLoading", p.transform, 0, 0, -0.5f));
			Renderer(loading);
			Anim(loading, Clip("LoadingIn", 0.3f), Clip("LoadingOut", 0.3f));

			// the nickname page, shown after a register button gained access
			GameObject nickPage = Inactive(Obj("NickPage", p.transform));
			AnimationClip nickIn = Clip("nick_in", 0.3f);
			Animation nickAnim = Anim(nickPage, nickIn);
			Text("NickHeadline", nickPage.transform, 0, 3, "Register", 920);
			// The "..." preview is shown while the real nickname text stays hidden. The change
			// script gets both of them, as nicknameTm and previewNickTextToDisable.
			GameObject preview = Text("NickPreview", nickPage.transform, 0, 1, "...", 0).gameObject;
			TextMesh nick = Text("Nickname", nickPage.transform, 0, 1, "", 0, 6f);
			nick.gameObject.SetActive(false);
			// Both markers sit at x 3.5 beside the nickname and start inactive. Only the choose
			// script gets them, together with the already-registered text and the checking
			// overlay.
			GameObject correct = Inactive(Obj("InputCorrect", nickPage.transform, 3.5f, 1));
			GameObject wrong = Inactive(Obj("InputWrong", nickPage.transform, 3.5f, 1));
			GameObject already = Inactive(Text("AlreadyRegistered", nickPage.transform, 0, 0, "Login", 921).gameObject);
			GameObject checking = Inactive(Obj("CheckingNickname", nickPage.transform));

			InteractableElement chooseButton = Button("ChooseNick", nickPage.transform, 0, -1.5f, 3f, 1f);
			// Both nickname buttons stay pressable after a press, so a rejected nickname can be
			// changed and submitted again.
			chooseButton.buttonInteractableOnlyOnce = false;
			Text("ChooseNickText", chooseButton.transform, 0, 0, "Register", 920);
			InteractableElement changeButton = Button("ChangeNick", nickPage.transform, 0, 1, 6f, 1f);
			changeButton.buttonInteractableOnlyOnce = false;

			Interact_RegisterLogin change = Action<Interact_RegisterLogin>(changeButton);
			change.buttonType = Interact_RegisterLogin.RegisterLoginEnum.changeNick;
			change.nicknameTm = nick;
			change.previewNickTextToDisable = preview;
			change.switchInteractionAllowed = true;

			Interact_RegisterLogin choose = Action<Interact_RegisterLogin>(chooseButton);
			choose.buttonType = Interact_RegisterLogin.RegisterLoginEnum.chooseNick;
			choose.inputCorrect = correct;
			choose.inputWrong = wrong;
			choose.weAlreadyRegistered = already;
			choose.switchInteractionAllowed = true;

			// the choice
			GameObject choice = Obj("ChoicePage", p.transform);
			Text("ChoiceHeadline", choice.transform, 0, 3, "Online", 903);
			Interact_RegisterLogin device = Action<Interact_RegisterLogin>(Button("RegisterDevice", choice.transform, 0, 1.5f, 4f, 1f));
			Text("RegisterDeviceText", device.transform, 0, 0, "Device", 0);
			device.buttonType = Interact_RegisterLogin.RegisterLoginEnum.registerViaDevice;
			Interact_RegisterLogin facebook = Action<Interact_RegisterLogin>(Button("RegisterFacebook", choice.transform, 0, 0, 4f, 1f));
			Text("RegisterFacebookText", facebook.transform, 0, 0, "Facebook", 0);
			facebook.buttonType = Interact_RegisterLogin.RegisterLoginEnum.registerViaFB;
			Interact_RegisterLogin login = Action<Interact_RegisterLogin>(Button("Relogin", choice.transform, 0, -1.5f, 4f, 1f));
			Text("ReloginText", login.transform, 0, 0, "Login", 921);
			login.buttonType = Interact_RegisterLogin.RegisterLoginEnum.relogin;

			// These values are shared by all five scripts. This loop has to run before the next
			// one, which overwrites popupAnimation and playThisPopupClip for device and Facebook;
			// in the other order, those two would play popupOut as well.
			foreach (Interact_RegisterLogin r in new[] { change, choose, device, facebook, login })
			{
				r.loadingViz = loading;
				r.chooseNickButton = chooseButton;
				r.checkingNicknameOverlay = checking;
				// LoadHub plays the popup out before the hub comes
				r.popupAnimation = popupAnim;
				r.playThisPopupClip = popupOut;
			}
			// a register button that gained access turns to the nickname page
			foreach (Interact_RegisterLogin r in new[] { device, facebook })
			{
				// For the two register buttons, nickIn plays on the nickname page.
				// enableBeforehand activates the page, which was built inactive, and
				// disableAfterwards hides the choice page.
				r.popupAnimation = nickAnim;
				r.playThisPopupClip = nickIn;
				r.enableBeforehand = nickPage;
				r.disableAfterwards = choice;
			}
			return p;
		}

		// ---------------- scene 9: the hub ----------------
		static void Hub()
		{
			MainCamera();
			GameObject root = Obj("Hub");
			OnlineHub hub = root.AddComponent<OnlineHub>();

			InteractableElement avatar = Button("Avatar", root.transform, -3, 6, 2f, 2f);
			avatar.buttonInteractableOnlyOnce = false;
			// The avatar button's own MeshRenderer is the surface that SocialPicLoader draws the
			// picture into.
			root.AddComponent<SocialPicLoader>().friendSocialPic = avatar.GetComponent<MeshRenderer>();
			hub.avatarButton = avatar;

			TextMesh nick = Text("HubNickname", root.transform, 1.5f, 7, "", 0);
			nick.gameObject.AddComponent<LocalizeThis>();
			// The nickname's UserTextMeshes lives on the nickname object, while level and XP are
			// both added to root. Root therefore ends up with one component that holds two
			// entries.
			UserTexts(nick.gameObject, UserTextMeshes.UserTextMeshType.hub_username, nick);
			UserTexts(root, UserTextMeshes.UserTextMeshType.hub_userLevel, Text("HubLevel", root.transform, 1.5f, 6, "", 0));
			UserTexts(root, UserTextMeshes.UserTextMeshType.hub_xpAll, Text("HubXP", root.transform, 1.5f, 5, "", 0));

			// the games list, pulled down to refresh
			GameObject view = Obj("HubView", root.transform);
			Anim(view, Clip("HubToCoopOut", 0.3f), Clip("CoopToHubIn", 0.3f));
			GameObject list = Obj("HubList", view.transform);
			// The list is the scrolled content and the view holds the scroller. With refreshHub
			// set, pulling down swaps the drag-down icon for the refresh icon, and PullDown below
			// finds that icon by its name, "RefreshIcon".
			ScrollableElement scroll = view.AddComponent<ScrollableElement>();
			scroll.scrollableRootElement = list.transform;
			scroll.springLike = true;
			scroll.refreshHub = true;
			scroll.scrollSpeed = 1f;
			scroll.hubRefreshIcon = Inactive(Obj("RefreshIcon", view.transform, 0, 4.5f));
			scroll.hubDragDownIcon = Obj("DragDownIcon", view.transform, 0, 4.5f);
			hub.hubView = view;
			// hubView and scrollableGames are the same object. The coop rows are placed under
			// CoopGames, at y -1 inside the list.
			hub.scrollableGames = view;
			hub.scrollableParent = Obj("CoopGames", list.transform, 0, -1).transform;
			hub.coopChooseCoopGamePrefab = CoopRowPrefab();	// Scenes.Coop.cs

			InteractableElement global = Button("Global", list.transform, 0, 2.5f, 4f, 1.2f);
			Text("GlobalText", global.transform, 0, 0, "Global", 924);
			Action<Interact_Online_GlobalMode>(global);
			GlobalButton(global);	// its curtain and wiggle (Scenes.Global.cs)
			hub.globalGameButton = global.transform;
			// The waiting overlay is an inactive child of the Global button, so it appears on that
			// button when it is activated.
			hub.globalGameButtonWaitingOverlay = Inactive(Obj("GlobalWaiting", global.transform));
			Interact_ScriptThing coop = Action<Interact_ScriptThing>(Button("NewCoop", list.transform, 0, 1f, 4f, 1.2f));
			coop.buttonType = Interact_ScriptThing.InteractScriptThing.startNewCoopGame;
			// The NewFriends marker starts inactive at the Coop button's upper right and is handed
			// to the script as inputCorrect.
			coop.inputCorrect = Inactive(Obj("NewFriends", coop.transform, 1.8f, 0.4f));
			Text("NewCoopText", coop.transform, 0, 0, "Coop", 925);
			hub.startNewCoopGameButton = coop.gameObject;
			coop.GetComponent<InteractableElement>().buttonInteractableOnlyOnce = false; // the friends view can be opened again

			hub.coopView = FriendsView(hub, root.transform); // Scenes.Friends.cs

			// At z -1 the curtain is drawn in front of the hub's content.
			GameObject curtain = Obj("LoadingDataCurtain", root.transform, 0, 0, -1);
			Anim(curtain, Clip("LoadingDataCurtain", 0.3f));
			hub.loadingDataCurtain = curtain;
			// Each call builds its own inactive overlay, so refreshing and creating a coop game
			// get separate visuals.
			hub.refreshingHubLoadingViz = LoadingViz("RefreshingHub", root.transform);
			hub.creatingCoopGameloadingViz = LoadingViz("CreatingCoopGame", root.transform);

			InteractableElement logout = Button("Logout", root.transform, 3, -6, 3f, 1f);
			Text("LogoutText", logout.transform, 0, 0, "Logout", 922);
			Interact_ScriptThing lo = Action<Interact_ScriptThing>(logout);
			lo.buttonType = Interact_ScriptThing.InteractScriptThing.logout;
			lo.switchInteractionAllowed = true;
		}

		static void UserTexts(GameObject holder, UserTextMeshes.UserTextMeshType type, TextMesh tm)
		{
			// Find-or-add: a second call on the same holder reuses its component and appends to
			// the same tms list instead of adding another component.
			UserTextMeshes u = holder.GetComponent<UserTextMeshes>() ?? holder.AddComponent<UserTextMeshes>();
			u.tms.Add(new UserTextMeshes.TextMeshClass { tmType = type, tmUpdateType = UserTextMeshes.TextMeshUpdateType.none, tm = tm });
		}

		static GameObject LoadingViz(string name, Transform parent)
		{
			// These overlays are built the same way as the popup's RegisterLoading: inactive, at z
			// -0.5, with LoadingIn and LoadingOut clips.
			GameObject g = Inactive(Obj(name, parent, 0, 0, -0.5f));
			Renderer(g);
			Anim(g, Clip("LoadingIn", 0.3f), Clip("LoadingOut", 0.3f));
			return g;
		}

		/// <summary>Pulls the hub's list down from a free point until the refresh icon shows (at most <c>seconds</c> of game
		/// time) and lets go (pull to refresh); true when the refresh icon showed before the finger lifted.</summary>
		public static bool PullDown(Host host, float seconds = 10f)
		{
			// The touch begins at 90% of the width and 60% of the height, on the right side of the
			// screen.
			Vector2 at = new Vector2(Screen.width * 0.9f, Screen.height * 0.6f);
			Input.QueueTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
			float end = Time.time + seconds;
			// Each pass moves the finger 12 pixels down, with no lower point than y 10, then steps
			// the engine and sleeps for one frame. On an 800-pixel-high screen the finger starts
			// at 480 and reaches 12 after 39 moves, where it stays at 10. The loop ends when
			// RefreshIcon is found or when the given seconds of Time.time have passed.
			while (Time.time < end && GameObject.Find("RefreshIcon") == null)
			{
				at.y = Mathf.Max(10f, at.y - 12f);
				Input.QueueTouches(new Touch { fingerId = 0, position = at, deltaPosition = new Vector2(0, -12f), phase = TouchPhase.Moved });
				Engine.Step();
				System.Threading.Thread.Sleep(host.FrameMs);
			}
			// The icon is checked before the finger lifts, because releasing the touch may start
			// the refresh and change what is shown.
			bool armed = GameObject.Find("RefreshIcon") != null;
			Input.QueueTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Ended });
			// The half-second wait gives the Ended touch time to be processed before the caller
			// continues.
			host.Wait(0.5f);
			return armed;
		}
	}
}
