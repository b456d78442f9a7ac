// The host's part of Unity for friends and push: the hub's friends view (OnlineHub.coopView, switched by the hub's
// NewCoop button and its Back button), the nickname search popup (Interact_SearchNick), the friend-request row and
// friend row prefabs the hub instantiates, and the ask-for-push popup prefab (OnlineData.aksForPushPopup). Only the
// objects and inspector fields that these scripts reach.
using System;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static partial class Scenes
	{
		// ---------------- scene 9: the friends view (built by Hub) ----------------
		static GameObject FriendsView(OnlineHub hub, Transform root)
		{
			GameObject view = Inactive(Obj("CoopView", root));
			Anim(view, Clip("HubToCoopIn", 0.3f), Clip("CoopToHubOut", 0.3f));
			// the rows are parented to scrollableFriends, which is the view itself: the list scrolls as a whole (its
			// header sits below the hub's avatar and nickname, which stay)
			ScrollableElement scroll = view.AddComponent<ScrollableElement>();
			scroll.scrollableRootElement = view.transform;
			scroll.scrollSpeed = 1f;
			scroll.removeOutOfScreenFriends = true;
			hub.scrollableFriends = view;
			hub.scrollableFriendsStart = Obj("FriendsStart", view.transform, 0, 2.8f).transform;
			hub.disableFriendsText = Text("FriendsText", view.transform, 0, 4.2f, "Friends", 923, 2f).gameObject;
			// without friends and Facebook permission: the link to Facebook (its friends who play become friends here)
			InteractableElement fb = Button("FacebookLink", view.transform, 0, -4, 6f, 1f);
			Text("FacebookLinkText", fb.transform, 0, 0, "Log in with Facebook to see your friends", 0, 6f);
			Action<Interact_ScriptThing>(fb).buttonType = Interact_ScriptThing.InteractScriptThing.lookForFacebookFriends;
			hub.noFbFriendsPermissionText = Inactive(fb.gameObject);
			hub.noFbFriendsAvailable = Inactive(Text("NoFacebookFriends", view.transform, 0, -4, "No friends yet", 0, 6f).gameObject);
			hub.friendRequestPrefab = FriendRequestRowPrefab();
			hub.coopFriendToChoosePrefab = FriendRowPrefab();

			InteractableElement back = Button("FriendsBack", view.transform, -3, 4.2f, 2f, 1f);
			back.buttonInteractableOnlyOnce = false;
			Text("FriendsBackText", back.transform, 0, 0, "Back", 908);
			Action<Interact_ScriptThing>(back).buttonType = Interact_ScriptThing.InteractScriptThing.fromCoopBackToHub;

			GameObject popup = SearchPopup(root);
			InteractableElement search = Button("SearchFriends", view.transform, 2.7f, 4.2f, 3f, 1f);
			search.buttonInteractableOnlyOnce = false;
			Text("SearchFriendsText", search.transform, 0, 0, "Search", 0);
			Interact_SearchNick open = Action<Interact_SearchNick>(search);
			open.buttonType = Interact_SearchNick.SearchButtonType.openNicknameFriendSearch;
			SearchFields(open, popup);

			// OnlineData lives in the boot scene; the push popup it shows after an upload (global or coop) comes from here
			OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
			if (od.aksForPushPopup == null) od.aksForPushPopup = PushPopupPrefab();
			return view;
		}

		/// <summary>The nickname search popup; the buttons' scripts share its parts (Interact_SearchNick's inspector fields).</summary>
		static GameObject SearchPopup(Transform root)
		{
			GameObject p = Inactive(Obj("SearchPopup", root, 0, 0, -2));
			Renderer(p);
			Anim(p, Clip("FriendsearchIn", 0.3f), Clip("FriendsearchOut", 0.3f));
			Text("SearchHeadline", p.transform, 0, 4, "Find a friend", 0, 6f);
			Text("SearchNickPreview", p.transform, 0, 2.5f, "Nickname...", 0);
			Inactive(Text("SearchNickname", p.transform, 0, 2.5f, "", 0, 6f).gameObject);
			Inactive(Obj("SearchVisuals", p.transform, 0, 1));
			Inactive(Text("NoHit", p.transform, 0, 0, "Nobody with this nickname", 0, 6f).gameObject);
			GameObject found = Inactive(Obj("NickFound", p.transform));
			Text("NickFoundText", found.transform, 0, 0, "Found", 0);
			Inactive(Text("AskVisuals", p.transform, 0, -1.5f, "Ask for friendship", 0, 6f).gameObject);
			Inactive(Text("RequestSent", p.transform, 0, -3, "Request sent", 0, 6f).gameObject);
			Inactive(Text("RequestFailed", p.transform, 0, -3, "Request failed", 0, 6f).gameObject);
			Inactive(Text("AlreadyCoop", p.transform, 0, -3, "You already play with this friend", 0, 6f).gameObject);
			Inactive(Text("AlreadySent", p.transform, 0, -3, "Request already sent", 0, 6f).gameObject);
			Inactive(Text("AlreadyFriends", p.transform, 0, -3, "Already friends", 0, 6f).gameObject);
			GameObject loading = Inactive(Obj("SearchLoading", p.transform, 0, 0, -0.5f));
			Renderer(loading);
			Anim(loading, Clip("LoadingIn", 0.3f), Clip("LoadingOut", 0.3f));

			InteractableElement[] buttons = {
				SearchButton("EnterNick", p.transform, 0, 2.5f, 6f, Interact_SearchNick.SearchButtonType.enterNicknameForSearch, true),
				SearchButton("SearchNick", p.transform, 0, 1, 3f, Interact_SearchNick.SearchButtonType.requestNicknameSearch, false),
				SearchButton("AskFriendship", p.transform, 0, -1.5f, 4f, Interact_SearchNick.SearchButtonType.askNicknameForFriendship, false),
				SearchButton("PlayWithFound", found.transform, 0, -0.8f, 3f, Interact_SearchNick.SearchButtonType.friendAsNewCoop, false),
				SearchButton("SearchAgain", p.transform, 0, -4.5f, 3f, Interact_SearchNick.SearchButtonType.startNewNicknameSearch, true),
				SearchButton("CloseSearch", p.transform, 3.5f, 4.5f, 1f, Interact_SearchNick.SearchButtonType.abort, true) };
			foreach (InteractableElement b in buttons) SearchFields(b.GetComponent<Interact_SearchNick>(), p);
			buttons[2].gameObject.SetActive(false);
			buttons[4].gameObject.SetActive(false);
			return p;
		}

		static InteractableElement SearchButton(string name, Transform parent, float x, float y, float w, Interact_SearchNick.SearchButtonType type, bool releasesInput)
		{
			InteractableElement b = Button(name, parent, x, y, w, 1f);
			b.buttonInteractableOnlyOnce = false;
			Text(name + "Text", b.transform, 0, 0, name, 0);
			Interact_SearchNick s = Action<Interact_SearchNick>(b);
			s.buttonType = type;
			// these cases leave input locked by the tap (the popup's own buttons stay the only ones allowed)
			s.switchInteractionAllowed = releasesInput;
			return b;
		}

		static void SearchFields(Interact_SearchNick s, GameObject p)
		{
			Transform t = p.transform;
			s.nicknameSearchPopup = p;
			s.searchForGameObject = t.Find("SearchNick").GetComponent<InteractableElement>();
			s.searchForVisuals = t.Find("SearchVisuals").gameObject;
			s.searchAgainObject = t.Find("SearchAgain").gameObject;
			s.previewNickTextToDisable = t.Find("SearchNickPreview").gameObject;
			s.loadingViz = t.Find("SearchLoading").gameObject;
			s.nicknameTm = t.Find("SearchNickname").GetComponent<TextMesh>();
			s.nicknameFoundObjects = t.Find("NickFound").gameObject;
			s.askForFriendship = t.Find("AskFriendship").gameObject;
			s.askForFriendshipVisuals = t.Find("AskVisuals").gameObject;
			s.noHitObjects = t.Find("NoHit").gameObject;
			s.friendshipRequestSuccessful = t.Find("RequestSent").gameObject;
			s.friendshipRequestFailed = t.Find("RequestFailed").gameObject;
			s.alreadyOpenCoopGame = t.Find("AlreadyCoop").gameObject;
			s.requestAlreadySent = t.Find("AlreadySent").gameObject;
			s.alreadyBefriended = t.Find("AlreadyFriends").gameObject;
		}

		/// <summary>A friend-request row (FriendRequest): the nickname, state indicators, accept, deny/block, remove, play.</summary>
		static GameObject FriendRequestRowPrefab()
		{
			GameObject p = Engine.NewPrefab("FriendRequestRow");
			FriendRequest fr = p.AddComponent<FriendRequest>();
			fr.buttonName = Text("RequestNick", p.transform, -2, 0, "", 0);
			fr.buttonName.gameObject.AddComponent<LocalizeThis>();
			fr.newRequestIndicator = Inactive(Text("NewRequest", p.transform, -4, 0, "new", 0, 1f).gameObject);
			fr.acceptedIndicator = Inactive(Text("Accepted", p.transform, 0.5f, 0, "friends", 0, 2f).gameObject);
			fr.waitingIndicator = Inactive(Text("Waiting", p.transform, 0.5f, 0, "waiting", 0, 2f).gameObject);
			fr.acceptButton = RequestButton(fr, p.transform, "Accept", 1.5f, Interact_FriendRequest.RequestEnum.accept).gameObject;
			// deny and block show together (state 1)
			fr.denyButton = Obj("DenyOrBlock", p.transform);
			RequestButton(fr, fr.denyButton.transform, "Deny", 2.7f, Interact_FriendRequest.RequestEnum.deny);
			// the game's code does not release input after a block (the row stays): the button's own setting releases it
			RequestButton(fr, fr.denyButton.transform, "Block", 3.9f, Interact_FriendRequest.RequestEnum.block).switchInteractionAllowed = true;
			fr.removeButton = RequestButton(fr, p.transform, "Remove", 3.5f, Interact_FriendRequest.RequestEnum.justRemove).gameObject;
			fr.playButton = RequestButton(fr, p.transform, "Play", 3.5f, Interact_FriendRequest.RequestEnum.justPlay).gameObject;
			return p;
		}

		static Interact_FriendRequest RequestButton(FriendRequest row, Transform parent, string name, float x, Interact_FriendRequest.RequestEnum type)
		{
			InteractableElement b = Button(name, parent, x, 0, 1.1f, 0.8f);
			Text(name + "Text", b.transform, 0, 0, name, 0, 1f);
			Interact_FriendRequest r = Action<Interact_FriendRequest>(b);
			r.buttonType = type;
			r.requestScript = row;
			return r;
		}

		/// <summary>A friend row (Interact_Online_Friend): tap to start a coop game with that friend.</summary>
		static GameObject FriendRowPrefab()
		{
			GameObject p = Engine.NewPrefab("FriendRow");
			Renderer(p);
			p.AddComponent<BoxCollider>().size = new Vector3(8f, 0.9f, 0.1f);
			InteractableElement ie = p.AddComponent<InteractableElement>();
			ie.buttonStateAnim = InteractableElement.DoOnButtonEnum.changeTextures;
			Interact_Online_Friend f = Action<Interact_Online_Friend>(ie);
			f.buttonName = Text("FriendNick", p.transform, -1, 0.15f, "", 0);
			f.buttonName.gameObject.AddComponent<LocalizeThis>();
			f.fbName = Text("FriendFbName", p.transform, -1, -0.25f, "", 0);
			f.fbName.gameObject.SetActive(false);
			f.fbName.gameObject.AddComponent<LocalizeThis>();
			f.newFriendIndicator = Inactive(Text("NewFriend", p.transform, 3.5f, 0, "new", 0, 1f).gameObject);
			GameObject pic = Obj("FriendPic", p.transform, -3.5f, 0, -0.1f);
			p.AddComponent<SocialPicLoader>().friendSocialPic = Renderer(pic);
			return p;
		}

		/// <summary>The ask-for-push popup: OnlineData finds its two buttons' Action children by path and points them at
		/// AllowPush/DenyPush; each button then closes the popup.</summary>
		static GameObject PushPopupPrefab()
		{
			GameObject p = Engine.NewPrefab("AskForPushPopup");
			Renderer(p);
			Anim(p, Clip("push_in", 0.3f));
			Text("PushText", p.transform, 0, 2, "Get a message when it is your turn?", 0, 6f);
			PushButton(p, "Button - I Want Push", "Yes", -1.5f);
			PushButton(p, "Button - No thanks", "No", 1.5f);
			return p;
		}

		static void PushButton(GameObject popup, string name, string text, float x)
		{
			InteractableElement b = Button(name, popup.transform, x, -1, 2.5f, 1f);
			Text(name + "Text", b.transform, 0, 0, text, 0);
			GameObject action = Obj("Action", b.transform);
			Interact_CallFunction call = action.AddComponent<Interact_CallFunction>();
			b.doAllThis = new[] { new InteractableElement.InteractionBehaviour { doThis = call, doSo = InteractableElement.HowWeDo.justRun } };
			Action<Interact_DisableGameObjects>(b).toDisable = new[] { popup };
		}
	}
}
