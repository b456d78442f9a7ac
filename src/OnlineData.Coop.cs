using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using UnityEngine.UI;
using Facebook.Unity;
using Firebase.Messaging;
using Firebase;
using JWT;


public partial class OnlineData : MonoBehaviour {

    private IEnumerator CreateNewCoopGame(string friendUid, int calls){
        currentCoopFriendName = friendUid;
        currentCoopGameUid = string.Empty;

        if (!OnlineHandler.NewRequestAllowed()) {
            while (!OnlineHandler.NewRequestAllowed()) {
                Debug.Log("CreateNewCoopGame:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1f);
            }
        }
        List<string> dataToSend = new List<string>();
        dataToSend.Add(postCoopFriendNick);
        dataToSend.Add(friendUid);

        JsonWebToken.AddJWTData(ref dataToSend);
        yield return StartCoroutine(OnlineRequestCoroutine(urlCreateNewCoopGame, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            FindObjectOfType<OnlineHub>().SetCallOutcome(HttpStatusCode.BadRequest);
            OnlineHandler.CleanRequest();
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {

            case HttpStatusCode.Unauthorized: //Expired JWT-Token, send the credentials for a new one
                if (calls == 0) {
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(RequestNewJWT());
                    if (OnlineHandler.ReturnOnlineRequestSuccess()) {
                        yield return StartCoroutine(CreateNewCoopGame(friendUid, calls + 1));
                        yield break;
                    } else {
                        FindObjectOfType<OnlineHub>().SetCallOutcome(HttpStatusCode.Unauthorized);
                    }
                } else {
                    FindObjectOfType<OnlineHub>().SetCallOutcome(HttpStatusCode.Unauthorized);
                }
                break;

            case HttpStatusCode.OK: //Success
                if (OnlineHandler.ReturnOnlineRequestReturn().Contains(";")) {
                    string[] splittedOutput = OnlineHandler.ReturnOnlineRequestReturn().Split(';');
                    currentCoopGameUid = splittedOutput[splittedOutput.Length - 1];
                }else if(OnlineHandler.ReturnOnlineRequestReturn().Contains("}")) {
                    string[] splittedOutput = OnlineHandler.ReturnOnlineRequestReturn().Split('}');
                    currentCoopGameUid = splittedOutput[splittedOutput.Length - 1];
                }else if(OnlineHandler.ReturnOnlineRequestReturn().Contains(",") || OnlineHandler.ReturnOnlineRequestReturn().Contains(":")) {
                    currentCoopGameUid = string.Empty;
                } else {
					currentCoopGameUid = OnlineHandler.ReturnOnlineRequestReturn();
				}

				if (currentCoopGameUid != string.Empty) {
					currentCoopRound = 1;
                    startNewCoopGame = true;
                    weCreatedThisCoopGame = true;
					yield return StartCoroutine(ShowGenericCurtainHor(false));
                    SceneManager.LoadScene(11);
				}
				else {
                    yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.COOPnouid));
                    FindObjectOfType<OnlineHub>().SetCallOutcome(HttpStatusCode.OK);
                }
                break;
			case HttpStatusCode.Unused:
			default: //Undefined Status Code
				FindObjectOfType<OnlineHub>().SetCallOutcome(OnlineHandler.ReturnOnlineRequestStatusCode());
				break;
		}
        OnlineHandler.CleanRequest();
	}

    public void ResetCoopGameForRevanche(){
        currentCoopRound = 1;
    }

    public void OpenCoopGame(UserProfile.CoopGameFriend game) {
        currentCoopRound = game.lvl;
        currentCoopGameUid = game.id;
        currentCoopFriendName = game.friend;
        currentCoopEmotion = game.emo;
    }

    public void AskForCoopRevenge(){
        coopTripleUpload = UploadState.uploading;
        StartCoroutine(UpdateAskCoopRevenge());
    }

    private IEnumerator UpdateAskCoopRevenge(){
        if (!OnlineHandler.NewRequestAllowed()) {
            while (!OnlineHandler.NewRequestAllowed()) {
                Debug.Log("UpdateAskCoopRevenge:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1f);
            }
        }
        List<string> dataToSend = new List<string>();

        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postCoopId);
        dataToSend.Add(currentCoopGameUid);

		yield return StartCoroutine(OnlineRequestCoroutine(urlAskForRevenge, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            coopTripleUpload = UploadState.failed;
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized: //Handle like nothing happend until next server call
                Debug.LogWarning("Handle this 'Unauthorized' seperately!");
                coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.MethodNotAllowed: //Maybe Friend didn't accept yet or already deleted own coop
				coopTripleUpload = UploadState.failed;
				break;
            case HttpStatusCode.OK: //Revenge, coop state allows to be reset; ready to be restarted
                coopRevengeState = 1;
                coopTripleUpload = UploadState.success;
                break;
            case HttpStatusCode.Created: //Revenge already running
                coopRevengeState = -1;
                coopTripleUpload = UploadState.success;
                break;
            case HttpStatusCode.Accepted: //When game is still on, there are no points to accumulate yet
                coopRevengeState = -1;
                coopTripleUpload = UploadState.success;
                break;
            case HttpStatusCode.Unused:
                coopTripleUpload = UploadState.failed;
                break;
            default: //Error
                coopTripleUpload = UploadState.failed;
                break;
        }
        OnlineHandler.CleanRequest();
    }

    public void StartCoopRevenge() {
        coopTripleUpload = UploadState.uploading;
        StartCoroutine(RestartCoopRevenge());
    }
    IEnumerator RestartCoopRevenge(){
        if (!OnlineHandler.NewRequestAllowed()) {
            while (!OnlineHandler.NewRequestAllowed()) {
                Debug.Log("RestartCoopRevenge:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1f); 
            }
        }

        currentCoopRound = 1;

        List<string> dataToSend = new List<string>();

        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postCoopId);
        dataToSend.Add(currentCoopGameUid);
        dataToSend.Add(postCoopFriendNick);
        dataToSend.Add(currentCoopFriendName);

        yield return StartCoroutine(OnlineRequestCoroutine(urlCoopGameRevenge, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            coopTripleUpload = UploadState.failed;
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized: //Handle like nothing happend until next server call
                Debug.LogWarning("Handle this 'Unauthorized' seperately!");
                yield return StartCoroutine(ShowLocalizedPopup(351,352, 350, 0, string.Empty, string.Empty, string.Empty));
                coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.MethodNotAllowed: //Maybe Friend didn't accept yet or already deleted own coop
				coopTripleUpload = UploadState.failed;
				break;
            case HttpStatusCode.OK: //Coop Revenge started
                coopRevengeState = 4;
                coopTripleUpload = UploadState.success;
                break;
            default: //Error
                coopRevengeState = -1;
                coopTripleUpload = UploadState.failed;
                break;
        }
        OnlineHandler.CleanRequest();
    }

    public IEnumerator ShowAdOnInitedHub() {
        ClearCoopTripels();
        yield return StartCoroutine(WillShowAd(false));
    }

    public IEnumerator WillShowAd(bool incentivised = false) {
        if (ShowAd(incentivised)) {
            float adTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - adTime < 0.5f) {
                yield return new WaitForEndOfFrame();
            }
        } else {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }
    }

    public void HubLoaded() {
        startNewCoopGame = false;
        currentStrangerTriples = new List<StrangerTripleClass>();
        CurrentCoopGameReset();

        Debug.Log("Push State is: "+PPS.GetInt(PPS.PushState));

#if UNITY_ANDROID
        if (PPS.GetInt(PPS.PushState) == 1) {	//PushApproval was accepted
            DependencyStatus dependencyStatus = FirebaseApp.CheckDependencies();
            if (dependencyStatus != DependencyStatus.Available) {
                FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                {
                    dependencyStatus = FirebaseApp.CheckDependencies();
                    if (dependencyStatus == DependencyStatus.Available) {
                        if (!androidPushNotifAdded) {
                            calledViaHubInit = true;
                            Debug.Log("Do fib 3");
                            FirebaseMessaging.TokenReceived += OnTokenReceived;
                            FirebaseMessaging.MessageReceived += OnMessageReceived;
                            androidPushNotifAdded = true;
                        }
                    }
                });
            } else {
                if (!androidPushNotifAdded) {
                    calledViaHubInit = true;
                    Debug.Log("Do fib 2");
                    FirebaseMessaging.TokenReceived += OnTokenReceived;
                    FirebaseMessaging.MessageReceived += OnMessageReceived;
                    androidPushNotifAdded = true;
                }
            }
        }
#endif
    }

    public bool IsGameNewCoopGame() {
        return startNewCoopGame;
    }
    public int GetCurrentCoopRound() {
        return currentCoopRound;
    }
    public string GetCurrentCoopUID() {
        return currentCoopGameUid;
    }
    public string GetCurrentCoopTripleNr() {
        return currentTripleNr;
    }
    public string GetCurrentCorrectCoopPic() {
        return currentCorrectPic;
    }
    public string GetCurrentCoopTimestamp() {
        return currentUploadTimestamp;
    }
    public string GetCurrentCoopGuessedPic() {
        return currentGuessedPic;
    }

    public string GetCurrentCoopFriendName() {
        return currentCoopFriendName;
    }

    public int GetCurrentCoopEmotion() {
        return currentCoopEmotion;
    }

    private void CurrentCoopGameReset() {
        currentCoopFriendName = string.Empty;
        currentCoopGameUid = string.Empty;
        currentTripleNr = string.Empty;
        currentCoopRound = 1;
        currentCorrectPic = string.Empty;
        currentUploadTimestamp = string.Empty;
        currentGuessedPic = string.Empty;
    }
    public void CoopGameFinished(int guessed, bool lost) {
        coopTripleUpload = UploadState.uploading;
        StartCoroutine(UpdateCoopGameFinished(guessed, lost));
    }

    private IEnumerator UpdateCoopGameFinished(int guessed, bool lost){
        if (!OnlineHandler.NewRequestAllowed()) {
            while (!OnlineHandler.NewRequestAllowed()) {
                Debug.Log("UpdateCoopGameFinished:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1f);
            }
        }
        List<string> dataToSend = new List<string>();

        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postCoopId);
        dataToSend.Add(currentCoopGameUid);
		dataToSend.Add(postCoopFriendNick);
		dataToSend.Add(GetCurrentCoopFriendName());
		dataToSend.Add(postCoopOurNr);

        if (weCreatedThisCoopGame) {
            dataToSend.Add("0");
        } else {
            dataToSend.Add("1");
        }

		dataToSend.Add(postGuessed);
        dataToSend.Add(guessed.ToString());

        dataToSend.Add("postCorrect1");

        if (lost) {
            dataToSend.Add("0");
        } else {
            dataToSend.Add("1");
        }

        yield return StartCoroutine(OnlineRequestCoroutine(urlUpdateCoopFinished, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            coopTripleUpload = UploadState.failed;
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized: //Handle like nothing happend until next server call
                yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.COOPfinish));
                coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.MethodNotAllowed: //Coop does not exist OR user is not part of it (anymore) OR we should have finished this coop 
				yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, string.Empty));
				coopTripleUpload = UploadState.failed;
				break;
			case HttpStatusCode.OK: //Success
                string responseText = OnlineHandler.ReturnOnlineRequestReturn();
                user.SetUserDataAfterCoop(new List<string>(responseText.Split(';')), this);
                coopTripleUpload = UploadState.success;
                break;
            default: //Error
                yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.COOPfinish2));
                coopTripleUpload = UploadState.failed;
                break;
        }
        OnlineHandler.CleanRequest();
    }

    public void UpdateGuessedCoopTriple_GameFinishedAndDelete() {
        coopTripleUpload = UploadState.uploading;
        StartCoroutine(UpdateGuessedCoopTriple_GameDelete());
    }

    private IEnumerator UpdateGuessedCoopTriple_GameDelete(){
        if (!OnlineHandler.NewRequestAllowed()) {
            while (!OnlineHandler.NewRequestAllowed()) {
                Debug.Log("UpdateGuessedCoopTriple_GameDelete:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1f);
            }
        }
        List<string> dataToSend = new List<string>();

        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postCoopId );
        dataToSend.Add(currentCoopGameUid);
        dataToSend.Add(postCoopFriendNick);
        dataToSend.Add(GetCurrentCoopFriendName());

        yield return StartCoroutine(OnlineRequestCoroutine(urlDeleteCoop, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            coopTripleUpload = UploadState.failed;
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized: //Handle like nothing happend until next server call
                yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.COOPdelete));
                coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.MethodNotAllowed: //Coop does not exist OR user is not part of it (anymore)
				yield return StartCoroutine(ShowLocalizedPopup(340, 352, 227, 0, string.Empty, string.Empty, ErrorCodes.COOPdbError));
				coopTripleUpload = UploadState.failed;
				break;
			case HttpStatusCode.OK: //Success
                string responseText = OnlineHandler.ReturnOnlineRequestReturn();
                user.SetUserDataAfterCoop(new List<string>(responseText.Split(';')), this);
                coopTripleUpload = UploadState.success;
                break;
            default: //Error
                coopTripleUpload = UploadState.failed;
                break;
        }
        OnlineHandler.CleanRequest();
    }


    public void UploadCoopTriple(string friendUID, ref Game.TripleClass _triple2upload, int guessed = -1, int emotionNrChoosed = -1 ) {
        coopTripleUpload = UploadState.uploading;
        triple2upload = _triple2upload;
        StartCoroutine(UploadCoopTriple(friendUID, guessed, emotionNrChoosed));
    }
	IEnumerator UploadCoopTriple(string friendUID, int guessed = -1, int emotionNrChoosed = -1, string textureToString = "", int calls = 0){
        if (calls == 0) {
            TextureDimensionCheck(ref triple2upload.mimicedPic, 512);
            yield return StartCoroutine(EncodeTexture(triple2upload.mimicedPic, JPEG_Encode_Quali));

            while (!OnlineHandler.NewRequestAllowed()) {
                Debug.Log("Upload CoopTriple:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1f);
            }
            textureToString = ConvertTextureBytesToString(ref encodedTexturetoByte);
            FindObjectOfType<OnlineCoop>().ByteTextureToSave(encodedTexturetoByte, true);
            encodedTexturetoByte = null;
        }

        List<string> dataToSend = new List<string>();

        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postCoopId);
        dataToSend.Add(currentCoopGameUid);
        dataToSend.Add(postCoopFriendNick);
        dataToSend.Add(friendUID); 

        dataToSend.Add(postTripleId);
        dataToSend.Add(triple2upload.uid.ToString());
        dataToSend.Add(postCorrect);
		dataToSend.Add(triple2upload.correctTexture.ToString());

		dataToSend.Add(postPicBytes);
        dataToSend.Add(textureToString);

        dataToSend.Add(postEmotion);
        dataToSend.Add(emotionNrChoosed.ToString());

		dataToSend.Add(postCoopOurNr);
		if (weCreatedThisCoopGame) {
			dataToSend.Add("0");
		} else {
			dataToSend.Add("1");
		}

		if (guessed != -1) {
			dataToSend.Add(postGuessed);
			dataToSend.Add(guessed.ToString());
		}

		yield return StartCoroutine(OnlineRequestCoroutine(urlUpdateCoopGame, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            coopTripleUpload = UploadState.failed;
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized: //Expired JWT-Token, send the credentials for a new one
                if (calls == 0) {
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(RequestNewJWT());
                    if (OnlineHandler.ReturnOnlineRequestSuccess()) {
                        yield return StartCoroutine(UploadCoopTriple(friendUID, guessed, emotionNrChoosed, textureToString, calls + 1));
                        yield break;
                    }else {
                        yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, string.Empty));
                    }
                } else {
                    yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, string.Empty));
                }
                coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.MethodNotAllowed: //Coop does not exist OR user is not part of it (anymore)
				yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.COOPdbError));
				coopTripleUpload = UploadState.failed;
				break;
			case HttpStatusCode.NotAcceptable: //Should already be finished OR is able to get finished
				yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.COOPinsertError));
				coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.ExpectationFailed: //Can't find any coop-game to update
                yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.COOPpicnotsend));
                coopTripleUpload = UploadState.failed;
                break;
            case HttpStatusCode.OK: //Success
                string responseText = OnlineHandler.ReturnOnlineRequestReturn();
                user.SetUserDataAfterCoop(new List<string>(responseText.Split(';')), this);
                coopTripleUpload = UploadState.success;
                break;
            default: //Error
                coopTripleUpload = UploadState.failed;
                yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.COOPuploaddefault));
                break;
        }
        OnlineHandler.CleanRequest();
    }

    public void LoadCoopData() {
        coopTripleUpload = UploadState.uploading;
        if (!IsGameNewCoopGame()) {
            StartCoroutine(DownloadCoopTriple());
        } else {
            coopTripleUpload = UploadState.success;
        }
    }

	IEnumerator DownloadCoopTriple(int calls = 0) {
        if (calls == 0) {
            if (!OnlineHandler.NewRequestAllowed()) {
                while (!OnlineHandler.NewRequestAllowed()) {
                    Debug.Log("DownloadCoopTriple:: no new REQUEST allowed " + Time.time);
                    yield return new WaitForSeconds(1f);
                }
            }
        }
        List<string> dataToSend = new List<string>();

        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postCoopId);
        dataToSend.Add(currentCoopGameUid);
        dataToSend.Add(postCoopFriendNick);
        dataToSend.Add(currentCoopFriendName);

		yield return StartCoroutine(OnlineRequestCoroutine(urlGetCoopGame, standardTimeOut, dataToSend.ToArray()));

        if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            coopTripleUpload = UploadState.failed;
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized: //Expired JWT-Token, send the credentials for a new one
                if (calls == 0) {
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(RequestNewJWT());
                    if (OnlineHandler.ReturnOnlineRequestSuccess()) {
                        yield return StartCoroutine(DownloadCoopTriple(calls + 1));
                        yield break;
                    } else {
                        yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, string.Empty));
                    }
                } else {
                    yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, string.Empty));
                }
                coopTripleUpload = UploadState.failed;
                break;
			case HttpStatusCode.MethodNotAllowed: //Coop does not exist OR user is not part of it (anymore)
				yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.COOPGAMEdbError));
				coopTripleUpload = UploadState.failed;
				break;
			case HttpStatusCode.OK: //Success
                string responseText = OnlineHandler.ReturnOnlineRequestReturn();
                List<string> stringData = new List<string>(responseText.Split(';'));
				RemoveServerMsg(ref stringData);
				int listLength = stringData.Count - 1;
				if (listLength < 2){
					yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.COOPGAMEempty));
					coopTripleUpload = UploadState.failed;
					OnlineHandler.CleanRequest();
					yield break;
				}

                string creatorNick = string.Empty;

                bothCoopTriples = new List<CoopTripleClass>();
                bothCoopTriples.Add(new CoopTripleClass());

                for (int x = 0; x < listLength; x += 2) {
                    switch (stringData[x]) {
                        case ("u"):
                            creatorNick = stringData[x + 1];
                            break;
                        case ("t"):
                            if (bothCoopTriples[bothCoopTriples.Count - 1].tripleId != string.Empty) {
                                bothCoopTriples.Add(new CoopTripleClass());
                            }
                            bothCoopTriples[bothCoopTriples.Count - 1].tripleId = stringData[x + 1];
                            break;
                        case ("c"):
                            if (bothCoopTriples[bothCoopTriples.Count - 1].correctPic != string.Empty) {
                                bothCoopTriples.Add(new CoopTripleClass());
                            }
                            bothCoopTriples[bothCoopTriples.Count - 1].correctPic = stringData[x + 1];
                            break;
                        case ("g"):
                            if (bothCoopTriples[bothCoopTriples.Count - 1].guessedPic != string.Empty) {
                                bothCoopTriples.Add(new CoopTripleClass());
                            }
                            bothCoopTriples[bothCoopTriples.Count - 1].guessedPic = stringData[x + 1];
                            break;
                        case ("p"):
                            if (bothCoopTriples[bothCoopTriples.Count - 1].picMimic != null) {
                                bothCoopTriples.Add(new CoopTripleClass());
                            }
                            bothCoopTriples[bothCoopTriples.Count - 1].picMimic = new Texture2D(2, 2, TextureFormat.RGB24, false);

                            stringData[x + 1] = stringData[x + 1].Replace(' ', '+');
                            if (IsBase64String(stringData[x + 1])) {
                                var bytes = ConvertStringToTextureBytes(stringData[x + 1]);
                                bothCoopTriples[bothCoopTriples.Count - 1].picMimic.LoadImage(bytes);
                                if (creatorNick == currentCoopFriendName) {
                                    if (bothCoopTriples.Count == 1) {
                                        FindObjectOfType<OnlineCoop>().ByteTextureToSave(bytes, false);
                                    }
                                } else {
                                    if (bothCoopTriples.Count == 2) {
                                        FindObjectOfType<OnlineCoop>().ByteTextureToSave(bytes, false);
                                    }
                                }
                            }
                            else if (stringData[x + 1] != "-1") { //Should be the case when we only have one friend and we created a new coop; otherwise error
                                yield return StartCoroutine(ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, string.Empty));
                            }
                            break;
                        default:
                            break;
                    }
                }

                if (creatorNick == currentCoopFriendName) { //So we know if coop is viable for revenge
                    bothCoopTriples[1].ourTriple = true;
                    weCreatedThisCoopGame = false;
                    Debug.Log("Our friend created this Coop Game");
                } else {
                    bothCoopTriples[0].ourTriple = true;
                    weCreatedThisCoopGame = true;
                    Debug.Log("We are the Coop-Creationist");

                    if (bothCoopTriples[bothCoopTriples.Count - 1].tripleId == "-1" && bothCoopTriples[bothCoopTriples.Count - 1].correctPic == "-1") {
                        if (bothCoopTriples[0].guessedPic == bothCoopTriples[0].correctPic) {
                            startNewCoopGame = true;
                        }
                    }
                }

                coopTripleUpload = UploadState.success;
                break;
            default: //Error
                SceneManager.LoadScene(9);
                break;
        }
        OnlineHandler.CleanRequest();
    }

    public void ClearCoopTripels() {
        if (bothCoopTriples == null) {
            return;
        }
        foreach (CoopTripleClass c in bothCoopTriples) {
            Destroy(c.picMimic);
        }
        bothCoopTriples.Clear();
        bothCoopTriples = null;
    }
    public Texture2D GetOurCoopPic() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[0].picMimic;
        }
        return bothCoopTriples[1].picMimic;
    }

    public string GetOurCoopTripleID() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[0].tripleId;
        }
        return bothCoopTriples[1].tripleId;
    }
    public string GetOurCoopTripleCorrect() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[0].correctPic;
        }
        return bothCoopTriples[1].correctPic;
    }

    public string GetOurCoopTripleGuessed() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[0].guessedPic;
        }
        return bothCoopTriples[1].guessedPic;
    }

    public Texture2D GetFriendCoopPic() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[1].picMimic;
        }
        return bothCoopTriples[0].picMimic;
    }
    public string GetFriendCoopTripleID() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[1].tripleId;
        }
        return bothCoopTriples[0].tripleId;
    }

    public string GetFriendCoopTripleCorrect() {
        if (bothCoopTriples[0].ourTriple) {
            return bothCoopTriples[1].correctPic;
        }
        return bothCoopTriples[0].correctPic;
    }

    public bool DidWeCreatedThisCoopGame() {
        return weCreatedThisCoopGame;
    }
}
