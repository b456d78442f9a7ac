/*
 * Runs a single-team telephone game as a step machine: each DoNext call advances currentStep
 * through the intro, a player's turn at the guide, mimicking in front of the webcam, and the
 * hand-over to the next player, with steps 2 and 3 repeating. Turns after the first append an
 * entry to teamTriples[0] whose only picture is the newest entry's mimicked photo, so the photo is
 * passed along the chain. A last-player button jumps to step 4, which shows the first entry's
 * original choices beside the final mimic as a riddle. A guess records the result, raises the step
 * to 6 and starts a looping slideshow of the mimicked photos until DoNext moves on to 7 and the
 * closing curtain loads another scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class TeamModi_Telephone : Game
{
	[SerializeField]
	public AnimationOrderClass[] tutorialIN_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] tutorialOUT_AnimationOrders;
	
	[SerializeField]
	public AnimationOrderClass[] playersTurn_AnimationOrders;
	public TextMesh playersTurnNr;
	
	[SerializeField]
	public AnimationOrderClass[] guideIN_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] guideOUT_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] guideLastPlayerOUT_AnimationOrders;
	
	[SerializeField]
	public AnimationOrderClass[] mimicIN_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] mimicOUT_AnimationOrders;
	
	[SerializeField]
	public AnimationOrderClass[] nextPlayerIN_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] nextPlayerOUT_AnimationOrders;
	
	[SerializeField]
	public AnimationOrderClass[] showRiddleIN_AnimationOrders;
	
	[SerializeField]
	public AnimationOrderClass[] correctIN_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] wrongIN_AnimationOrders;
	
	public GameObject[] reenactmentObjectsToDisable;
	public GameObject[] reenactmentObjectsToEnable;
	
	public ColorFlacker[] colorFlackers;
	
	[SerializeField]
	public AnimationOrderClass[] endCorrectIN_AnimationOrders;
	[SerializeField]
	public AnimationOrderClass[] endWrongIN_AnimationOrders;
	
	public MeshRenderer picToRiddle;
	
	public GameObject lastPlayerGameObject;
	
	public GameObject triumphPicPrefab;
	public AnimationClip triumphIncomingClip;
	public AnimationClip triumphSmallPicClip;
	public AnimationClip triumphOutgoingClip;
	
	public AnimationClip lastCurtainIN;
	public AnimationClip lastCurtainOUT;
	
	/// <summary>
	/// Disables input, keeps this object across scene loads and starts the step machine at once.
	/// LastCurtain still runs on this object after it loads a new scene.
	/// </summary>
	void Awake ()
	{
		interactable = false;
		Debug.Log("TeamModi_Telehpone:Awake");
		DontDestroyOnLoad(gameObject);
		StartCoroutine(DoNext());
	}
	
	/// <summary>
	/// Sets up exactly one team with empty turn and result lists. A recentRound of -1 tells
	/// PlayersTurn that no turn has been played yet, so it fetches a fresh triple instead of
	/// chaining the previous mimic.
	/// </summary>
	IEnumerator InitGame()
	{
		Debug.Log("TeamModi_Telehpone:InitGame");
		teamTriples = new List<TripleClass>[1];
		teamTriples[0] = new List<TripleClass>();
		teamStats = new List<bool>[1];
		teamStats[0] = new List<bool>();
		teamCount = 1;
		teamsTurnX = 0;
		teamPoints = new int[1];
		recentRound = -1;
		yield return StartCoroutine(DoAnimations(initialCurtainDown_AnimationOrders));
	}
	
	IEnumerator TutorialIN()
	{
		yield return StartCoroutine(DoAnimations(tutorialIN_AnimationOrders));
	}
	
	IEnumerator TutorialOUT()
	{
		yield return StartCoroutine(DoAnimations(tutorialOUT_AnimationOrders));
	}
	
	/// <summary>
	/// Prepares the picture for the player now at the guide. It also refuses to go on while the
	/// webcam has failed to start. The number shown is recentRound+2, so -1 shows 1 and 0 shows 2.
	/// </summary>
	IEnumerator PlayersTurn()
	{
		yield return StartCoroutine(InitWebcam(5));
		while(webCamInitFailed)
		{
			yield return null; //prevent user from progressing with a failed cam
		}
		yield return new WaitForEndOfFrame();
		if(recentRound == -1)
		{
			yield return StartCoroutine(GetTriple());
			CheckExtraction();
			while(!extracted) { yield return null; }
			yield return StartCoroutine(CheckCorrectExtracted());
		}
		else
		{
			// Later rounds chain the photo: the previous entry's mimicedPic becomes the only
			// choice, and index 0 is marked correct.
			triple = new TripleClass();
			triple.allTextures = new Object[] { teamTriples[0][teamTriples[0].Count-1].mimicedPic};
			triple.correctTexture = 0;
		}
		RotateWebcamUV();
		yield return StartCoroutine(StartWebcam());
		if(recentRound == -1)
		{
			InitTriple(triple);
		}
		else
		{
			teamTriples[0].Add(triple);
		}
		playersTurnNr.text = ""+(recentRound+2);
		yield return StartCoroutine(DoAnimations(playersTurn_AnimationOrders));
	}
	
	/// <summary>
	/// The picture to mimic is the newest entry's correct texture, and the webcam resumes if it was
	/// stopped.
	/// </summary>
	IEnumerator GuideIN()
	{
		SetPictureToMimic((teamTriples[0][teamTriples[0].Count-1].allTextures[teamTriples[0][teamTriples[0].Count-1].correctTexture]) as Texture2D);
		if(wTex != null && !wTex.isPlaying)
		{
			wTex.Play();
		}
		
		// The last-player button appears only once recentRound exceeds 1, which is the turn
		// labelled 4 or later. It is then made the only interactive button.
		if(recentRound > 1)
		{
			lastPlayerGameObject.SetActive(true);
			lastPlayerGameObject.GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();
		}
		
		yield return StartCoroutine(DoAnimations(guideIN_AnimationOrders));
	}
	
	IEnumerator GuideOUT(bool lastPlayer)
	{
		if(!lastPlayer)
		{
			yield return StartCoroutine(DoAnimations(guideOUT_AnimationOrders));
		}
		else
		{
			yield return StartCoroutine(DoAnimations(guideLastPlayerOUT_AnimationOrders));
		}
	}
	
	/// <summary>
	/// Runs the capture in a fixed order: the lens animation, then the countdowns, then the lens is
	/// closed, and only then DoTakeImageStuff takes the shot.
	/// </summary>
	IEnumerator MimicIN()
	{
		ActivateLense(true);
		yield return StartCoroutine(DoAnimations(mimicIN_AnimationOrders));
		yield return StartCoroutine(PlayLenseAnim());
		yield return StartCoroutine(PlopCountdowns());
		DeactivateLense();
		yield return StartCoroutine(DoTakeImageStuff());
	}
	
	IEnumerator MimicOUT()
	{
		yield return StartCoroutine(DoAnimations(mimicOUT_AnimationOrders));
		foreach(GameObject g in reenactmentObjectsToDisable)
		{
			g.SetActive(false);
		}
		foreach(GameObject g in reenactmentObjectsToEnable)
		{
			g.SetActive(true);
		}
		// This is not awaited, so MimicOUT and step 2 finish while the next-player intro is still
		// animating.
		StartCoroutine(NextPlayerIN());
	}
	
	IEnumerator NextPlayerIN()
	{
		yield return StartCoroutine(DoAnimations(nextPlayerIN_AnimationOrders));
	}
	
	IEnumerator NextPlayerOUT()
	{
		yield return StartCoroutine(DoAnimations(nextPlayerOUT_AnimationOrders));
		NextRound(true);
	}
	
	/// <summary>
	/// Builds the riddle from the first entry's choices, correct index, ids and paths, paired with
	/// the newest entry's mimicked photo. Guessers therefore see the original picture set against
	/// the end of the chain. Setting riddleMode makes later DoNext calls only re-enable input.
	/// </summary>
	IEnumerator ShowRiddleIN()
	{
		wTex.Stop();
		TripleClass newTriple = new TripleClass();
		newTriple.allTextures = teamTriples[0][0].allTextures;
		newTriple.correctTexture = teamTriples[0][0].correctTexture;
		newTriple.mimicedPic = teamTriples[0][teamTriples[0].Count-1].mimicedPic;
		newTriple.picUdids = teamTriples[0][0].picUdids;
		newTriple.picPaths = teamTriples[0][0].picPaths;
		SetRiddlePictures(newTriple);
		riddleMode = true;
		yield return StartCoroutine(DoAnimations(showRiddleIN_AnimationOrders));
	}
	
	public override void PlayCorrect(int _guessedPicIndex)
	{
		StartCoroutine(CorrectIN(_guessedPicIndex));
	}
	
	public override IEnumerator CorrectIN(int _guessedPicIndex)
	{
		// A correct guess gives the single team a point and records a hit. WrongIN records a miss
		// without awarding a point.
		teamPoints[0]++;
		teamStats[0].Add(true);
		yield return StartCoroutine(DoAnimations(correctIN_AnimationOrders));
		StartCoroutine(TelephoneEnd(true));
	}
	
	public override void PlayWrong(int _guessedPicIndex)
	{
		StartCoroutine(WrongIN(_guessedPicIndex));
	}
	
	public override IEnumerator WrongIN(int _guessedPicIndex)
	{
		teamStats[0].Add(false);
		yield return StartCoroutine(DoAnimations(wrongIN_AnimationOrders));
		StartCoroutine(TelephoneEnd(false));
	}
	
	/// <summary>
	/// Turns off the flicker effects and swaps the reenactment objects back, then raises
	/// currentStep from 5 to 6. Step 6 is the condition that keeps the triumph slideshow running.
	/// </summary>
	IEnumerator TelephoneEnd(bool wasCorrect)
	{
		foreach(ColorFlacker cf in colorFlackers)
		{
			cf.enabled = false;
		}
		foreach(GameObject g in reenactmentObjectsToDisable)
		{
			g.SetActive(false);
		}
		foreach(GameObject g in reenactmentObjectsToEnable)
		{
			g.SetActive(true);
		}
		currentStep++;
		if(wasCorrect)
		{
			yield return StartCoroutine(EndCorrectIN());
		}
		else
		{
			yield return StartCoroutine(EndWrongIN());
		}
	}
	
	IEnumerator EndCorrectIN()
	{
		yield return StartCoroutine(DoAnimations(endCorrectIN_AnimationOrders));
		StartCoroutine(LoadAndInitTelehponePictures());
	}
	
	IEnumerator EndWrongIN()
	{
		yield return StartCoroutine(DoAnimations(endWrongIN_AnimationOrders));
		StartCoroutine(LoadAndInitTelehponePictures());
	}
	
	/// <summary>
	/// First waits as long as the slowest guess picture takes to play out. Then, while currentStep
	/// stays 6, it cycles through every entry's mimicked photo and restarts from the first entry
	/// after the last.
	/// </summary>
	IEnumerator LoadAndInitTelehponePictures()
	{
		float timeToWait = 0;
		
		foreach(GameObject g in picturesToChoose)
		{
			float t = g.GetComponent<GuessPics>().PlayTelephoneGameOut();
			if(t > timeToWait) timeToWait = t;
		}
		yield return new WaitForSeconds(timeToWait);
		
		int triplesCount = teamTriples[0].Count;
		List<GameObject> triumphPics = new List<GameObject>();
		while(currentStep == 6)
		{		
			for(int i = 0; i < triplesCount; i++)
			{	
				triumphPics.Add(Instantiate(triumphPicPrefab));
				triumphPics[triumphPics.Count-1].GetComponent<MeshRenderer>().material.mainTexture = teamTriples[0][i].mimicedPic;
				triumphPics[triumphPics.Count-1].SetActive(true);
					
				// Up to three pictures are visible at once: the oldest leaves, the middle one
				// shrinks and the newest comes in. Trace: picture 1 only enters; picture 2 enters
				// while picture 1 shrinks; picture 3 enters, picture 2 shrinks and picture 1
				// leaves.
				if(triumphPics.Count > 2)
				{

					triumphPics[triumphPics.Count-3].GetComponent<Animation>().Play(triumphOutgoingClip.name);
					triumphPics[triumphPics.Count-2].GetComponent<Animation>().Play(triumphSmallPicClip.name);
					var animToWaitFor = triumphPics[triumphPics.Count-1].GetComponent<Animation>();
					animToWaitFor.Play(triumphIncomingClip.name);
					while(currentStep == 6 && animToWaitFor.isPlaying) //skip animation if next phase is loaded
					{
						yield return null;
					}
				}
				else if(triumphPics.Count > 1)
				{
					triumphPics[triumphPics.Count-2].GetComponent<Animation>().Play(triumphSmallPicClip.name);
					var animToWaitFor = triumphPics[triumphPics.Count-1].GetComponent<Animation>();
					animToWaitFor.Play(triumphIncomingClip.name);
					while(currentStep == 6 && animToWaitFor.isPlaying) //skip animation if next phase is loaded
					{
						yield return null;
					}
				}
				else
				{
					var animToWaitFor = triumphPics[triumphPics.Count-1].GetComponent<Animation>();
					animToWaitFor.Play(triumphIncomingClip.name);
					while(currentStep == 6 && animToWaitFor.isPlaying) //skip animation if next phase is loaded
					{
						yield return null;
					}
				}
				
				// Once three pictures are held, the oldest is destroyed after
				// lenseClosedWaitingTime and dropped from the list. The list then holds two before
				// the next picture is added, so the Count-3 index again points at the picture that
				// is leaving.
				if(triumphPics.Count == 3)
				{
					Destroy(triumphPics[0], lenseClosedWaitingTime);
					triumphPics.RemoveAt(0);
				}
			}
			
		}
	}
	
	/// <summary>
	/// Covers the screen with the curtain, which is kept across the load, then loads scene 1 behind
	/// it and reveals it again. Finally it removes both the curtain and this object.
	/// </summary>
	IEnumerator LastCurtain()
	{
		interactable = false;
		DontDestroyOnLoad(triumphChangeCurtain);
		var curtain = triumphChangeCurtain.GetComponent<Animation>();
		triumphChangeCurtain.SetActive(true);
		curtain.Play(lastCurtainIN.name);
		while(curtain.isPlaying)
		{
			yield return null;
		}
		gameObject.name = gameObject.name + "toDelete";
		// LoadScene completes in the next frame, so the curtain-out animation below plays over the
		// newly loaded scene.
		SceneManager.LoadScene(1);
		gameObject.GetComponent<AudioListener>().enabled = false;
		curtain.Play(lastCurtainOUT.name);
		while(curtain.isPlaying)
		{
			yield return null;
		}
		InputManagerScript.LevelLoaded();
		Destroy(triumphChangeCurtain, 0.1f);
		Destroy(gameObject, 0.1f);
		interactable = true;
	}

	/// <summary>
	/// Stores a text picture in the current triple's slot and reports it. The slot index must be
	/// below allTextures.Length, otherwise storing waits for the triple.
	/// </summary>
	public override void AssignTextToTextureTriple(Object textureObj, int picNr)
	{
		// A text picture that arrives before the triple has its slots waits for them.
		if(triple == null || picNr >= triple.allTextures.Length)
		{
			StartCoroutine(WaitForTripleToInitialise(textureObj, picNr));
		}
		else
		{
			triple.allTextures[picNr] = textureObj;
			TextExtractedAndAssigned();
		}
	}

	public void LastPlayerAtTelephoneGame()
	{
		Debug.Log("Received Message: LastPlayerAtTelephoneGame ");
		// Jumps straight to the riddle step from any turn, bypassing the normal 2/3 loop.
		// No tap counts until the riddle, so the button's own touch does not also reach Game.Interact.
		interactable = false;
		currentStep = 4;
		StartCoroutine(DoNext());
	}

	/// <summary>
	/// Runs one step per call: 0 intro, 1 first turn, 2 mimic, 3 hand-over and back to 2, 4 riddle
	/// setup then 5, 6 closing. In riddle mode it only re-enables input and does nothing else.
	/// </summary>
	public override IEnumerator DoNext()
	{
		if(riddleMode)
		{
			interactable = true;
			yield break;
		}
		Debug.Log("DoNext currentStep "+ currentStep);
		switch(currentStep)
		{
		case 0:
			yield return StartCoroutine(InitGame());
			yield return StartCoroutine(TutorialIN());
			currentStep++;
			break;
		case 1:
			InitLenses();
			yield return StartCoroutine(TutorialOUT());
			yield return StartCoroutine(PlayersTurn());
			yield return StartCoroutine(GuideIN());
			currentStep++;
			break;
		case 2:
			DisablePauseButton();
			ActivateLense(false);
			yield return StartCoroutine(GuideOUT(false));
			yield return StartCoroutine(PlayLenseAnim());
			yield return StartCoroutine(FirstLenseReady());
			yield return StartCoroutine(MimicIN());
			yield return StartCoroutine(MimicOUT());
			currentStep++;
			break;
		case 3:
			InitLenses();
			yield return StartCoroutine(NextPlayerOUT());
			yield return StartCoroutine(PlayersTurn());
			yield return StartCoroutine(GuideIN());
			// Returning to 2 makes turns repeat until the last-player button forces step 4.
			currentStep = 2;
			break;
		case 4:
			yield return StartCoroutine(GuideOUT(true));
			// Drops the entry PlayersTurn added for the player now at the guide, who skips
			// mimicking. The newest remaining entry is then the previous player's.
			teamTriples[0].RemoveAt(teamTriples[0].Count-1);
			SetWebcamTextureTelephoneGame(ref teamTriples[0][teamTriples[0].Count-1].mimicedPic, ref picToRiddle);
			// Guess pictures stay locked while the riddle animates in and are unlocked only after
			// it has finished.
			RiddlePicturesClickable(false);
			yield return StartCoroutine(ShowRiddleIN());
			currentStep++;
			RiddlePicturesClickable(true);
			break;
		case 6:
			// Moving past 6 makes the slideshow loop's condition false, so the slideshow stops as
			// the last curtain starts.
			currentStep++;
			StartCoroutine(LastCurtain());
			yield break;
		}
		yield break;
	}
	
	/// <summary>
	/// Copies the current webcam frame into a new RGB24 texture sized by the webcam material's main
	/// texture. SetPixels32 needs the frame's pixel count to equal that width times height. Each
	/// call allocates a new texture that the caller holds.
	/// </summary>
	public override Texture2D GetCamshot()
	{
		Color32[] pix = wTex.GetPixels32();
		Texture2D destTex = new Texture2D(webcamMeshRenderer.sharedMaterial.mainTexture.width, webcamMeshRenderer.sharedMaterial.mainTexture.height, TextureFormat.RGB24, false);
		destTex.SetPixels32(pix);
		destTex.Apply();
		return destTex;
	}
}
