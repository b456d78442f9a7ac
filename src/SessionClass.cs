/*
 * Picks the picture triple for each round of a session and loads its images. GetTriple reads the
 * round's filters from allRounds and lets one ChooseFrom overload fill the shared possibleCats
 * list across frames. It then drops sets still locked for the player, and
 * UseProbabilityAndOccurence picks one, favouring sets shown least often, which goes to
 * Game.SetTriple as a TripleClass. Show counts are loaded by LoadProbabilites into
 * allTripleOccurences and kept in PlayerPrefs under the tpl_ prefix, so LoadProbabilites must run
 * before GetTriple. LoadTextures turns the chosen pictures into textures read from a zip archive,
 * or rendered from localised text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SessionClass : MonoBehaviour 
{
	/// <summary>
	/// Key prefix for the per-set show counter in PlayerPrefs; the full key is this prefix followed
	/// by the set's udid.
	/// </summary>
	public const string TripleOccurencPrefix = "tpl_";
	/// <summary>
	/// Number of loop steps the filter and counter coroutines take before giving up one frame;
	/// ShouldYield1 fires on the 91st call after a reset.
	/// </summary>
	private const uint yieldEvery = 90;
	/// <summary>
	/// One entry per round; GetTriple clamps the round index into this array, so rounds past the
	/// end reuse the last entry.
	/// </summary>
	[SerializeField] public Session[] allRounds;
	[Range(0f, 100f)] public uint probability = 50;
	[Range(0f, 1000f)] public uint probablilityOverdose;
	public bool justShowCertainRoundsAfterUpdate;
	public int versionNr = 13;
	public int numberOfOccurences;
	/// <summary>
	/// Filters for one round. An empty array means that filter is not applied, and when all four
	/// are empty every set is a candidate.
	/// </summary>
	[System.Serializable] public class Session
	{
		private SessionThemeEnum sessionType;
		public CategoryClass.Difficulty[] possibleDifficultiesThisRound;
		public CategoryClass.ThemeEnum[] themesAllowed;
		public CategoryClass.ChanceModifier[] possibleChances;
		public CategoryClass.TriplePack[] chooseOnlyFromThisUpdates;
	}
	[Range(0f, 100f)] public uint updateProbability;
	public SessionUpdates sessionUpdate;
	public string sessionName = "TypeNameHere";
	public TextMesh debugSession;
	/// <summary>
	/// Step counters for ShouldYield1 and ShouldYield2; GetTriple resets both before filtering, and
	/// either method resets both when it fires.
	/// </summary>
	uint yieldCounter1, yieldCounter2;

	#region SessionVariables
	/// <summary>
	///		These variables are then used in Get Triples
	/// </summary>
	List<CategoryClass.Difficulty> possibleDifficulty;
	List<CategoryClass.ThemeEnum> possibleThemes;
	List<CategoryClass.ChanceModifier> possibleChances;
	List<CategoryClass.TriplePack> useThisTriples;
	/// <summary>
	/// Candidate list written by whichever ChooseFrom overload ran last and read by GetTriple once
	/// it finishes; GetTriple sets it to null at the end.
	/// </summary>
	List<CategoryClass> possibleCats;
	/// <summary>
	/// The same list object the caller passed to GetTriple, so removing the chosen set here also
	/// removes it from the caller's list.
	/// </summary>
	List<CategoryClass> allCats;
	/// <summary>
	/// Copy of the last chosen set that shares the pics array with its source; it stays null until
	/// a triple has been chosen.
	/// </summary>
	CategoryClass previouslyChoosenCat;
	#endregion

	/// <summary>
	/// Show count per set udid, filled by LoadProbabilites and raised by IncreaseOccurence.
	/// </summary>
	List<TripleOccurence> allTripleOccurences;

	/// ___________________ Get Variables from outside _____________

	public uint GetProbability() {return probability + probablilityOverdose;}
	/// <summary>
	/// Number of configured rounds; GetTriple reuses the last one for any higher round.
	/// </summary>
	public int GetRounds()
	{
		return allRounds.Length;
	}
	/// ___________________ Get Variables from outside end _____________

	public IEnumerator GetDefinedTriple(List<CategoryClass> allCatsRef, int udid, Game gameScript, int correctPic, Texture2D mimicedStrangerPic)
	{
		// Linear search for the set with the given udid; the first match is sent to the game and
		// the coroutine ends without waiting a frame.
		int l = allCatsRef.Count, x = 0;
		CategoryClass choosenCat;
		Game.TripleClass tc;
		while(x < l)
		{
			if(allCatsRef[x].udid == udid)
			{
				Debug.Log("Found triple with udid "+udid);
				choosenCat = allCatsRef[x];
				tc = new Game.TripleClass();
				tc.picUdids = new int[3] {choosenCat.pics[0].udid, choosenCat.pics[1].udid, choosenCat.pics[2].udid};
				tc.picPaths = new string[3] {choosenCat.pics[0].path, choosenCat.pics[1].path, choosenCat.pics[2].path};

				// A negative correctPic means none was given, so the first picture is marked
				// correct.
				if(correctPic > -1)
				{
					tc.correctTexture = correctPic;
				} else
				{
					tc.correctTexture = 0;
				}
				// The set's udid becomes the triple's uid; the fallback below uses 0 instead.
				tc.uid = (uint)choosenCat.udid;
				tc.mimicedPic = mimicedStrangerPic;
				gameScript.SetTriple(tc);
				// Records the pick for ChoosenCategoryPics; the pics array is shared, not copied.
				previouslyChoosenCat = new CategoryClass(choosenCat.udid);
				previouslyChoosenCat.pics = choosenCat.pics;
				previouslyChoosenCat.difficulty = choosenCat.difficulty;
				previouslyChoosenCat.chanceModi = choosenCat.chanceModi;
				previouslyChoosenCat.theme = choosenCat.theme;
				previouslyChoosenCat.triplePack = choosenCat.triplePack;
				yield break;
			}
			x++;
		}
		if(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>()) {
			Debug.LogWarning("NO triple with udid "+udid+" found!!! Return first triple ever");
		} else {
			Debug.LogWarning("NO triple with udid "+udid+" found!!! Return first triple ever");
		}
		// No set had the udid, so the first set in the list is sent, with uid 0 and correctTexture
		// left at its default.
		choosenCat = allCatsRef[0];
		tc = new Game.TripleClass();
		tc.picUdids = new int[3] {choosenCat.pics[0].udid, choosenCat.pics[1].udid, choosenCat.pics[2].udid};
		tc.picPaths = new string[3] {choosenCat.pics[0].path, choosenCat.pics[1].path, choosenCat.pics[2].path};
		tc.mimicedPic = mimicedStrangerPic;
		tc.uid = 0;
		gameScript.SetTriple(tc);
		previouslyChoosenCat = new CategoryClass(choosenCat.udid);
		previouslyChoosenCat.pics = choosenCat.pics;
		previouslyChoosenCat.difficulty = choosenCat.difficulty;
		previouslyChoosenCat.chanceModi = choosenCat.chanceModi;
		previouslyChoosenCat.theme = choosenCat.theme;
		previouslyChoosenCat.triplePack = choosenCat.triplePack;
		yield break;
	}

	public IEnumerator GetTriple(List<CategoryClass> allCatsRef, int round, Game gameScript, bool onlineMode = false)
	{
		Debug.Log("______ SessionClass:GetTriple ______");
		allCats = allCatsRef;
		// Clamp keeps the index inside the array: with three rounds, round 7 becomes 2 and round
		// -1 becomes 0.
		int clampedRound = Mathf.Clamp(round, 0, allRounds.Length-1);
		Debug.Log("round ("+round+") clamped to "+clampedRound);
		// The round's arrays are copied into lists so the ChooseFrom overloads can call Contains;
		// these fields are nulled again at the end.
		possibleDifficulty = new List<CategoryClass.Difficulty>(allRounds[clampedRound].possibleDifficultiesThisRound);
		possibleThemes = new List<CategoryClass.ThemeEnum>(allRounds[clampedRound].themesAllowed);
		possibleChances = new List<CategoryClass.ChanceModifier>(allRounds[clampedRound].possibleChances);
		useThisTriples = new List<CategoryClass.TriplePack>(allRounds[clampedRound].chooseOnlyFromThisUpdates);
		yieldCounter1 = 0;
		yieldCounter2 = 0;
		// Each non-empty filter is passed on and each empty one left out, so the overload that
		// takes exactly the non-empty filters runs. For example, difficulties and chances set but
		// themes and packs empty calls ChooseFrom(difficulty, chances).
		if(possibleDifficulty.Count > 0) // Difficulty ist angegebn
		{
			if(possibleThemes.Count > 0) // nonSpecial
			{
				if(possibleChances.Count > 0) //  Chance
				{
					if(useThisTriples.Count > 0) // update type
						yield return StartCoroutine(ChooseFrom(possibleDifficulty, possibleThemes, possibleChances, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleDifficulty, possibleThemes, possibleChances));
				} else {
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(possibleDifficulty, possibleThemes, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleDifficulty, possibleThemes));
				}

			} else { // special
				if(possibleChances.Count > 0) //  Chance
				{
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(possibleDifficulty,possibleChances, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleDifficulty,possibleChances));
				} else {
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(possibleDifficulty, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleDifficulty));
				}
			}
		} else { // Jeder Stufe ist möglich
			if(possibleThemes.Count > 0) // nonSpecial
			{
				if(possibleChances.Count > 0) //  Chance
				{
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(possibleThemes, possibleChances, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleThemes, possibleChances));
				} else {
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(possibleThemes, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleThemes));
				}
			} else { // special
				if(possibleChances.Count > 0) //  Chance
				{
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(possibleChances, useThisTriples));
					else
						yield return StartCoroutine(ChooseFrom(possibleChances));
				} else {
					if(useThisTriples.Count > 0)
						yield return StartCoroutine(ChooseFrom(useThisTriples));
					else
						ChooseFrom();						
				}
			}
		}

		// If the filters leave nothing, every set becomes a candidate and only the show counts
		// steer the choice.
		if(possibleCats == null || possibleCats.Count < 1) {
			Debug.Log("Did NOT found a possible category to choose from. Using occurency probablity to choose from all");
			possibleCats = new List<CategoryClass>(allCats);
		} else {
			Debug.Log("Found "+possibleCats.Count+" possibles categories.");
		}

		// Locked sets are removed only after filtering, so a round whose matches are all locked
		// reaches the fallback below.
		RemoveUnlocks(ref possibleCats);
		// When every candidate is still locked, the unlocked sets among all sets are the candidates.
		if(possibleCats.Count < 1) {
			possibleCats = new List<CategoryClass>(allCats);
			RemoveUnlocks(ref possibleCats);
		}
		// Weighted draw that also raises the chosen set's show count.
		CategoryClass choosenCat = UseProbabilityAndOccurence(ref possibleCats);
		Debug.Log("choosenCat "+choosenCat.udid);

		Game.TripleClass tc = new Game.TripleClass();
		previouslyChoosenCat = new CategoryClass(choosenCat.udid);
		previouslyChoosenCat.pics = choosenCat.pics;
		previouslyChoosenCat.difficulty = choosenCat.difficulty;
		previouslyChoosenCat.chanceModi = choosenCat.chanceModi;
		previouslyChoosenCat.theme = choosenCat.theme;
		previouslyChoosenCat.triplePack = choosenCat.triplePack;

		#region Choose CorrectPic
		// Udids and paths are copied in picture order, so correctTexture values 0 to 2 index these
		// arrays.
		tc.picUdids = new int[3] {choosenCat.pics[0].udid, choosenCat.pics[1].udid, choosenCat.pics[2].udid};
		tc.picPaths = new string[3] {choosenCat.pics[0].path, choosenCat.pics[1].path, choosenCat.pics[2].path};
		tc.uid = (uint)choosenCat.udid;

		// With a difficulty filter and pictures of mixed difficulty, the first picture whose
		// difficulty is allowed is the correct one: difficulties [A, B, A] with only B allowed
		// give index 1. If all three share a difficulty, or no filter is set, the index is random
		// in 0 to 2, because Random.Range with int bounds excludes the upper bound.
		if(possibleDifficulty.Count > 0)
		{
			if(choosenCat.difficulty[0] == choosenCat.difficulty[1] && choosenCat.difficulty[1] == choosenCat.difficulty[2])
			{
				tc.correctTexture = Random.Range(0, 3);
			} else {
				int useThis = 0;
				foreach(CategoryClass.Difficulty diff in choosenCat.difficulty)
				{
					if(possibleDifficulty.Contains(diff)) 
					{
						tc.correctTexture = useThis;
						break;
					}
					useThis++;
				}
			}
		} else {
			tc.correctTexture = Random.Range(0, 3);
		}
		Debug.Log("correctPic " + tc.correctTexture );
		#endregion

		// Dont remove in online mode
		if(!FindObjectOfType<OnlineModi>())
		{
			 // Removing the set from the shared list keeps it from being drawn again in later
			 // rounds; this is skipped while an OnlineModi object exists.
			 allCats.Remove (choosenCat);
		}
		// SetTriple runs one frame after the choice, and the fields are cleared one frame after
		// that.
		yield return null;
		gameScript.SetTriple(tc);
		yield return null;

		// Clearing these drops the reference to the caller's list, so each GetTriple call starts
		// from fresh state.
		possibleDifficulty = null;
		possibleThemes = null;
		possibleChances = null;
		useThisTriples = null;
		possibleCats = null;
		allCats = null;
	}
	public PicClass[] ChoosenCategoryPics()
	{
		// Returns the shared pics array of the last chosen set; previouslyChoosenCat is null until
		// a triple has been chosen.
		return previouslyChoosenCat.pics;
	}

	/// <summary>
	/// For each unlock entry with a positive picId whose XP the player has not reached, every set
	/// listed in that entry's categories is removed. RemoveAt shifts later items down, so i and
	/// countMax are stepped back to recheck the item that moved into slot i. A UserProfile must
	/// exist in the scene.
	/// </summary>
	void RemoveUnlocks(ref List<CategoryClass> cats)
	{
		int countMax = cats.Count;
		UserProfile up = FindObjectOfType<UserProfile>();
		foreach(UserProfile.UserUnlocksClass uuc in up.userLevelCaps) {
			if(uuc.isPic.picId > 0 && up.GetUserXP() < uuc.xp)
			{
				for(int i = 0; i < countMax; i++)
				{
					if(uuc.isPic.categories.Contains(cats[i].udid))
					{
						cats.RemoveAt(i);
						i--;
						countMax--;
					}
				}
			}
		}
	} // end rmove

	#region Load textures
	public Object[] LoadTextures(PicClass[] picsToLoad)
	{
		// Three slots, filled in the order of picsToLoad; a text picture leaves its slot null.
		Object[] textures = new Object[3];

		int counter = 0;
		foreach(PicClass pc in picsToLoad) 
		{
			if(!pc.isText)
			{
				// Turns a path into an archive entry name: the first character is dropped, the
				// name is cut at the first dot, and only the part after the last slash is kept, so
				// "/a/b/cat_01.jpg" gives "cat_01".
				string imageName = pc.path.Remove(0,1);
				imageName = imageName.Substring(0, imageName.IndexOf('.'));
				int lastValue = imageName.LastIndexOf('/')+1;
				imageName = imageName.Substring(lastValue, imageName.Length-lastValue);
				textures[counter] = DecompressPictures(imageName);

				// If no texture came back, a random name from this fixed list is tried, and a copy
				// of Unity's black texture is the last resort.
				if(textures[counter] == null)
				{
					Debug.Log("Decompression failed.");
					string[] emogisIfFailed = new string[]{"abstrakt_15","model1_11b_scham", "model1_33_Skandal","diabolisches_grinsen_b", "emoticon_a6_wut", "fruits_12", "model2_14_hypno", "Model2_0727_Verachtung", "majus_04", "rohrschach_05", "stoneFace_014", "model3_06_positivUeberrascht", "model3_27_besorgt", "model3_a2_froehlich", "tiere_016", "tiere_062", "tiere_098", "Verzweiflung_02"};
					textures[counter] = (DecompressPictures(emogisIfFailed[Random.Range(0, emogisIfFailed.Length)]));

					if(textures[counter] == null)
					{
						textures[counter] = Object.Instantiate(Texture2D.blackTexture);
					}

				}
			} else {
				Debug.Log("Changed Text-Object to 'null' to check whether extracted should be = false");
				textures[counter] = null; // Need to do this so it doesnt use the old picture
				// The text is drawn by a separate cloned renderer keyed by the slot number, not
				// returned in this array.
				GetTextureFromText(pc.textID, counter);

			}
			counter++;
		}
		// Warns when picsToLoad did not hold exactly three entries.
		if(counter != 3)
		{
			Debug.LogWarning("Load Textures did not run 3 times!");
		}
		return textures;
	} // End LoadTextures

	/// <summary>
	/// Single-picture form of LoadTextures with the same name handling and slot 0 for text, but
	/// without the fallback name list.
	/// </summary>
	public Object LoadTextures_MimicOnly(PicClass picsToLoad)
	{
		Object tex;
		if(!picsToLoad.isText)
		{
			string imageName = picsToLoad.path.Remove(0,1);
			imageName = imageName.Substring(0, imageName.IndexOf('.'));
			int lastValue = imageName.LastIndexOf('/')+1;
			imageName = imageName.Substring(lastValue, imageName.Length-lastValue);
			tex = DecompressPictures(imageName);

		} else {
			Debug.Log("Changed Text-Object to 'null' to check whether extracted should be = false");
			tex = null; // Need to do this so it doesnt use the old picture
			GetTextureFromText(picsToLoad.textID, 0);
		}
		return tex;
	} // End LoadTextures
	/// <summary>
	/// Static form of DecompressPictures, callable without an instance: reads
	/// "&lt;fileName&gt;.jpeg" from ZippedJPGs.zip in the persistent data folder.
	/// </summary>
	public static Object GetUnlockPic(string fileName)
	{
		string ZIPFILE = Application.persistentDataPath + "/ZippedJPGs.zip";
		fileName += ".jpeg";
		byte[] buf = lzip.entry2Buffer(ZIPFILE, fileName, null);


		// NULL CHECK
		if(buf == null || buf.Length == 0)
		{
			Debug.Log("decompression failed!");
			return new Texture2D (2, 2, TextureFormat.RGB24, false);
		}


		Debug.Log("extracted " + buf.Length + " bytes");

		Texture2D tex = new Texture2D (2, 2, TextureFormat.RGB24, false);

		if (tex.LoadImage (buf))
			return tex;


		Debug.Log ("Load image failed. Try again");
		return Object.Instantiate(Texture2D.blackTexture);
	}
	/// <summary>
	/// Reads the entry's bytes through lzip. An empty or missing buffer gives a blank 2x2 RGB24
	/// texture. LoadImage resizes the texture to the decoded image, and if decoding fails a copy of
	/// the black texture is returned instead.
	/// </summary>
	Object DecompressPictures(string fileName)
	{
		string ZIPFILE = Application.persistentDataPath + "/ZippedJPGs.zip";
		fileName += ".jpeg";
		byte[] buf = lzip.entry2Buffer(ZIPFILE, fileName, null);

		// NULL CHECK
		if(buf == null || buf.Length == 0)
		{
			Debug.Log("decompression failed!");
			return new Texture2D (2, 2, TextureFormat.RGB24, false);
		}


		Debug.Log("extracted " + buf.Length + " bytes");

		Texture2D tex = new Texture2D (2, 2, TextureFormat.RGB24, false);

		if (tex.LoadImage (buf))
			return tex;


		Debug.Log ("Load image failed. Try again");
		return Object.Instantiate(Texture2D.blackTexture);
	}
	#endregion

	#region render textures from text
	void GetTextureFromText(uint textID, int picNr)
	{
		Debug.Log("Get TextureFromText "+textID+", "+picNr);
		// Clones the whole hierarchy holding the TextToRenderTexture component, starting from its
		// root, so each call creates a new object.
		GameObject go = FindObjectOfType<TextToRenderTexture>().gameObject.GetComponent<Transform>().root.gameObject;
		go = Instantiate(go);
		// Slot 0 moves 50 units right, slot 1 moves 40 and any other slot moves 30, so clones for
		// different slots sit at different x positions.
		if(picNr == 0)
		{
			go.GetComponent<Transform>().position += Vector3.right*50;
		} else if(picNr == 1) 
		{
			go.GetComponent<Transform>().position += Vector3.right*40;
		} else {
			go.GetComponent<Transform>().position += Vector3.right*30;
		}
		string textToRender = GetTextFromTextID(textID);			
		go.GetComponent<TextToRenderTexture>().RenderText(textToRender, picNr);
	}
	string GetTextFromTextID(uint textID)
	{
		// Looks up the text through the scene's Localisation with -1 and the "t" key as shown.
		return FindObjectOfType<Localisation>().GetString(textID, -1, "t"); // Text value
	}
	#endregion

	#region Distribution
	/// <summary>
	/// Counts a step and returns true on every 91st call since the last reset, clearing both
	/// counters; the filter coroutines give up one frame when it does.
	/// </summary>
	bool ShouldYield1()
	{
		yieldCounter1++;
		if(yieldCounter1 > yieldEvery) 
		{
			yieldCounter1 = 0;
			yieldCounter2 = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same counting on the second counter; both methods reset both counters when they fire.
	/// </summary>
	bool ShouldYield2()
	{
		yieldCounter2++;
		if(yieldCounter2 > yieldEvery) 
		{
			yieldCounter1 = 0;
			yieldCounter2 = 0;
			return true;
		}
		return false;
	}


	/// <summary>
	/// A set passes when one of its difficulties and one of its themes are allowed and its chance
	/// modifier and pack are in the lists. The breaks stop at the first allowed difficulty and
	/// theme, so each set is added at most once.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.ThemeEnum> pThemes, List<CategoryClass.ChanceModifier> pChances, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					foreach(CategoryClass.ThemeEnum t in cc.theme)
					{
						if(pThemes.Contains(t))
						{
							if(pChances.Contains(cc.chanceModi)) 
							{
								if(useTriples.Contains(cc.triplePack))
									possibleCats.Add(cc);
							} // end			if(pChances.Contains(cc.chanceModi))
							break;
						} // end		if(pThemes.Contains(t))
					} // end      foreach(ThemeEnum t in cc.theme)
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// Same test without difficulty; the first allowed theme settles the set.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.ThemeEnum> pThemes, List<CategoryClass.ChanceModifier> pChances, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.ThemeEnum t in cc.theme)
			{
				if(ShouldYield1())
					yield return null;
				if(pThemes.Contains(t))
				{
					if(pChances.Contains(cc.chanceModi)) 
					{
						if(useTriples.Contains(cc.triplePack))
							possibleCats.Add(cc);
					} // end			if(pChances.Contains(cc.chanceModi))
					break;
				} // end		if(pThemes.Contains(t))
			} // end      foreach(ThemeEnum t in cc.theme)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// Difficulty, chance and pack test; the first allowed difficulty settles the set.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.ChanceModifier> pChances, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					if(pChances.Contains(cc.chanceModi)) 
					{
						if(useTriples.Contains(cc.triplePack))
							possibleCats.Add(cc);
					} // end			if(pChances.Contains(cc.chanceModi))
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// Difficulty, theme and pack test, adding each set at most once.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.ThemeEnum> pThemes, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					foreach(CategoryClass.ThemeEnum t in cc.theme)
					{
						if(pThemes.Contains(t))
						{
							if(useTriples.Contains(cc.triplePack))
								possibleCats.Add(cc);
							break;
						} // end		if(pThemes.Contains(t))
					}
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// Difficulty, theme and chance test, adding each set at most once.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.ThemeEnum> pThemes, List<CategoryClass.ChanceModifier> pChances)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					foreach(CategoryClass.ThemeEnum t in cc.theme)
					{
						if(pThemes.Contains(t))
						{
							if(pChances.Contains(cc.chanceModi))
								possibleCats.Add(cc);
							break;
						} // end		if(pThemes.Contains(t))
					}
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// No inner loop here, so the yield check runs once per set.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.ChanceModifier> pChances, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			if(ShouldYield1())
				yield return null;
			if(pChances.Contains(cc.chanceModi) && useTriples.Contains(cc.triplePack)) 
				possibleCats.Add(cc);
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// The first allowed theme settles the set, which then passes only if its pack is listed.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.ThemeEnum> pThemes, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.ThemeEnum t in cc.theme) 
			{
				if(ShouldYield1())
					yield return null;
				if(pThemes.Contains(t)) 
				{
					if(useTriples.Contains(cc.triplePack))
						possibleCats.Add(cc);
					break;
				}
			} // foreach(ThemeEnum t in cc.theme)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	IEnumerator ChooseFrom(List<CategoryClass.ThemeEnum> pThemes, List<CategoryClass.ChanceModifier> pChances)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.ThemeEnum t in cc.theme) 
			{
				if(ShouldYield1())
					yield return null;
				if(pThemes.Contains(t)) 
				{
					if(pChances.Contains(cc.chanceModi))
						possibleCats.Add(cc);
					break;
				}
			} // foreach(ThemeEnum t in cc.theme)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// The first allowed difficulty settles the set, which then passes only if its pack is listed.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					if(useTriples.Contains(cc.triplePack))
						possibleCats.Add(cc);
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.ChanceModifier> pChances)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					if(pChances.Contains(cc.chanceModi)) 
						possibleCats.Add(cc);
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// A set needs both an allowed difficulty and an allowed theme, and is added at most once.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty, List<CategoryClass.ThemeEnum> pThemes)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					foreach(CategoryClass.ThemeEnum t in cc.theme)
					{
						if(pThemes.Contains(t))
						{
							possibleCats.Add(cc);
							break;
						} // end		if(pThemes.Contains(t))
					}
					break;
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// Keeps only sets whose pack is listed.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.TriplePack> useTriples)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			if(ShouldYield1())
				yield return null;
			if(useTriples.Contains(cc.triplePack))
				possibleCats.Add(cc);
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// Keeps only sets whose chance modifier is listed.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.ChanceModifier> pChances)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			if(ShouldYield1())
				yield return null;
			if(pChances.Contains(cc.chanceModi))
				possibleCats.Add(cc);
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// This overload has no break, so a set is added once for each allowed theme it has; a set with
	/// two allowed themes appears twice and is twice as likely in a uniform draw.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.ThemeEnum> pThemes)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.ThemeEnum t in cc.theme) 
			{
				if(ShouldYield1())
					yield return null;
				if(pThemes.Contains(t)) 
				{
					possibleCats.Add(cc);
				}
			} // foreach(ThemeEnum t in cc.theme)
		} // end 		foreach(CategoryClass cc in allCats)
	}
	/// <summary>
	/// As with themes, a set is added once for each of its difficulties that is allowed.
	/// </summary>
	IEnumerator ChooseFrom(List<CategoryClass.Difficulty> pDifficulty)
	{
		possibleCats = new List<CategoryClass>();
		foreach(CategoryClass cc in allCats)
		{
			foreach(CategoryClass.Difficulty d in cc.difficulty) 
			{
				if(ShouldYield1())
					yield return null;
				if(pDifficulty.Contains(d)) 
				{
					possibleCats.Add(cc);
				} // if(pDifficulty.Contains(d)) 
			} // foreach(Difficulty d in cc.difficulty)
		} // end 		foreach(CategoryClass cc in allCats)
	}

	/// <summary>
	/// Copies every set without scanning; GetTriple calls it directly rather than as a coroutine.
	/// </summary>
	void ChooseFrom()
	{
		possibleCats = new List<CategoryClass>(allCats);
	}
	#endregion

	#region Balancing Numbers of picture occurences
	/// <summary>
	/// Builds one counter per set from PlayerPrefs. A default of -1 marks a missing key, which is
	/// then written as 0, and PlayerPrefs.Save runs once, only if any key was new. The parameter
	/// hides the allCats field.
	/// </summary>
	public void LoadProbabilites(ref List<CategoryClass> allCats)
	{
		allTripleOccurences = new List<TripleOccurence>();
		bool savePlayerPrefs = false;
		TripleOccurence to;
		foreach(CategoryClass cat in allCats)
		{
			to = new TripleOccurence();
			to.tripleUdid = cat.udid;
			to.occurence = PlayerPrefs.GetInt(TripleOccurencPrefix+to.tripleUdid, -1);
			if(to.occurence == -1) {
				savePlayerPrefs = true;
				to.occurence = 0;
			PlayerPrefs.SetInt(TripleOccurencPrefix+to.tripleUdid, to.occurence);
			}
			allTripleOccurences.Add(to);
		} // end //


		if(savePlayerPrefs)
			PlayerPrefs.Save();
	}

	/// <summary>
	/// Sorts the candidates by show count and walks them in ascending order. Each new distinct
	/// count opens the next tier until three tiers exist, and every remaining set then joins the
	/// third. Counts 0, 0, 1, 3, 5 give A = the two sets at 0, B = the set at 1 and C = the sets at
	/// 3 and 5.
	/// </summary>
	CategoryClass UseProbabilityAndOccurence(ref List<CategoryClass> catsToUseForProbability)
	{
		List<TripleOccurence> allCatTriples = new List<TripleOccurence>();
		TripleOccurence to;
		string debugText = string.Empty;

		foreach(CategoryClass cat in catsToUseForProbability)
		{
			to = new TripleOccurence();
			to.tripleUdid = cat.udid;
			// A set with no loaded counter counts as 0.
			to.occurence = GetOccurence(to.tripleUdid);
			allCatTriples.Add(to);
		}


		int lastTier = -1;
		List<int> tierOccurences = new List<int>();
		List<int> tierAUdids = new List<int>();
		List<int> tierBUdids = new List<int>();
		List<int> tierCUdids = new List<int>();
		// List.Sort is not stable, so sets with equal counts may come out in any order; tier
		// membership does not depend on that order.
		allCatTriples.Sort();
		foreach(TripleOccurence t in allCatTriples)
		{
			if(lastTier < 2 && !tierOccurences.Contains(t.occurence))
			{
				lastTier++;
				tierOccurences.Add(t.occurence);
			}
			switch (lastTier) {
			case 0:
				tierAUdids.Add(t.tripleUdid);
				break;
			case 1:
				tierBUdids.Add(t.tripleUdid);
				break;
			case 2:
				tierCUdids.Add(t.tripleUdid);
				break;
			}
		}

		int returnUdid = 0;
		float roll = Random.value;
		Debug.Log("Made "+(lastTier+1)+" occurence categories");
		// lastTier + 1 is the number of tiers. With one tier every candidate is drawn
		// uniformly. With two tiers Random.value above 0.1 picks the least-shown tier, so about
		// 90% A and 10% B. With three tiers it is about 90% A, 7.5% B and 2.5% C.
		switch (lastTier) {
		case -1:case 0:
			// One distinct count means a uniform draw over all candidates, with duplicate entries
			// counted separately.
			returnUdid = catsToUseForProbability[Random.Range(0, catsToUseForProbability.Count)].udid;
			Debug.Log("Used Category 0 All");
			break;
		case 1:
			if(roll > 0.1f)
			{
				returnUdid = tierAUdids[Random.Range(0, tierAUdids.Count)];
				Debug.Log("Used Category 1A");
			} else {
				returnUdid = tierBUdids[Random.Range(0, tierBUdids.Count)];
				Debug.Log("Used Category 1B");
			}
			break;
		case 2:
			if(roll > 0.1f)
			{
				returnUdid = tierAUdids[Random.Range(0, tierAUdids.Count)];
				Debug.Log("Used Category 2A");
			} else if(roll > 0.025f)
			{
				returnUdid = tierBUdids[Random.Range(0, tierBUdids.Count)];
				Debug.Log("Used Category 2B");
			} else {
				returnUdid = tierCUdids[Random.Range(0, tierCUdids.Count)];
				Debug.Log("Used Category 2C");
			}
			break;
		}
			// Maps the udid back to a candidate. The first candidate with that udid is returned,
			// and its count is raised in a coroutine, so the stored count may update a frame or
			// more later.
			foreach(CategoryClass c in catsToUseForProbability)
			{
				if(c.udid == returnUdid) {
					StartCoroutine(IncreaseOccurence(c.udid));
					return c;
				}
			}
		Debug.LogWarning("Reached Probabilty End");
		int randomIndex = Random.Range(0, catsToUseForProbability.Count);
			StartCoroutine(IncreaseOccurence(catsToUseForProbability[randomIndex].udid));
			return catsToUseForProbability[randomIndex];
	}

	/// <summary>
	/// Linear search that returns 0 when the udid has no counter.
	/// </summary>
	int GetOccurence(int triplId)
	{
		foreach(TripleOccurence to in allTripleOccurences)
		{
			if(to.tripleUdid == triplId)
				return to.occurence;
		}
		return 0;
	}
	/// <summary>
	/// Pairs a set udid with its show count; CompareTo orders by count alone, so Sort puts the
	/// least-shown sets first.
	/// </summary>
	public class TripleOccurence : System.IComparable<TripleOccurence> {
		public int tripleUdid, occurence;
		public int CompareTo(TripleOccurence other)
		{
			return occurence.CompareTo(other.occurence);
		}
	}


	/// <summary>
	/// Finds the counter for udid, raises it by one, then writes and saves it to PlayerPrefs at
	/// once. Once more than 90 entries have been passed, each further non-matching entry costs one
	/// frame, because doYield is never reset.
	/// </summary>
	IEnumerator IncreaseOccurence(int udid)
	{
		int doYield = 0;
		foreach(TripleOccurence to in allTripleOccurences) 
		{
			doYield++;
			if(to.tripleUdid == udid) 
			{
				to.occurence++;
				PlayerPrefs.SetInt(TripleOccurencPrefix+to.tripleUdid, to.occurence);
				PlayerPrefs.Save();
				break;
			} else if(doYield > yieldEvery)
			{
				yield return null;
			}
		}
	}
	#endregion

	public enum SessionUpdates {release, version14_cats};
	public enum SessionThemeEnum {standard, particular = 5, special = 10, verySpecial = 15, themed = 20};
}
