// The host's part of Unity: builds each scene that the game loads, with the real classes and only the objects and
// inspector fields that the code reaches on a job's path. Scene numbers are the ones the code uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Builds scene <c>index</c>; set as Engine.SceneBuilder.</summary>
		public static void Build(int index)
		{
			switch (index)
			{
				case 0: Boot(); break;
				case 1: Menu(); break;
				default:
					Action b;
					if (sceneBuilders != null && sceneBuilders.TryGetValue(index, out b)) b();
					else { Console.Error.WriteLine("[host] scene " + index + " is not built by the host"); MainCamera(); }
					break;
			}
		}

		// The later scenes (modes, triumph, online) and what they add to the menu, each job in a file of its own that
		// registers here from a static field (no initializer on these two: the files' initializers run in any order).
		static Dictionary<int, Action> sceneBuilders;
		static List<Action<Transform>> menuExtras;
		static bool RegisterScene(int index, Action build)
		{
			if (sceneBuilders == null) sceneBuilders = new Dictionary<int, Action>();
			sceneBuilders[index] = build;
			return true;
		}
		static bool RegisterMenuExtra(Action<Transform> add)
		{
			if (menuExtras == null) menuExtras = new List<Action<Transform>>();
			menuExtras.Add(add);
			return true;
		}

		/// <summary>Starts the game as Unity does: scene 0 before the first frame. The game's addresses point at this machine:
		/// the server (GAME_SERVER_URL, else the server stand-in's own default), the profile pictures (the sign-in stand-in's)
		/// and the host pinged after a request's timeout (GAME_PING_ADDRESS, else 127.0.0.1).</summary>
		public static void Start()
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			SetServer(string.IsNullOrEmpty(server) ? "http://127.0.0.1:8088/" : server);
			SocialPicLoader.GraphAdress = Facebook.Unity.GraphPictures.Address;
			string ping = Environment.GetEnvironmentVariable("GAME_PING_ADDRESS");
			OnlineData.PingAdress = string.IsNullOrEmpty(ping) ? "127.0.0.1" : ping;
			Engine.SceneBuilder = Build;
			Engine.LoadSceneNow(0);
		}

		/// <summary>Points the game at a server (the setting GAME_SERVER_URL).</summary>
		public static void SetServer(string url)
		{
			System.Reflection.FieldInfo f = typeof(OnlineData).GetField("ServerAdress");
			if (f != null && !f.IsLiteral) f.SetValue(null, url.EndsWith("/") ? url : url + "/");
		}

		// ---------------- scene 0: boot and splash ----------------
		static void Boot()
		{
			MainCamera();
			PlaceholderArt();

			GameObject loca = Obj("Localisation");
			loca.tag = "LocaObject";
			loca.AddComponent<Localisation>().csvFile = new TextAsset(File.ReadAllText(ResourcePath("Localisation.csv")));

			GameObject online = Obj("OnlineObject");
			online.tag = "OnlineTag";
			UserProfile user = online.AddComponent<UserProfile>();
			for (int i = 0; i < 20; i++)
				user.userLevelCaps.Add(new UserProfile.UserUnlocksClass { xp = 25 * (i + 1) * (i + 2), isPic = new UserProfile.PicUnlockLevelUpClass { picId = i + 1, picName = "unlock" + (i + 1), categories = new List<int>() }, isShare = new UserProfile.ShareScreenPrefabClass() });
			online.AddComponent<Purchy>();
			online.AddComponent<RateAppStuff>().rateAppScreen = RateAppPrefab();
			OnlineData od = online.AddComponent<OnlineData>();
			od.sslCertificateObj = new TextAsset(File.ReadAllBytes(ResourcePath("server-certificate.pem")));
			od.genericPopupDebugPrefab = PopupPrefab();
			od.premiumPopup = PremiumPrefab();
			od.genericCurtainVerticalPrefab = CurtainPrefab();
			od.loadingOverlay = LoadingPrefab();

			Obj("MusicObserver").AddComponent<MusicObserver>();

			GameObject input = Obj("InputManager");
			input.tag = "InputScript";
			input.AddComponent<InputManagerScript>();

			GameObject triples = Obj("FrontendTriples");
			FrontendTriples ft = triples.AddComponent<FrontendTriples>();
			typeof(FrontendTriples).GetField("SerializedCategories", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(ft, LoadCategories());

			Obj("SplashScreen").AddComponent<SplashScreen>();
		}

		/// <summary>The pictures' art lives in persistentDataPath/ZippedJPGs.zip, which the installed app brings along. The art is
		/// not here: a blank placeholder stands in for each photo of the categories (made once, when the file is missing), each
		/// of its own flat colour, so that a picture's label (PictureLabel) names the same picture on every phone.</summary>
		static void PlaceholderArt()
		{
			string zipPath = Path.Combine(Application.persistentDataPath, "ZippedJPGs.zip");
			if (File.Exists(zipPath)) return;
			using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.Open(zipPath, System.IO.Compression.ZipArchiveMode.Create))
				foreach (CategoryClass c in LoadCategories())
					foreach (PicClass p in c.pics)
						if (!p.isText)
						{
							Texture2D blank = new Texture2D(16, 16);
							blank.SetPixels32(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(new Color32((byte)(60 * (p.udid % 100)), (byte)(25 * (p.udid / 100 % 11)), 128, 255), 256)));
							byte[] jpg = blank.EncodeToJPG();
							using (Stream st = zip.CreateEntry(Path.GetFileName(p.path)).Open()) st.Write(jpg, 0, jpg.Length);
						}
		}

		/// <summary>The picture categories (src/Resources/Categories.json), as the inspector list would hold them.</summary>
		public static List<CategoryClass> LoadCategories()
		{
			JsonSerializerOptions o = new JsonSerializerOptions { IncludeFields = true };
			return JsonSerializer.Deserialize<List<CategoryClass>>(File.ReadAllText(ResourcePath("Categories.json")), o);
		}

		// ---------------- scene 1: the menu ----------------
		static void Menu()
		{
			MainCamera();
			GameObject root = Obj("Menu");

			GameObject logo = Obj("Logo", root.transform, 0, 6);
			Renderer(logo);
			LogoAnimation la = logo.AddComponent<LogoAnimation>();
			la.logoIn = Clip("LogoIn", 1f);
			la.logoIdle = Clip("LogoIdle", 2f);
			la.logoAnim = Anim(logo, la.logoIn, la.logoIdle);

			GameObject curtain = Obj("Curtain", root.transform, 0, 0, -1);
			InitialSceneAnimation isa = curtain.AddComponent<InitialSceneAnimation>();
			isa.anim = Anim(curtain, Clip("CurtainUp", 1f));

			MenuButton(root.transform, "Versus", 900, 0, 3).loadSceneNr = 4;
			MenuButton(root.transform, "Burst", 901, 0, 1.5f).loadSceneNr = 5;
			MenuButton(root.transform, "Telephone", 902, 0, 0).loadSceneNr = 6;
			Interact_LoadLevel premium = MenuButton(root.transform, "Premium", 929, 0, -1.5f);
			premium.loadSceneNr = 4;
			premium.isPremiumContent = true;

			GameObject info = Inactive(Obj("InfoPanel", root.transform, 0, -5));
			Text("InfoText", info.transform, 0, 0, "Info");
			InteractableElement infoButton = Button("Info", root.transform, 3, -5, 1.5f, 1f);
			infoButton.buttonInteractableOnlyOnce = false;
			Interact_SwitchGameObject sw = Action<Interact_SwitchGameObject>(infoButton);
			sw.toEnable = info;
			sw.disableThis = false;
			sw.switchInteractionAllowed = true;

			InteractableElement soundButton = Button("Sound", root.transform, -3, -5, 1.5f, 1f);
			soundButton.buttonInteractableOnlyOnce = false;
			Interact_Sound snd = Action<Interact_Sound>(soundButton);
			snd.ac = new AudioClip { name = "Click", length = 0.3f };
			snd.vol = 1f;
			snd.switchInteractionAllowed = true;

			if (menuExtras != null) foreach (Action<Transform> add in menuExtras) add(root.transform);
		}

		static Interact_LoadLevel MenuButton(Transform parent, string name, uint locaId, float x, float y)
		{
			InteractableElement b = Button(name, parent, x, y, 4f, 1.2f);
			Text(name + "Text", b.transform, 0, 0, name, locaId);
			return Action<Interact_LoadLevel>(b);
		}

		// ---------------- prefabs of the OnlineTag object ----------------
		/// <summary>OnlineData.ShowLocalizedPopup's popup: Headline, Text, Button1/RateNowButton, Button2/NoButton.</summary>
		static GameObject PopupPrefab()
		{
			GameObject p = Engine.NewPrefab("GenericPopup");
			Renderer(p);
			Anim(p, Clip("popup_in", 0.3f));
			Text("Headline", p.transform, 0, 2, "", 0).gameObject.AddComponent<LocalizeThis>();
			Text("Text", p.transform, 0, 0.5f, "", 0, 6f).gameObject.AddComponent<LocalizeThis>();
			PopupButton(p, "Button1", "RateNowTEXT", "RateNowButton", -1.5f);
			PopupButton(p, "Button2", "NoTEXT", "NoButton", 1.5f);
			return p;
		}
		static void PopupButton(GameObject popup, string holder, string text, string button, float x)
		{
			GameObject h = Obj(holder, popup.transform, x, -2);
			Text(text, h.transform, 0, 0, "");
			InteractableElement b = Button(button, h.transform, 0, 0);
			Action<Interact_CallFunction>(b);
			Action<Interact_DisableGameObjects>(b).toDisable = new[] { popup };
		}

		/// <summary>The premium offer: buy, restore, no thanks (Interact_IAP).</summary>
		static GameObject PremiumPrefab()
		{
			GameObject p = Engine.NewPrefab("PremiumPopup");
			Renderer(p);
			Text("PremiumText", p.transform, 0, 2, "Premium", 929);
			Action<Interact_IAP>(Button("Buy", p.transform, -2.5f, -1)).iapButton = Interact_IAP.IAPEnum.buyPremium;
			Action<Interact_IAP>(Button("Restore", p.transform, 0, -1)).iapButton = Interact_IAP.IAPEnum.restorePurchases;
			Action<Interact_IAP>(Button("NoThanks", p.transform, 2.5f, -1)).iapButton = Interact_IAP.IAPEnum.noThanks;
			return p;
		}

		static GameObject CurtainPrefab()
		{
			GameObject p = Engine.NewPrefab("CodedCurtain");
			Renderer(p);
			Anim(p, Clip("CurtainDown", 0.5f));
			return p;
		}

		static GameObject LoadingPrefab()
		{
			GameObject p = Engine.NewPrefab("LoadingOverlay");
			Renderer(p);
			Anim(p, Clip("LoadingIn", 0.3f), Clip("LoadingOut", 0.3f));
			return p;
		}

		static GameObject RateAppPrefab()
		{
			GameObject p = Engine.NewPrefab("RateApp");
			Renderer(p);
			Anim(p, Clip("rate_in", 0.3f));
			Text("RateText", p.transform, 0, 1, "Rate", 0);
			return p;
		}
	}
}
