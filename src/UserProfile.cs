using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

#region User Profile Class

public class UserProfile : MonoBehaviour {

    //json variable names
    public const string mongoID = "_id";
    public const string mongoProfile = "m";
    public const string mongoProfileLanguage = "a";
    public const string mongoFbID = "b";
    public const string mongoNewFbID = "fa";
    public const string mongoGameData = "g";
    public const string mongoGameVersion = "v";
    public const string mongoGameXp = "x";
    public const string mongoGameLvl = "e";
    public const string mongoGameDevice = "d";
    public const string mongoGamePPic = "k";
    public const string mongoGamePremium = "r";
    public const string mongoGamePushToken = "y";
    public const string mongoGamePushDeviceType = "p";
    public const string mongoGamePushLang = "a";
    public const string mongoGameGotReport = "re";
    public const string mongoGameDidReport = "er";
    public const string mongoFriends = "n";
    public const string mongoCoop = "c";
    public const string mongoCoopId = "i";
    public const string mongoCoopState = "s";
    public const string mongoCoopFriend = "f";
    public const string mongoCoopLvl = "l";
    public const string mongoCoopEmotion = "em";
    public const string mongoGlobal = "o";
    public const string mongoGlobalId = "q";
    public const string mongoGlobalState = "t";
    public const string mongoGlobalCorrect = "u";
    public const string mongoGlobalResult = "z";
    public const string mongoGlobalEmotions = "j";
    public const string mongoG_ID = "_id";
    public const string mongoG_User = "u";
    public const string mongoG_TripleId = "t";
    public const string mongoG_CorrectPic = "c";
    public const string mongoG_GuessedStruct = "g";
    public const string mongoG_Difficulty = "d";
    public const string mongoG_Timestamp = "i";
    public const string mongoG_GuessedCount = "e";
    public const string mongoG_PicBytes = "p";
    public const string mongoG_Push = "s";
    public const string mongoG_PushLang = "h";
    public const string mongoG_PushDeviceType = "v";
    public const string mongoFriendRequest = "ff";
    public const string mongoFriendRequestID = "fi";
    public const string mongoFriendRequestState = "fs";
    public const string mongoC_TripleId = "t";
    public const string mongoC_CorrectPic = "c";
    public const string mongoC_GuessedPic = "g";
    public const string mongoC_User1 = "u";
    public const string mongoC_PicBytes = "p";
    //json variable names
    public const string mongoObjectID = "oid";

    //return data for the client from the php server
    public const string updateClientReturnValue = "uuu";
    public const string serverMsgReturn = "svrmsg";
    public const string serverMsgVersionReturn = "svrmsgv";
    public const string jwtReturn = "jwtoken";

    //return php variables
    private const string phpSettings_adPointsCoopOnline = "do";
    private const string phpSettings_adPointsGlobal = "dg";
    private const string phpSettings_adPointsTeam = "ta";
    private const string phpSettings_adPointsBurst = "ba";
    private const string phpSettings_adPointsCoopLokal = "tt";
    private const string phpSettings_globalTripleInRow = "gt";
    private const string phpSettings_coopRoundsToWin = "cr";
    private const string phpSettings_adnetworkCount = "ac";
    public static string phpAdCoopOnline = string.Empty;
    public static string phpAdGlobal = string.Empty;
    public static string phpAdTeam = string.Empty;
    public static string phpAdCoopLokal = string.Empty;
    public static string phpAdBurstLokal = string.Empty;
    public static int phpGlobalTripleInRow = 0;
    public static int phpCoopRoundsToWin = 0;
    public static int phpAdNetworkCount = 0;

    //ad points of coop triples
    public const int AdPlusCoopOnline = 20;
    public const int AdPlusGlobalRound = 7;
    public const int AdPlusTeamVS = 14;
    public const int AdPlusCoopLokal = 10;
    public const int AdPlusBurst = 20;

    private const int picToShareRatio = 2;
    public const int xpGlobalGuessed = 5;
    public const int xpGlobalOurGuessed = 10;
    public const int xpCoopLevel = 20;
    public const int NickMinLength = 2;
    public const int NickMaxLength = 20;

    private static string userNickname = string.Empty;          //the user nick name for the game
    private string userSavedLanguage = string.Empty;
    private string userEncryptedPwd = string.Empty;
    private string userUID = string.Empty;                      //the user nick name for uid
    private string userSocialUID = string.Empty;                //the unique id of the social media account (currently only facebook implemented)
    private List<string> fbPermissions = new List<string>();    //the granted facebook permissions
    private string userMailCaesared = string.Empty;             //the e-mail of the account encrypted (Caesar)
    private Texture2D avatar = null;                            //if available a profile pic
    private string fbAccessTokenString = string.Empty;          //if a facebook account is connected, based on this the user session stays logged in
    private string pushToken = string.Empty;                    //the push token for google messaging notification
    private int premium = 0;

    private bool userInitialized = false;
    private bool userExists = false;
    private bool userLoggedInAsOther = false;
    private bool userVerified = false;
    private bool userdataCompromised = false;
    private bool userLoggedOut = false;

    private int userDidReportCount = -1;
    private int userGotReportedCount = -1;

    //array for potential friends per facebook
    //add this format to array fbFriends (array may contain multiple users): |FbName;FbId;Nickname|
    private List<string[]> fbFriends = new List<string[]>();
    private List<string[]> ggFriends = new List<string[]>();
    //list for potential friends from other sources
    private List<string> otherNormalFriends = new List<string>();

    //arrays for online lvl info, sources and scores
    private List<CoopGameFriend> coopFriends = new List<CoopGameFriend>();
    private int onlineCoopRoundLimit = 5;
    private List<FriendRequest> friendRequests = new List<FriendRequest>();

    // levels, xp and the requied unlocks
    public int userLevel = 0;
    public int userXP = 0;
    private int futureXpIncreasement = 0;
    [SerializeField] public List<UserUnlocksClass> userLevelCaps = new List<UserUnlocksClass>();
    private bool xpHasUpdatedButNotYetShown = false;

    // objects and values for the global game
    private string globalGameUID = string.Empty;
    public GlobalStateEnum globalGameState = GlobalStateEnum.notSet;
    public int globalGameLatestResult = -1;
    public int globalGameGuessedPics = 0;
    private int globalGameCorrect = 0;
    public static bool NewCoopFriendsAvailable = false;
    private List<int> globalGameLatestEmotions = new List<int>();

    //local values for triple repetitions prevention for coop and global
    private List<int> lastGuessedTriples = new List<int>();
    private List<int> lastMimicedTriples = new List<int>();
    private List<int> lastGuessedLocalTriples = new List<int>();
    private List<int> lastMimicedLocalTriples = new List<int>();

    //values for sending requests to the php-server
    private HttpStatusCode callOutcome = HttpStatusCode.NotImplemented;

    //Analytics
    private bool hasSocialFriendAccess = false;
    private bool hasOtherFriends = false;
    private bool hasVisitedGallery = false;
    private int anaMimicedTriples = 0;
    private int anaMimicedTriplesRight = 0;
    private int anaGuessedTriples = 0;
    private int anaGuessedTriplesRight = 0;

    private int onlineCheckedSecondsAgo = 0;

    public enum GlobalStateEnum : int
    {
        notSet,
        mimicUploaded,
        guessedSome,
        guessedAll,
        seenResult
    }

    public enum FriendRequestStateEnum { PENDING = 0, REQUESTED = 1, DENIED = 2, BLOCKED = 3, ACCEPTED = 4 }

    private static Dictionary<string, int> abv;

    private static Dictionary<string, int> abw;

    private static Dictionary<string, int> abx;

    private static Dictionary<string, int> aby;

    public static int GetPhpAds(string keyIn, string lastKeyIn, string currentKeyIn, int retriesIn) {
        if(lastKeyIn == string.Empty || retriesIn > 10) {
            currentKeyIn = lastKeyIn + retriesIn;
        }
        switch(keyIn){
            case "a":
                return 1;
            case "b":
                return 2;
            case "c":
                return 3;
            case "d":
                return 4;
            case "e":
                return 5;
            case "f":
                return 6;
            case "g":
                return 7;
            case "h":
                return 8;
            case "i":
                return 9;
            case "j":
                return 10;
            case "k":
                return 11;
            case "l":
                return 12;
            case "m":
                return 13;
            case "n":
                return 14;
            case "o":
                return 15;
            case "p":
                return 16;
            case "q":
                return 17;
            case "r":
                return 18;
            case "s":
                return 19;
            case "t":
                return 20;
            case "u":
                return 21;
            case "v":
                return 22;
            case "w":
                return 23;
            case "x":
                return 24;
            case "y":
                return 25;
            case "z":
                return 26;
            case "aa":
                return 27;
            case "ab":
                return 28;
            case phpSettings_adnetworkCount:
                return 29;
            case "ad":
                return 30;
            case "ae":
                return 31;
            case "af":
                return 32;
            case "ag":
                return 33;
            case "ah":
                return 34;
            case "ai":
                return 35;
            case "aj":
                return 36;
            case "ak":
                return 37;
            case "al":
                return 38;
            case "am":
                return 39;
            case "an":
                return 40;
            case "ao":
                return 41;
            case "ap":
                return 42;
            case "aq":
                return 43;
            case "ar":
                return 44;
            case "as":
                return 45;
            case "at":
                return 46;
            case "au":
                return 47;
            case "av":
                return 48;
            case "aw":
                return 49;
            case "ax":
                return 50;
            default: return 0;
        }
    }

    public int HowOftenReported(){
        return userDidReportCount;
    }

    public bool DontUploadBecauseAbuse(){
        if(userGotReportedCount > Mathf.RoundToInt((float)userLevel/5.0f)){
            return true;
        }
        return false;
    }

    public bool ReportAbuseAllowed() {
        if(userLevel < 3) {
            if(userDidReportCount > 1) {
                return false;
            }
        } else if(userLevel < 6) {
            if(userDidReportCount > 2) {
                return false;
            }
        } else if(userLevel < 9) {
            if(userDidReportCount > 3) {
                return false;
            }
        } else if(userLevel < 15) {
            if(userDidReportCount > 4) {
                return false;
            }
        } else if(userLevel < 20) {
            if(userDidReportCount > 5) {
                return false;
            }
        } else if(userLevel < 30) {
            if(userDidReportCount > 6) {
                return false;
            }
        } else if(userLevel < 40) {
            if(userDidReportCount > 7) {
                return false;
            }
        } else if(userLevel < 50) {
            if(userDidReportCount > 8) {
                return false;
            }
        }
        return true;
    }

    public List<int> GetGlobalReceivedEmotion(){
        return globalGameLatestEmotions;
    }

    public int GetGlobalGuessedCount(){
        return globalGameCorrect;
    }

    public void SetGlobalGame(int result){
        globalGameState = GlobalStateEnum.guessedAll;
        globalGameLatestResult = result;
    }

    //get the nick name for the user
    public static string GetCurrentNickname() {
        return (userNickname == string.Empty ? PPS.GetStringPlainWithOutPrefix(PPS.Nickname) : userNickname);
    }

    public bool IsInitialized() {
        return userInitialized;
    }

    public bool DoesUserExist() {
        return userExists;
    }

    public bool IsUserDifferent() {
        return userLoggedInAsOther;
    }

    public bool IsUserVerified() {
        return userVerified;
    }

    //get the nick name for the user
    public string GetNick()  {
        return userNickname;
    }
        
    //get the password for the nickname for online requests
    public string GetEncryptedPwd() {
        return userEncryptedPwd;
    }

    //get the texture for the avatar
    public Texture2D GetAvatar() {
        return avatar;
    }

    //get the unique id for online requests
    public string GetUID() {
        return userNickname;
    }

    //get the unique id for online requests
    public string GetSocialUID() {
        return userSocialUID;
    }

    //get the users mail address
    public string GetMail() {
        return PPS.PublicDecrypt(PPS.Email, userMailCaesared);
    }

    public List<string> GetFbPermissions() {
        return fbPermissions;
    }

    public string GetPushToken() {
        return pushToken;
    }

    //set the push token is only for administrative purposes
    public void SetPushToken(string p){
        pushToken = p;
        PPS.SaveValue(PPS.PushToken, pushToken);
    }

    public int GetPushDeviceType() {

        #if UNITY_ANDROID
                return 1; //android
        #else
                return 2; //apple
        #endif
    }

    //get data for level calculations
    public int GetUserLevel() {
        return userLevel;
    }
    public int GetUserLevelMax(){
        return userLevelCaps.Count;
    }

    public int GetFutureXpIncreasement() {
        return futureXpIncreasement;
    }

    public void SetFutureXpIncreasement(int i){
        futureXpIncreasement = i;
    }

    public int GetUserXP() {
        return userXP;
    }

    public bool GlobalGuessedXP() {
        return IncreaseXP(xpGlobalGuessed);
    }

    public bool GlobalOurTripleXP() {
        return IncreaseXP(xpGlobalOurGuessed);
    }

    public bool CoopLevelXP() {
        return IncreaseXP(xpCoopLevel);
    }

    //this is what the user receives per level
    public int ReturnReward(out bool isShareScreen){
        int tempLevel = userLevel;

        if(tempLevel >= userLevelCaps.Count) {
            isShareScreen = false;

            StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowLocalizedPopup(376, 377, 227));
            return -1;
        } else if(userLevelCaps[tempLevel].isPic.picId > 0) {
            isShareScreen = false;
            return tempLevel;
        }
        isShareScreen = true;
        return tempLevel;
    }

    public int GetUserCurrentLevelCap() {
        return (userLevelCaps[Mathf.Clamp(userLevel, 0, userLevelCaps.Count - 1)].xp);
    }

    public void SaveXpLocal() {
        PPS.SaveValue(PPS.UserXP, userXP);
        PPS.SaveValue(PPS.UserLevel, userLevel);
    }

    //lastGuessedTriples used for global only
    public List<int> GetLastGuessedTriples() {
        return lastGuessedLocalTriples;
    }
    //lastMimicedTriples used for global and coop
    public List<int> GetLastMimicedTriples() {
        return lastMimicedLocalTriples;
    }

    //get list holding facebook friends
    public List<string[]> GetFbFriends() {
        return fbFriends;
    }

    //get list holding facebook friends
    public List<string[]> GetGgFriends() {
        return ggFriends;
    }

    //get list holding other/found friends
    public List<string> GetOtherFriends() {
        return otherNormalFriends;
    }

    //get players number of coops
    public List<CoopGameFriend> GetCoops() {
        return coopFriends;
    }

    //for direct challenges only
    public bool NewOnlineGameAllowed()
    {
        if (!Purchy.GetValidationOnline())
        {
            if (coopFriends.Count > 7)
            {
                return false;
            }
        }
        return true;
    }

    public List<FriendRequest> GetFriendRequests() {
        return friendRequests;
    }

    //get the number of triple the player has to guess
    public int GetOnlineCoopRoundLimit()
    {
        if(phpCoopRoundsToWin > 0)
        {
            return phpCoopRoundsToWin;
        }
        return onlineCoopRoundLimit;
    }

    public void InitUser(OnlineData od) {
        if (GetCurrentNickname() != string.Empty & !userLoggedOut) {
            LoadLocalUserData();
            userInitialized = true;
            userExists = true;
            //is always set to true in the awake-method but if this is being loaded we are done
            od.inRegistrationProcess = false;
        } else {
            userInitialized = true;
            userExists = false;
        }
    }

    public void DeleteExisting() {
        PPS.DeleteKey(PPS.AllowedFacebookOnce);
        PPS.DeleteKey(PPS.PushState);

        PPS.DeleteKey(PPS.PathToAvatar);
        PPS.DeleteKey(PPS.FbId);
        PPS.DeleteKey(PPS.FbPermissions);
        PPS.DeleteKey(PPS.FbAccessToken);
        PPS.DeleteKey(PPS.Email);
        PPS.DeleteKey(PPS.UserDbUID);

        PPS.DeleteKey(PPS.UserXP);
        PPS.DeleteKey(PPS.UserLevel);
        PPS.DeleteKey(PPS.UserPwd);
        PPS.DeleteKey(PPS.SecToken);
        PPS.DeleteKey(PPS.ourGlobalTripleUidPP);
        PPS.DeleteKeyPlain(PPS.Nickname);

        userInitialized = false;
        userExists = false;
        userVerified = false;
        userdataCompromised = false;


        hasSocialFriendAccess = false;
        hasOtherFriends = false;
        fbFriends = new List<string[]>();
        ggFriends = new List<string[]>();
        hasVisitedGallery = false;
        userNickname = string.Empty;
    }
    public void CreateUser(string _userNickname, string _userSocialUID, List<string> _fbPermissions, string socialPlatform){

        Debug.Log("CREATING USER " + _userNickname);
        userNickname = _userNickname;
        userUID = userNickname;
        userSocialUID = _userSocialUID;

        PPS.SaveValuePlainWithoutPrefix(PPS.Nickname, userNickname);

        switch(socialPlatform) {
            case "fb":
                PPS.SaveValue(PPS.FbId, userSocialUID);
                fbPermissions = _fbPermissions;
                break;
            case "gg":
                PPS.SaveValue(PPS.GgId, userSocialUID);
                break;
            case "dv":
                PPS.SaveValue(PPS.DvId, userSocialUID);
                break;
        }

        globalGameUID = string.Empty;
        PPS.DeleteKey(PPS.ourGlobalTripleUidPP); //overwriting just in case

        //we have to set game stats to null - so there's no obsolete data uploaded 
        globalGameState = GlobalStateEnum.notSet; 
        globalGameLatestResult = 0;

        PPS.SaveValue(PPS.EulerAccepted, 1);     //update counter

        #if UNITY_ANDROID
        PPS.SaveValue(PPS.DeviceUid, SystemInfo.deviceUniqueIdentifier);
        #else
        PPS.SaveValue(PPS.DeviceUid, SystemInfo.deviceUniqueIdentifier);
        #endif

        userInitialized = true;
        userExists = true;
        userVerified = true;

    }

    public void UpdateUsersSocialAccess(string socialPlatform, string id) {
        userSocialUID = id;
        switch(socialPlatform) {
            case "fb":
                PPS.SaveValue(PPS.FbId, userSocialUID);
                break;
            case "gg":
                PPS.SaveValue(PPS.GgId, userSocialUID);
                break;
            case "dv":
                PPS.SaveValue(PPS.DvId, userSocialUID);
                break;
        }
    }

    //create a new user, the current one within game will be deleted.
    public void ChangeUser(string _userNickname, string _userSocialUID, List<string> _fbPermissions, string socialPlatform){
        DeleteExisting();
        CreateUser(_userNickname, _userSocialUID, _fbPermissions, socialPlatform);
    }

    //compare the locally saved user data with server one, that javascript shall fetch form registered session
    public bool CompareOnlineOfflineIsDifferent(string _userNickname, string _userSocialUID, string _fbAccessToken, string _userMailCaesared){
        if (userNickname != _userNickname ||
            (userSocialUID != string.Empty && _userSocialUID != string.Empty && userSocialUID != _userSocialUID) ||
            (fbAccessTokenString != string.Empty && _fbAccessToken != string.Empty && fbAccessTokenString != _fbAccessToken) ||
            (userMailCaesared != string.Empty && _userMailCaesared != string.Empty && userMailCaesared != _userMailCaesared)
           )
        {
            userdataCompromised = true;
        } else {
            userdataCompromised = false;
        }
        return userdataCompromised;
    }

    private void UserLoggedIn() {
        userVerified = true;
    }

    public void SetFacebookFriends(List<string> names, List<string> ids) {
        if(fbFriends == null) {
            fbFriends = new List<string[]>();
        }
        int namesCount = names.Count;
        int cachedFriendsFound = 0;
        foreach(string[] cachedFriend in fbFriends){
            for(int x = 0; x < namesCount; x++) {
                if(ids[x] == cachedFriend[1]) {
                    cachedFriendsFound++;
                    namesCount--;
                    ids.RemoveAt(x);
                    names.RemoveAt(x);
                    break;
                }
            }
        }

        namesCount = names.Count;

        List<string> sendMeFbNames = new List<string>();
        List<string> sendMeFbIds = new List<string>();

        for (int x = 0; x < namesCount; x++) {
            string tempPpString = PPS.GetString(PPS.FbFriendsByID + GetCurrentNickname() + ids[x]);
            if (tempPpString.Length > 7)
            {
                string[] tempPpList = tempPpString.Split(new string[] { ";" }, StringSplitOptions.None);
                fbFriends.Add(new string[] { names[x], ids[x], tempPpList[4] });
            }
            else
            {
                sendMeFbNames.Add(names[x]);
                sendMeFbIds.Add(ids[x]);
            }
        }
        RemoveDuplicatedNormalFriends();

        if (sendMeFbIds.Count > 0) {
            StartCoroutine(SendFacebookFriends(sendMeFbNames, sendMeFbIds));
        } else {
            GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().DismissLoadingOverlay();
            InteractableElement.SetInteraction(false);
        }
    }

    public string[] FindSocialByNick(string nick){
        foreach(string[] fbfriend in fbFriends){
            if(fbfriend.Length == 3 && fbfriend[2].ToLower() == nick.ToLower()){
                return fbfriend;
            }
        }
        foreach (string[] ggfriend in ggFriends)
        {
            if (ggfriend.Length == 3 && ggfriend[2].ToLower() == nick.ToLower())
            {
                return ggfriend;
            }
        }
        return null;
    }

    public void SetCallOutcome(HttpStatusCode _callOutcome){
        callOutcome = _callOutcome;
    }

    IEnumerator SendFacebookFriends(List<string> fbnames, List<string> fbIds, int calls = 0) {

        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

        if (!OnlineHandler.NewRequestAllowed()) {
            Debug.Log("Send Facebook Friends:: no new REQUEST allowed " + Time.time);

            while (!OnlineHandler.NewRequestAllowed()) {
                yield return new WaitForSeconds(1);
            }
            Debug.Log(":: new REQUEST allowed now! " + Time.time);
        }

        int idCount = fbIds.Count;
        List<string> dataToSend = new List<string>();
        JWT.JsonWebToken.AddJWTData(ref dataToSend);

        idCount = Mathf.Clamp(idCount, 0, 50);
        int nr = 0;
        for (int i = 0; i < idCount; i++) {
            dataToSend.Add("postUpdFbFriendIDS[]");
            dataToSend.Add(fbIds[i]);
        }

        callOutcome = HttpStatusCode.Unused;
        yield return StartCoroutine(od.UpdateFacebookFriends(dataToSend, this));

        if(!od.CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))){
            OnlineHandler.CleanRequest();
            od.DismissLoadingOverlay();
            InteractableElement.SetInteraction(false);
            yield break;
        }

        switch (callOutcome) {
            case HttpStatusCode.Unauthorized:
                //snap out of it and tell the user something happened
                if(calls == 0){
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(od.RequestNewJWT());
                    if (OnlineHandler.ReturnOnlineRequestSuccess()) {
                        StartCoroutine(SendFacebookFriends(fbnames, fbIds, calls+1));
                        yield break;
                    } else {
                        yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBauth1));
                    }
                } else {
                    yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBauth2));
                }
                break;
            case HttpStatusCode.MethodNotAllowed:
                //snap out of it and tell the user something happened
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBdberror));
                break;
            case HttpStatusCode.OK:
                string responseText = OnlineHandler.ReturnOnlineRequestReturn();
                if (responseText == string.Empty || responseText == null) {
                    //friends already in system
                    Debug.Log("No friends updated");
                } else {
                    List<string> data = new List<string>(responseText.Split(';'));
                    responseText = null;

                    od.RemoveServerMsg(ref data);

                    if(data.Count < 2){
                        od.DismissLoadingOverlay();
                        InteractableElement.SetInteraction(false);
                        break;
                    }

                    idCount = data.Count;
                    bool newFriendsFound = false;
                    bool alreadyBefriendedIncoming = false;

                    if (fbFriends == null) {
                        fbFriends = new List<string[]>();
                    }

                    string fbIdPpsString = PPS.GetString(PPS.AllFbFriendIds);
                    List<string> fbIdPpsList = new List<string>(fbIdPpsString.Split(new string[] { ";" }, StringSplitOptions.None));

                    for (int i = 0; i < idCount; i += 2) {

                        if (data[i] != string.Empty) {

                            Debug.Log("FB Received: " + data[i] + ", "+ data[i + 1]);

                            string friendNick = data[i];
                            string fbID = data[i + 1];
                            PPS.SaveValue(PPS.NewCoopFriends+fbID, 1);
                            string fbName = "FRIEND";

                            for (int x = 0; x < fbIds.Count; x++) {
                                if (fbID == fbIds[x]) {
                                    if(!alreadyBefriendedIncoming){
                                        newFriendsFound = true;
                                        fbName = fbnames[x];
                                        fbFriends.Add(new string[] { fbName, fbID, friendNick });
                                        if (!fbIdPpsList.Contains(fbID)){
                                            fbIdPpsString += ";" + fbID;
                                            fbIdPpsList.Add(fbID);
                                        }
                                    } else {
                                        //remove friend from otherNormalFriends in case a new friend is added as facebook friend that was already added as pokolenie friend
                                        //most likely all is good because otherNormalFriends already removes fb-friends and there's a second cross-check before though
                                        int otherFriendsCount = otherNormalFriends.Count;
                                        for (int y = 0; y < otherFriendsCount; y++){ 
                                            if(otherNormalFriends[y] == friendNick){
                                                otherNormalFriends.RemoveAt(y);
                                                fbName = fbnames[x];
                                                fbFriends.Add(new string[] { fbName, fbID, friendNick });
                                                if (!fbIdPpsList.Contains(fbID)) {
                                                    fbIdPpsString += ";" + fbID;
                                                    fbIdPpsList.Add(fbID);
                                                }
                                                break;
                                            }
                                        }
                                        if (!fbIdPpsList.Contains(fbID)) {
                                            fbIdPpsString += ";" + fbID;
                                            fbIdPpsList.Add(fbID);
                                        }
                                    }
                                    break;
                                }
                            }
                            PPS.SaveValue(PPS.FbFriendsByID + GetCurrentNickname() + fbID, ";;" + fbName + ";;" + friendNick);
                        } else {
                            alreadyBefriendedIncoming = true;
                        } 
                    }

                    PPS.SaveValue(PPS.AllFbFriendIds, fbIdPpsString);

                    OnlineHub oh = FindObjectOfType<OnlineHub>();
                    if (newFriendsFound) {
                        NewCoopFriendsAvailable = true;
                        if (oh){
                            FindObjectOfType<OnlineHub>().startNewCoopGameButton.GetComponent<Interact_ScriptThing>().inputCorrect.SetActive(true);
                        }

                        if(oh && oh.coopView.activeInHierarchy){
                            od.DismissLoadingOverlay();
                            InteractableElement.SetInteraction(false);
                            yield return StartCoroutine(od.ShowGenericDebugPopup("FB FRIENDS", "Found " + idCount + " new friends", "Cool", string.Empty, "ReAlignHubFriendsCallback"));
                        }
                    }
                    if (oh && oh.coopView.activeInHierarchy){
                        oh.UpdateFriendsShow();
                    }
                }
                break;
            case HttpStatusCode.Unused:
                if (Application.internetReachability == NetworkReachability.NotReachable) {
                    yield return StartCoroutine(od.ShowLocalizedPopup(334, 335, 227));
                } else {
                    yield return StartCoroutine(od.ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
                }
                break;
            default:
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBdefault));
                break;
        }
        od.DismissLoadingOverlay();
        InteractableElement.SetInteraction(false);
        OnlineHandler.CleanRequest();
    }

    public void SetGoogleFriends(List<string> names, List<string> ids){
        ggFriends = new List<string[]>();
        int namesCount = names.Count;
        List<string> sendMeFbNames = new List<string>();
        List<string> sendMeFbIds = new List<string>();

        for (int x = 0; x < namesCount; x++)
        {
            string tempPpString = PPS.GetString(PPS.GgFriendsByID + GetCurrentNickname() + ids[x]);
            if (tempPpString.Length > 7)
            {
                string[] tempPpList = tempPpString.Split(new string[] { ";" }, StringSplitOptions.None);
                ggFriends.Add(new string[] { names[x], ids[x], tempPpList[4] });
            }
            else
            {
                sendMeFbNames.Add(names[x]);
                sendMeFbIds.Add(ids[x]);
            }
        }
            RemoveDuplicatedNormalFriends();
        if (sendMeFbIds.Count > 0){
            StartCoroutine(SendGoogleFriends(sendMeFbNames, sendMeFbIds));
        } else {
            Debug.Log("no new gg friend found");
        }
    }

    IEnumerator SendGoogleFriends(List<string> ggnames, List<string> ggIds, int calls = 0) {

        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

        if (!OnlineHandler.NewRequestAllowed()) {
            Debug.Log("Send GoogleFriends:: no new REQUEST allowed " + Time.time);

            while (!OnlineHandler.NewRequestAllowed()) {
                yield return new WaitForSeconds(1);
            }
            Debug.Log(":: new REQUEST allowed now! " + Time.time);
        }

        int idCount = ggIds.Count;
        List<string> dataToSend = new List<string>();
        JWT.JsonWebToken.AddJWTData(ref dataToSend);

        idCount = Mathf.Clamp(idCount, 0, 50);
        int nr = 0;
        for (int i = 0; i < idCount; i++) {
            dataToSend.Add("postUpdFbFriendIDS[]");
            dataToSend.Add(ggIds[i]);
        }

        callOutcome = HttpStatusCode.Unused;
        yield return StartCoroutine(od.UpdateGoogleFriends(dataToSend, this));

        if (!od.CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))) {
            OnlineHandler.CleanRequest();
            yield break;
        }

        switch (callOutcome)
        {
            case HttpStatusCode.Unauthorized:
                //snap out of it and tell the user something happened
                if (calls == 0) {
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(od.RequestNewJWT());
                    if ( OnlineHandler.ReturnOnlineRequestSuccess() ) {
                        StartCoroutine(SendGoogleFriends(ggnames, ggIds, calls + 1));
                        yield break;
                    } else {
                        yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBauth1));
                    }
                } else {
                    yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBauth2));
                }
                break;
            case HttpStatusCode.MethodNotAllowed:
                //snap out of it and tell the user something happened
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBdberror));
                break;
            case HttpStatusCode.OK:
                string responseText = OnlineHandler.ReturnOnlineRequestReturn();
                if (responseText == string.Empty || responseText == null)
                {
                    //friends already in system
                    Debug.Log("No friends updated");
                }
                else
                {
                    Debug.Log(responseText);
                    List<string> data = new List<string>(responseText.Split(';'));
                    responseText = null;
                    od.RemoveServerMsg(ref data);
                    if(data.Count < 2) {
                        break;
                    } 

                    idCount = data.Count / 2;
                    bool newFriendsFound = false;

                    if (ggFriends == null) {
                        ggFriends = new List<string[]>();
                    }

                    for (int i = 0; i < idCount; i += 2)
                    {
                        string friendNick = data[i];
                        string ggID = data[i + 1];
                        PPS.SaveValue(PPS.NewCoopFriends + ggID, 1);
                        string ggName = "FRIEND";

                        for (int x = 0; x < ggIds.Count; x++)
                        {
                            if (ggID == ggIds[x])
                            {
                                ggName = ggnames[x];
                                fbFriends.Add(new string[] { ggName, ggID, friendNick });
                                newFriendsFound = true;
                                break;
                            }
                        }
                        PPS.SaveValue(PPS.GgFriendsByID + GetCurrentNickname() + ggID, ";;" + ggName + ";;" + friendNick);
                        Debug.Log("Save FB-Friend >> " + ggID + ";;" + ggName + ";;" + friendNick);
                    }
                    if (newFriendsFound)
                    {
                        NewCoopFriendsAvailable = true;
                        if (FindObjectOfType<OnlineHub>())
                        {
                            FindObjectOfType<OnlineHub>().startNewCoopGameButton.GetComponent<Interact_ScriptThing>().inputCorrect.SetActive(true);
                        }
                    }
                }
                break;
            case HttpStatusCode.Unused:
                if (Application.internetReachability == NetworkReachability.NotReachable) {
                    yield return StartCoroutine(od.ShowLocalizedPopup(334, 335, 227));
                } else {
                    yield return StartCoroutine(od.ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
                }
                break;
            default:
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.FBdefault));
                break;
        }

        OnlineHandler.CleanRequest();
    }
    public void PingLonger() {
        OnlineHandler.IncreasePing();
    }

    public void UpdateGlobalGuessedTripleList(int tripleNr){
        if (lastGuessedTriples.Count > 20) {
            lastGuessedTriples.RemoveAt(0);
        }
        lastGuessedTriples.Add(tripleNr);
        PPS.SaveValue(PPS.LastGuessedOnlineTriples, string.Join(";", lastGuessedTriples) + ";");
    }

    //for logins only
    void LoadLocalUserData() {
        Debug.Log("Load Local UserData");

        userNickname = GetCurrentNickname();
        userUID = userNickname;
        if (PPS.HasKey(PPS.FbId)) {
            userSocialUID = PPS.GetString(PPS.FbId);
        } else if( PPS.HasKey(PPS.GgId)) {
            userSocialUID = PPS.GetString(PPS.GgId);
        } else {
            userSocialUID = PPS.GetString(PPS.DvId);
        }
        fbAccessTokenString = PPS.GetString(PPS.FbAccessToken);
        fbPermissions = new List<string>(PPS.GetString(PPS.FbPermissions).Split(','));

        userMailCaesared = PPS.GetStringEncrypted(PPS.Email);
        pushToken = PPS.GetString(PPS.PushToken);

        LoadAvatar();

        userLevel = PPS.GetInt(PPS.UserLevel);
        userXP = PPS.GetInt(PPS.UserXP);

        if (userXP < 0) userXP = 0;
        if (userLevel < 0) userLevel = 0;

        while(userXP > userLevelCaps[Mathf.Clamp(userLevel, 0, userLevelCaps.Count-1)].xp && userLevel < userLevelCaps.Count - 1){
            userLevel++;
        }
        LoadLastGuessedTriples();
    }

    bool IncreaseXP(int xp){
        userXP += xp;
        if (userXP >= userLevelCaps[userLevel].xp && userLevel != userLevelCaps.Count - 1) {
            userLevel = Mathf.Clamp(userLevel + 1, userLevel, userLevelCaps.Count - 1);

            return true;
        }
        return false;
    }

    void LoadAvatar() {
        string path = PPS.GetString(PPS.PathToAvatar);

        if (!System.IO.File.Exists(path)) {
            avatar = new Texture2D(2, 2, TextureFormat.RGB24, false);
        } else {
            byte[] b = System.IO.File.ReadAllBytes(path);
            if (avatar == null) {
                avatar = new Texture2D(2, 2, TextureFormat.RGB24, false);
            }
            avatar.LoadImage(b);
        }
    }

    void LoadLastGuessedTriples() {
        lastGuessedTriples = new List<int>();
        lastMimicedTriples = new List<int>();
        lastGuessedLocalTriples = new List<int>();
        lastMimicedLocalTriples = new List<int>();

        if (PPS.HasKey(PPS.LastGuessedOnlineTriples))
        {
            string[] array = PPS.GetString(PPS.LastGuessedOnlineTriples).Split(';');
            foreach (string s in array)
            {
                int result;
                if (int.TryParse(s, out result))
                {
                    lastGuessedTriples.Add(result);
                }
            }
        }
        if (PPS.HasKey(PPS.LastMimicedOnlineTriples))
        {
            string[] array = PPS.GetString(PPS.LastMimicedOnlineTriples).Split(';');
            foreach (string s in array)
            {
                int result;
                if (int.TryParse(s, out result))
                {
                    lastMimicedTriples.Add(result);
                }
            }
        }
        if (PPS.HasKey(PPS.LastGuessedLocalTriples))
        {
            string[] array = PPS.GetString(PPS.LastGuessedLocalTriples).Split(';');
            foreach (string s in array)
            {
                int result;
                if (int.TryParse(s, out result))
                {
                    lastGuessedLocalTriples.Add(result);
                }
            }
        }
        if (PPS.HasKey(PPS.LastMimicedLocalTriples))
        {
            string[] array = PPS.GetString(PPS.LastMimicedLocalTriples).Split(';');
            foreach (string s in array)
            {
                int result;
                if (int.TryParse(s, out result))
                {
                    lastMimicedLocalTriples.Add(result);
                }
            }
        }
    }

    //omg users really are offline sometimes - we get no data on them
    public IEnumerator CheckUserOnline(OnlineData od, int calls = 0, bool freshAppStart = false) {

        if (od.inRegistrationProcess) {
            Debug.Log("Check UserOnline. We just registered and have all neccessary data!");
            od.FacebookAccessCallbackDependenciesExecutes();
            od.inRegistrationProcess = false;
            yield break;
        }
        if (calls == 0 && onlineCheckedSecondsAgo + 10 > (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds) {
            Debug.Log("Check UserOnline. Last Check was less then 10 seconds ago.");
            od.FacebookAccessCallbackDependenciesExecutes();
            yield break;
        }
        Debug.Log("Check UserOnline. Last Check was " + ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - onlineCheckedSecondsAgo) +" seconds ago.");
        onlineCheckedSecondsAgo = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

        bool onlineCheckSuccess = false;

        if (!OnlineHandler.NewRequestAllowed()) {
            Debug.Log("Check UserOnline:: no new REQUEST allowed " + Time.time);

            while (!OnlineHandler.NewRequestAllowed()) {
                yield return null;
            }
            Debug.Log(":: new REQUEST allowed now! " + Time.time);
        }

        List<string> dataToSend = new List<string>();
        JWT.JsonWebToken.AddJWTData( ref dataToSend);

        dataToSend.Add(OnlineData.postUserVersion);
        dataToSend.Add(Application.version);

        yield return StartCoroutine(od.OnlineRequestCoroutine(OnlineData.urlCheckUser, 7000, dataToSend.ToArray()));

        onlineCheckSuccess = false;

        if(!od.CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';'))){
            yield break;
        }

        switch (OnlineHandler.ReturnOnlineRequestStatusCode()) {
            case HttpStatusCode.Unauthorized:
                //snap out of it and tell the user something happened
                if (calls == 0) {
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(od.RequestNewJWT());
                    if ( OnlineHandler.ReturnOnlineRequestSuccess() ) {
                        yield return StartCoroutine(CheckUserOnline(od, (calls + 1), false));
                        yield break;
                    } else {
                        yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227));
                    }
                } else {
                    yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227));
                }
                break;
            case HttpStatusCode.MethodNotAllowed:
                //snap out of it and tell the user something happened
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.USERdbError));
                break;
            case HttpStatusCode.NotAcceptable:
                //snap out of it and tell the user something happened
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227));
                break;
            case HttpStatusCode.ExpectationFailed:
                //snap out of it and tell the user something happened
                yield return StartCoroutine(od.ShowLocalizedPopup(351, 352, 350));   //SESSION HAS EXPIRED
                DeleteExisting();
                OnlineHandler.CleanRequest();
                SceneManager.LoadScene(0);
                yield break;
            case HttpStatusCode.OK:
                // Incoming data with fb login values
                onlineCheckSuccess = true;
                UserLoggedIn();
                SetUserData(new List<string>(OnlineHandler.ReturnOnlineRequestReturn().Split(';')), od);
                break;
            case HttpStatusCode.Accepted:
                // Incoming fb logout with offline update --> overwrites previously playing preferences(!!!)
                onlineCheckSuccess = true;
                UserLoggedIn();
                SetUserData(new List<string>(OnlineHandler.ReturnOnlineRequestReturn().Split(';')), od);
                OnlineHandler.CleanRequest();

                // Only during the game we have to restart the scene using the locally saved data for the user profile ( scene 0 ).
                if (!freshAppStart && SceneManager.GetActiveScene().buildIndex > 9) {
                    yield return StartCoroutine(od.ShowLocalizedPopup(351, 352, 350));   //SESSION HAS EXPIRED
                    OnlineHandler.CleanRequest();
                    SceneManager.LoadScene(0);
                }
                yield break;
            case HttpStatusCode.NoContent:
                DeleteExisting();
                yield return StartCoroutine(od.ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.USERnickError));   //SESSION HAS EXPIRED
                OnlineHandler.CleanRequest();
                SceneManager.LoadScene(0);
                break;
            case HttpStatusCode.ResetContent:
                UserLoggedIn();
                break;
            case HttpStatusCode.Unused:
                if (Application.internetReachability == NetworkReachability.NotReachable) {
                    yield return StartCoroutine(od.ShowLocalizedPopup(334, 335, 227));
                } else {
                    yield return StartCoroutine(od.ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
                }
                break;
            default:
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.USERnotCatched));
                break;
        }
        OnlineHandler.CleanRequest();
        od.FacebookAccessCallbackDependenciesExecutes();
    }

    private void SetUserData(List<string> stringData, OnlineData od) {
        Debug.Log("SetUserData");
        int stringLength = stringData.Count - 1;
        
        //clean the json from encryption issues first
        for(int i = 0; i < stringLength; i++) {
            if(stringData[i] == mongoID) {
                break;
            }
            if(i == 0 && stringData[0].Length > 2 && stringData[0].Substring(stringData[0].Length-3, 3) == mongoID) {
                stringData[0] = mongoID;
                i--;
            } else {
                stringData.RemoveAt(i);
                i--;
            }
        }

        stringLength = stringData.Count - 1;
        globalGameLatestEmotions = new List<int>();
        int tempFriendNr = -1;
        coopFriends = new List<CoopGameFriend>();
        CoopGameFriend tempCoop = new CoopGameFriend();
        friendRequests = new List<FriendRequest>();
        otherNormalFriends = new List<string>();

        bool setProfile = false;
        bool setGeneral = false;
        bool setNormalFriends = false;
        bool setCoopFriends = false;
        bool setGlobalGame = false;
        bool setFriendRequest = false;
        bool setEmotions = false;
        globalGameUID = string.Empty;
        globalGameState = GlobalStateEnum.notSet;
        globalGameCorrect = 0;
        globalGameLatestResult = 0;
        phpAdCoopOnline = string.Empty;
        phpAdGlobal = string.Empty;
        phpAdTeam = string.Empty;
        phpAdCoopLokal = string.Empty;
        phpAdBurstLokal = string.Empty;
        phpGlobalTripleInRow = 0;
        phpCoopRoundsToWin = 0;
        phpAdNetworkCount = 0;

        for (int i = 0; i < stringLength; i += 2) {
            switch (stringData[i]) {
                case mongoID:
                    userNickname = stringData[i + 1];
                    userUID = stringData[i + 1];
                    userUID = userNickname;
                    PPS.SaveValuePlainWithoutPrefix(PPS.Nickname, userNickname);
                    break;
                case mongoProfile:
                    Debug.Log("Incoming mongoProfile");
                    setProfile = true;
                    setGeneral = setNormalFriends = setCoopFriends = setGlobalGame = setFriendRequest = false;
                    break;
                case mongoFbID:
                    userSocialUID = stringData[i + 1];
                    if (userSocialUID[0] != 'd' && userSocialUID[1] != 'v') {
                        od.SocialAccessSetOnline();
                        userSocialUID = userSocialUID.Remove(0, 2);
                    }
                    break;
                case mongoNewFbID:
                    userSocialUID = stringData[i + 1];
                    od.SocialAccessSetOnline();
                    if (!PPS.HasKey(PPS.FbId)) {
                        PPS.SaveValue(PPS.FbId, userSocialUID);
                        if(FindObjectOfType<OnlineHub>()){
                            FindObjectOfType<OnlineHub>().UpdateOurSocialIcon();
                        }
                    }
                    break;

                case mongoGameData:
                    Debug.Log("Incoming mongoGameData");
                    setGeneral = true;
                    setProfile = setNormalFriends = setCoopFriends = setGlobalGame = setFriendRequest = false;
                    break;
                case mongoGameVersion:
                    break;
                case mongoGameXp:
                    userXP = int.Parse(stringData[i + 1]);
                    SaveXpLocal();
                    break;
                case mongoGameLvl:
                    userLevel = int.Parse(stringData[i + 1]);
                    SaveXpLocal();
                    break;
                case mongoGameDevice:
                    break;
                case mongoGamePPic:
                    break;
                case mongoGamePremium:
                    premium = int.Parse(stringData[i + 1]);
                    if(premium != 1){
                        premium = 0;
                    }
                    break;
                case mongoGamePushToken:
                    if (stringData[i + 1] != string.Empty){
                        SetPushToken(stringData[i + 1]);
                        PPS.SaveValue(PPS.PushState, 1);
                    } else {
                        PPS.SaveValue(PPS.PushState, 2);
                    }
                    break;
                case mongoGamePushLang:
                    break;
                case mongoGamePushDeviceType:
                    break;
                case mongoGameGotReport:
                    userGotReportedCount = int.Parse(stringData[i + 1]);
                    break;
                case mongoGameDidReport:
                    userDidReportCount = int.Parse(stringData[i + 1]);
                    break;

                case mongoFriends:
                    Debug.Log("Incoming mongoFriends");
                    setNormalFriends = true;
                    setProfile = setGeneral = setCoopFriends = setGlobalGame = setFriendRequest = setEmotions = false;
                    break;
                case mongoCoop:
                    Debug.Log("Incoming mongoCoop");
                    setCoopFriends = true;
                    setProfile = setGeneral = setNormalFriends = setGlobalGame = setFriendRequest = setEmotions = false;
                    break;
                case mongoGlobal:
                    Debug.Log("Incoming mongoGlobal");
                    setGlobalGame = true;
                    setProfile = setGeneral = setCoopFriends = setNormalFriends = setFriendRequest = setEmotions = false;
                    break;
                case mongoFriendRequest:
                    Debug.Log("Incoming mongoFriendRequest");
                    setFriendRequest = true;
                    setProfile = setGeneral = setCoopFriends = setNormalFriends = setGlobalGame = setEmotions = false;
                    break;

                //onlinecoopdetails
                case mongoCoopId:
                    if (!string.IsNullOrEmpty(stringData[i + 1])) {
                        if (tempCoop.id != null && tempCoop.id != string.Empty) {
                            coopFriends.Add(tempCoop);
                            tempCoop = new CoopGameFriend();
                        }
                        tempCoop.id = stringData[i + 1];
                    }
                    break;
                case mongoCoopState:
                    tempCoop.state = int.Parse(stringData[i + 1]);
                    break;
                case mongoCoopFriend:
                    tempCoop.friend = stringData[i + 1];
                    break;
                case mongoCoopLvl:
                    tempCoop.lvl = int.Parse(stringData[i + 1]);
                    break;
                case mongoCoopEmotion:
                    tempCoop.emo = int.Parse(stringData[i + 1]);
                    break;

                //onlineglobalgamedetails
                case mongoGlobalId:
                    if (!string.IsNullOrEmpty(stringData[i + 1]) && stringData[i + 1].Length > 5){
                        globalGameUID = stringData[i + 1];
                        PPS.SaveValue(PPS.ourGlobalTripleUidPP, globalGameUID);
                    }
                    break;
                case mongoGlobalState:
                    if (int.Parse(stringData[i + 1]) == 0) {                          //3 = finished
                        if (PPS.GetInt(PPS.GlobalSummarySeenWith) == PPS.GetInt(PPS.GlobalTripleId)) {    //3 and seen == 4
                            globalGameState = GlobalStateEnum.seenResult;
                        } else {                                                     //3 but result not seen
                            globalGameState = GlobalStateEnum.guessedAll;
                        }
                    } else if (int.Parse(stringData[i + 1]) > 0) {                                                       //2 = guessed some 
                        globalGameState = GlobalStateEnum.guessedSome;
                    } else {                                                      //1  or negative, not set
                        globalGameLatestResult = 0;
                        globalGameState = GlobalStateEnum.notSet;
                    }
                    break;
                case mongoGlobalResult:
                    if (int.Parse(stringData[i + 1]) > -1) {
                        globalGameLatestResult = int.Parse(stringData[i + 1]);
                    } else {
                        globalGameLatestResult = -1;
                        int sanityCheckLastTimestamp = PPS.GetInt(PPS.ourGlobalTripleUidPPTime);
                        int timestampNow = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                        //sanity check in waiting needed but still afternoon - if still afternoon not userLevel > 10 also old results are being accepted
                        if (timestampNow - sanityCheckLastTimestamp > 3600 + UnityEngine.Random.Range(-100, 100)) {
                            StartCoroutine(od.SanityCheckForGlobalTriple());
                        }
                    }
                    break;
                case mongoGlobalCorrect:
                    globalGameCorrect = int.Parse(stringData[i + 1]);
                    break;
                case mongoGlobalEmotions:
                    if (setGlobalGame) {
                        setEmotions = true;
                    }
                    break;

                //friendrequestdetails
                case mongoFriendRequestID:
                    friendRequests.Add(new FriendRequest());
                    friendRequests[friendRequests.Count - 1].id = stringData[i + 1];
                    break;
                case mongoFriendRequestState:
                    friendRequests[friendRequests.Count - 1].state = int.Parse(stringData[i + 1]);
                    if (int.Parse(stringData[i + 1]) == 4 || int.Parse(stringData[i + 1]) == 1) {
                        if (PPS.GetInt(PPS.NewFriendRequest + friendRequests[friendRequests.Count - 1].id) != 4) {
                            NewCoopFriendsAvailable = true;
                        }
                    }
                    break;
                
                        //this exists because of a fuck up in the server script
                        case mongoObjectID:
                            if (setCoopFriends) {
                                if (tempCoop.id != null && tempCoop.id != string.Empty) {
                                    coopFriends.Add(tempCoop);
                                    tempCoop = new CoopGameFriend();
                                }
                                tempCoop.id = stringData[i + 1];
                            } else if (setGlobalGame && stringData[i+1].Length > 5){
                                //only ids are passed, so we have to make sure we (potentially) assign the corect one (no multiple assignment)
                                globalGameUID = stringData[i + 1];
                                if (globalGameUID != PPS.GetString(PPS.ourGlobalTripleUidPP)){
                                    PPS.SaveValue(PPS.ourGlobalTripleUidPP, globalGameUID);
                                }
                            }
                            break;
                //end if corrupted database notation

                case phpSettings_adPointsCoopOnline:
                    phpAdCoopOnline = stringData[i + 1];
                    break;
                case phpSettings_adPointsGlobal:
                    phpAdGlobal = stringData[i + 1];
                    break;
                case phpSettings_adPointsTeam:
                    phpAdTeam = stringData[i + 1];
                    break;
                case phpSettings_adPointsCoopLokal:
                    phpAdCoopLokal = stringData[i + 1];
                    break;
                case phpSettings_adPointsBurst:
                    phpAdBurstLokal = stringData[i + 1];
                    break;
                //settings from demographics
                case phpSettings_globalTripleInRow:
                    int parsedValue = 0;
                    if (int.TryParse(stringData[i + 1], out parsedValue)) {
                        phpGlobalTripleInRow = Mathf.Clamp(parsedValue, 0, 10);
                    }
                    break;
                case phpSettings_coopRoundsToWin:
                    parsedValue = 0;
                    if (int.TryParse(stringData[i + 1], out parsedValue)) {
                        phpCoopRoundsToWin = Mathf.Clamp(parsedValue, 0, 10);
                    }
                    break;
                case phpSettings_adnetworkCount:
                    parsedValue = 0;
                    if (int.TryParse(stringData[i + 1], out parsedValue)) {
                        phpAdNetworkCount = Mathf.Clamp(parsedValue, 0, 4);
                    }
                    break;
                default:
                    int friendLevel;
                    if (int.TryParse(stringData[i], out friendLevel) || setNormalFriends) {
                        if (setEmotions && int.Parse(stringData[i + 1]) > -1) {
                            globalGameLatestEmotions.Add(friendLevel);
                        }
                        if (stringData[i + 1].Length > 2) {
                            otherNormalFriends.Add(stringData[i + 1]);
                            tempFriendNr++;
                        } else {
                            //should not enter here
                        }
                    }
                    break;
            }
        }

        userExists = true;

        if (tempCoop != null && !coopFriends.Contains(tempCoop) && tempCoop.id != string.Empty) {
            coopFriends.Add(tempCoop);
        }

        RemoveEmptyCoopFriends();
        RemoveDuplicatedNormalFriends();
        RemoveDuplicatedCoopFriends();
        AddAndRemoveFbPpsFriends();

        while (userXP > userLevelCaps[Mathf.Clamp(userLevel, 0, userLevelCaps.Count - 1)].xp
              && userLevel < userLevelCaps.Count - 1) {
            userLevel++;
        }

        PPS.SaveValue(PPS.LastHubRefresh, (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds);

        int totalFriends = coopFriends.Count + otherNormalFriends.Count + fbFriends.Count;
        if (totalFriends > 0 && totalFriends > PPS.GetInt(PPS.NewCoopFriends)) {
            NewCoopFriendsAvailable = true;
            PPS.SaveValue(PPS.NewCoopFriends, totalFriends);
        }

        foreach (UserTextMeshes u in FindObjectsOfType<UserTextMeshes>()) {
            u.UserUpdated();
        }

    }

    private void AddAndRemoveFbPpsFriends() {
        string[] tempIdsFromPps = PPS.GetString(PPS.AllFbFriendIds).Split(new string[] { ";" }, StringSplitOptions.None);

        foreach (string fbId in tempIdsFromPps) {

            bool alreadyListed = false;
            if (PPS.HasKey(PPS.FbFriendsByID + GetCurrentNickname() + fbId)) //fbpps data for friend? if so another layer of difference checks
            {
                foreach (string[] onListFbIds in fbFriends) { //send duplicated would happen
                    if (onListFbIds[1] == fbId) {
                        alreadyListed = true;
                        break;
                    }
                }
                if (!alreadyListed) {            //ok, we stripcheck the stuff left over, since fbpps has them saved as facebook friend, but/so we dont use them as coop-friend - or we send it again from server < refunding the other
                    string[] friendStringTempSplit = PPS.GetString(PPS.FbFriendsByID + GetCurrentNickname() + fbId).Split(new string[] { ";" }, StringSplitOptions.None);
                    otherNormalFriends.Remove(friendStringTempSplit[4]);
                    fbFriends.Add(new string[] { friendStringTempSplit[2], fbId, friendStringTempSplit[4] });
                }
            }
        }
    }

    //This is for fb logins having played offline
    public void SetUserDataByFb(List<string> stringData, OnlineData od) {
        SetUserData(stringData, od);
    }

    public void SetUserDataAfterCoop(List<string> stringData, OnlineData od) {
        SetUserData(stringData, od);
    }

    private void RemoveDuplicatedNormalFriends(){
        int removeCounter = 0;
        foreach (string[] f in fbFriends) {
            if (f.Length == 3 && otherNormalFriends.Contains(f[2])) {
                removeCounter++;
                otherNormalFriends.Remove(f[2]);
            }
        }
        Debug.Log("Removed " + removeCounter + " duplicated fb-friends from normal-friends.");
        foreach (string[] f in ggFriends) {
            if (f.Length == 3 && otherNormalFriends.Contains(f[2])) {
                removeCounter++;
                otherNormalFriends.Remove(f[2]);
            }
        }
        Debug.Log("Removed " + removeCounter + " duplicated gg-friends from normal-friends.");
    }

    //this is just for security reason and not to find errors
    private void RemoveEmptyCoopFriends(){
        int removeCounter = 0;
        int friendsAmount = coopFriends.Count;
        for (int x = 0; x < friendsAmount; x++ ){
            if(coopFriends[x] == null ||
                coopFriends[x].id == string.Empty ||
                coopFriends[x].id == null ||
                coopFriends[x].lvl == -10 ||
                coopFriends[x].friend == string.Empty ||
                coopFriends[x].friend == null ||
                coopFriends[x].state == -10) {
                coopFriends.RemoveAt(x);
                friendsAmount = coopFriends.Count;
                x--;
                removeCounter++;
            }            
        }
        Debug.Log("removed " + removeCounter + " empty coop friends");
    }

    //in case player uses friend feature (request), which means sending himself, and it gets picked up by server and it has been resist by player before it was able to be refreshed we potentially get a doubled nick  close to impossible, but dangerous
    private void RemoveDuplicatedCoopFriends() {
        if (coopFriends == null) {
            return;
        }
        int removeCounter = 0;
        int friendsAmount = coopFriends.Count;
        for (int x = 0; x < friendsAmount; x++) {
            for(int y = 0; y < friendsAmount; y++) {
                if(x != y && coopFriends[x].friend == coopFriends[y].friend) {
                    if(coopFriends[x].state == 1) {
                        coopFriends.RemoveAt(y);
                    } else if(coopFriends[y].state == 1) {
                        coopFriends.RemoveAt(x);
                    } else {
                        coopFriends.RemoveAt(x);
                    }
                    x--; y--; friendsAmount--; removeCounter++;
                    break;
                }
            }            
        }
        Debug.Log("removed " + removeCounter + " doubled coops");
    }

    #region UserUnlocksClass

    [System.Serializable]
    public class UserUnlocksClass {
        public int xp;      //required
        public PicUnlockLevelUpClass isPic;
        public ShareScreenPrefabClass isShare;
    }

    [System.Serializable]
    public class PicUnlockLevelUpClass {
        public string picName = string.Empty;
        public int picId;
        public List<int> categories = null;       //to which will this belong
    }

    [System.Serializable]
    public class ShareScreenPrefabClass {
        public GameObject screen = null;      //need to be defined
        public int userCount = 0;                 //needed fb friends, and 10 will be added
    }

    #endregion
    #region user profile showup
    [System.Serializable]
    public class CoopGameFriend {
        public string id;
        public int state; //competing?
        public string friend;
        public int lvl = -10;
        public int emo = -1;
        public CoopGameFriend() {
            state = -10;
            lvl = -10;
            id = string.Empty;
            friend = string.Empty;
            emo = -1;
        }
    }
    #endregion
    #region user profile friend requests
    [System.Serializable]
    public class FriendRequest {
        public string id;
        public int state;   //0 = i send/send error, 1 = other person sends/confirmed, 2 = friends/already sent but didn't receive, 3 = denied/huge error, 4 = other person confirmed
    }
    #endregion
}

#endregion
