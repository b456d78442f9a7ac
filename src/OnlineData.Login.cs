/*
 * Registers and re-logs-in the player, either through the Facebook SDK or through the device
 * identifier. It also refreshes the JWT, reports Facebook access to the server and loads Facebook
 * friends. Each server call waits until OnlineHandler allows a new request, then runs
 * OnlineRequestCoroutine, reads the status code and the semicolon-separated response back from
 * OnlineHandler, and calls CleanRequest. Facebook SDK callbacks cannot yield, so they only set
 * flags (fbCallbackExecuted, fbFriendsCallbackCalled, facebookAccessGained, fbFriendsPermission),
 * and coroutines poll those flags once per frame. Server responses are read as alternating
 * key/value entries, and the value after UserProfile.jwtReturn is passed to
 * JWT.JsonWebToken.SaveJWT.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook;
using Facebook.Unity;

public partial class OnlineData : MonoBehaviour
{
  //---------------------------------------------------------------------------------
  //-- FACEBOOK+USER FUNCTIONS -> FIRST-TIME LOGIN
  //---------------------------------------------------------------------------------
  public IEnumerator TryToRegister(string name, Interact_RegisterLogin script, bool fake = false)
  {
    bool registerSucceded = false;
    // The outer if only decides whether the wait is needed; the loop checks again once per second
    // until OnlineHandler reports that a new request may start.
    if (OnlineHandler.NewRequestAllowed() == false)
    {
      while (OnlineHandler.NewRequestAllowed() == false)
      {
        Debug.Log("TryToRegister:: no new REQUEST allowed " + Time.time);
        yield return new WaitForSeconds(1f);
      }
    }

    // A fake registration posts to urlRegisterFakeUser with the id already stored under PPS.FbId,
    // instead of using live Facebook or device credentials.
    if (fake == false)
    {
      // Facebook is checked first, so it wins when both Facebook and device access flags are set.
      if (FacebookAccessGained() == true)
      {
        Debug.Log("FB LOGIN");
        // The string array alternates POST field name and value: the nickname, Facebook user id,
        // access token as JSON, app version, device id and stored server message version.
        yield return StartCoroutine(OnlineRequestCoroutine(urlRegisterUser, timeOutRegister, new string[] { postSecretRegister, secretRegisterUser, postNickname, name, postFbId,
            Facebook.Unity.AccessToken.CurrentAccessToken.UserId, postFbToken, Facebook.Unity.AccessToken.CurrentAccessToken.ToJson(),
            postUserVersion, Application.version, postUserDevice,
            SystemInfo.deviceUniqueIdentifier, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
            }));
      }
      else if (DeviceLoginAccessGained() == true)
      {
        Debug.Log("DV LOGIN");
        // A device account is identified to the server as "dv" followed by the device identifier,
        // the same form that ReloginDeviceUser and RequestNewJWT send. The token field gets a
        // fixed string plus a random number from 1000 to 9999.
        yield return StartCoroutine(OnlineRequestCoroutine(urlRegisterUser, timeOutRegister, new string[] { postSecretRegister, secretRegisterUser, postNickname, name, postFbId,
            "dv" + GetDeviceIdentifier(), postFbToken, "12346579abcdefg" + UnityEngine.Random.Range(1000,9999),
            postUserDevice, SystemInfo.deviceUniqueIdentifier,
            postUserVersion, Application.version, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
            }));
      }
    }
    else
    {
      // The fake request sends no token pair, only the stored id with the version and device
      // fields.
      yield return StartCoroutine(OnlineRequestCoroutine(urlRegisterFakeUser, timeOutRegisterFake, new string[] { postSecretRegister, secretRegisterUser, postNickname, name, postFbId,
            PPS.GetString(PPS.FbId),
            postUserVersion, Application.version, postUserDevice,
            SystemInfo.deviceUniqueIdentifier, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
            }));
    }

    // The outcome is handed to the script before the success check, so the UI also receives
    // failing status codes.
    script.SetCallOutcome(OnlineHandler.ReturnOnlineRequestStatusCode());
    if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
    {
      Debug.Log(OnlineHandler.ReturnOnlineRequestReturn());
    }
    else
    {
      // If CheckServerMessages rejects the response, the request is cleared here and no local user
      // is created.
      var stringDataAssumed = new List<string>(OnlineHandler.ReturnOnlineRequestReturn().Split(new char[] {';'}));
      if (CheckServerMessages(stringDataAssumed.ToArray()) == false)
      {
        OnlineHandler.CleanRequest();
        yield break;
      }

      // Only OK and Accepted change state. Accepted sets the flags but creates no local user and
      // stores no JWT. Other codes reach only the final CleanRequest.
      switch (OnlineHandler.ReturnOnlineRequestStatusCode())
      {
        case HttpStatusCode.OK:
            // The text is taken before CleanRequest so the JWT can still be parsed after the
            // request has been cleared.
            string responseText = OnlineHandler.ReturnOnlineRequestReturn();
            OnlineHandler.CleanRequest();

            if (fake == false)
            {
                if (FacebookAccessGained() == true)
                {
                    // The local id has no "dv" prefix, unlike the id sent to the server. Facebook
                    // users keep the granted permissions; device users get null permissions and
                    // type "dv".
                    user.CreateUser(name, Facebook.Unity.AccessToken.CurrentAccessToken.UserId, new List<string>(Facebook.Unity.AccessToken.CurrentAccessToken.Permissions), "fb");
                }
                else if (DeviceLoginAccessGained() == true)
                {
                    user.CreateUser(name, GetDeviceIdentifier(), null, "dv");
                }
            }
            else
            {
                // A fake user records the permissions that were asked for, because no token exists
                // to report granted ones.
                user.CreateUser(name, PPS.GetString(PPS.FbId), new List<string>(fbLoginPermissionsWeWant), "fb");
            }

            yield return new WaitForEndOfFrame();

            var data = new List<string>(responseText.Split(new char[] { ';' }));
            // Count minus one keeps data[i + 1] in range. For example "k1;v1;k2;v2" gives 4
            // entries and listLength 3, so i takes 0 and 2. A trailing unpaired entry is never
            // read as a key.
            var listLength = data.Count - 1;
            for (int i = 0; i < listLength; i += 2)
            {
                switch (data[i])
                {
                    case UserProfile.jwtReturn:
                        JWT.JsonWebToken.SaveJWT(data[i + 1]);
                        // The switch break only leaves the switch; setting i to listLength ends
                        // the loop after the first JWT.
                        i = listLength; //break out
                        break;
                }
            }

            registerSucceded = true;
            freshAppStart = true;
            break;

        case HttpStatusCode.Accepted:
            registerSucceded = true;
            freshAppStart = true;
            break;
      }
  }
  // Reached on every path except the early exit after CheckServerMessages, which cleans for
  // itself.
  OnlineHandler.CleanRequest();

}

  public IEnumerator CheckToVerifyPremium()
  {
    // UpdatePremium runs, with both arguments null, only when Purchy.GetValidationOnline returns
    // true.
    if (Purchy.GetValidationOnline())
    {
      yield return StartCoroutine(UpdatePremium(null, null));
    }
    else
    {
      yield break;
    }
  }

//---------------------------------------------------------------------------------
//-- FACEBOOK+USER FUNCTIONS -> RE-LOGIN
//---------------------------------------------------------------------------------
  public void LoginExistingUserCallback()
  {
    // If an Interact_RegisterLogin is present, it drives the relogin itself. Otherwise the relogin
    // coroutine starts with no script, choosing Facebook when facebookAccessGained is set and the
    // device path in every other case.
    var script = GameObject.FindObjectOfType<Interact_RegisterLogin>();
    if (script)
    {
      Debug.Log("Auto Relogin User");
      script.ScriptLoginExistingUser();
    }
    else
    {
      if (FacebookAccessGained() == true)
      {
        StartCoroutine(ReloginFacebookUser(null));
      }
      else
      {
        StartCoroutine(ReloginDeviceUser(null));
      }

    }
  }

  public IEnumerator ReloginFacebookUser(Interact_RegisterLogin script)
  {
    if (Facebook.Unity.FB.IsInitialized == false)
    {
      // GainFacebookAccess initializes the SDK and logs in if needed. Passing false stores false
      // in FbLoginCallbackShouldCall_CheckUser for the login callback.
      yield return StartCoroutine(GainFacebookAccess(false));
    }

    if (Facebook.Unity.FB.IsLoggedIn == false)
    {
      Debug.LogWarning("ReloginFacebookUser, must not happen. User has to be logged in");
      facebookAccessGained = false;
      // This is a second login attempt; if access is still not granted, the coroutine ends without
      // contacting the server.
      yield return StartCoroutine(GainFacebookAccess(false));
      if (facebookAccessGained == false)
      {
        Debug.Log("FB Access denied!");
        yield break;
      }
    }

    if (OnlineHandler.NewRequestAllowed() == false)
    {
      while (OnlineHandler.NewRequestAllowed() == false)
      {
        Debug.Log("ReloginFacebookUser:: no new REQUEST allowed " + Time.time);
        yield return new WaitForSeconds(1f);
      }
    }
    // Unlike registration, relogin sends only the Facebook user id, with no token.
    yield return StartCoroutine(OnlineRequestCoroutine(urlRelogin, standardTimeOut, new string[] { postSecretUserDataByFbIdRelogin, secretDataByFbIdRelogin, postFbId,
            Facebook.Unity.AccessToken.CurrentAccessToken.UserId,
            postUserVersion, Application.version, postUserDevice,
            SystemInfo.deviceUniqueIdentifier, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
            }));

    // script is null when started from LoginExistingUserCallback; Unity's object-to-bool
    // conversion skips the call then.
    if (script)
    {
      script.SetCallOutcome(OnlineHandler.ReturnOnlineRequestStatusCode());
    }
    // On failure the local user and the JWT stay unchanged.
    if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
    {
      OnlineHandler.CleanRequest();
      yield break;
    }

    var receivedNick = string.Empty;
    var receivedJWT = string.Empty;
    var responseText = OnlineHandler.ReturnOnlineRequestReturn();
    // The request is cleared before parsing, so the early exit after CheckServerMessages needs no
    // cleanup of its own.
    OnlineHandler.CleanRequest();
    var data = responseText.Split(new char[] { ';' });

    if (CheckServerMessages(data) == false)
    {
      yield break;
    }

    var listLength = data.Length - 1;
    // Here the loop keeps scanning so that both the JWT and the "_id" entry are found. If a key
    // appears twice, the later value wins.
    for (int i = 0; i < listLength; i += 2)
    {
      switch (data[i])
      {
        case UserProfile.jwtReturn:
          receivedJWT = data[i + 1];
          break;

        case "_id":
          receivedNick = data[i + 1];
          break;
      }
    }
    Debug.Log("ReloginFacebookUser, nick: " + receivedNick);

    responseText = null;
    // An empty nickname leaves the local user and the stored JWT untouched.
    if (receivedNick == string.Empty)
    {
      Debug.LogWarning("Empty Nick received via ReLogin. Probably means we need a ClientUpdate");
      yield break;
    }

    // ChangeUser replaces the current local user instead of creating one, and the JWT is saved
    // only after that succeeds.
    user.ChangeUser(receivedNick, Facebook.Unity.AccessToken.CurrentAccessToken.UserId, new List<string>(Facebook.Unity.AccessToken.CurrentAccessToken.Permissions), "fb");
    JWT.JsonWebToken.SaveJWT(receivedJWT);
    inRegistrationProcess = false;
    freshAppStart = true;
    yield return null;
  }

  public IEnumerator UpdateFacebookFriends(List<string> dataToSend, UserProfile script)
  {
    if (OnlineHandler.NewRequestAllowed() == false)
    {
      while (OnlineHandler.NewRequestAllowed() == false)
      {
        Debug.Log("Update FacebookFriends:: no new REQUEST allowed " + Time.time);
        yield return new WaitForSeconds(1f);
      }
    }

    // dataToSend must already alternate POST field names and values, as built by the caller.
    yield return StartCoroutine(OnlineRequestCoroutine(urlUpdFbFriends, standardTimeOut, dataToSend.ToArray()));

    script.SetCallOutcome(OnlineHandler.ReturnOnlineRequestStatusCode());
    // CleanRequest is called here only on failure, so a successful response stays in
    // OnlineHandler.
    if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
    {
      OnlineHandler.CleanRequest();
      yield break;
    }
  }

  public IEnumerator UpdateGoogleFriends(List<string> dataToSend, UserProfile script)
  {
    // Mirrors UpdateFacebookFriends step for step; only the log text differs.
    if (OnlineHandler.NewRequestAllowed() == false)
    {
      while (OnlineHandler.NewRequestAllowed() == false)
      {
        Debug.Log("Update GoogleFriends:: no new REQUEST allowed " + Time.time);
        yield return new WaitForSeconds(1f);
      }
    }

    yield return StartCoroutine(OnlineRequestCoroutine(urlUpdFbFriends, standardTimeOut, dataToSend.ToArray()));

    script.SetCallOutcome(OnlineHandler.ReturnOnlineRequestStatusCode());
    if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
    {
      OnlineHandler.CleanRequest();
      yield break;
    }
  }

  public void InviteFacebookFriends()
  {
    // With the Facebook SDK initialized, the app invite dialog opens. Otherwise an Android share
    // intent is started with a localized message.
    if (Facebook.Unity.FB.IsInitialized == true)
    {
      Facebook.Unity.FB.Mobile.AppInvite(new Uri("https://fb.me/APP_LINK_ID"), new Uri("http://www.game.example/apple-touch-icon.png"), AppInviteCallback);
    }
    else
    {
      var locS = GameObject.FindObjectOfType<Localisation>();
      var customMessage = locS.GetString(232);
      AndroidSocialGate.StartShareIntent("Mimics", customMessage, string.Empty);
    }
  }

  public IEnumerator CheckForFacebookFriends()
  {
    // Facebook login is attempted first; friends are only requested if access and the friends
    // permission were both granted.
    yield return StartCoroutine(GainFacebookAccess(false));
    //if successful, get friendslist and update, if not, do nothing
    if (FacebookAccessGained() == true && DoWeHaveFbFriendsPermission())
    {
      // The first time only, as marked by the AllowedFacebookOnce key, the Facebook id is reported
      // to the server and the user's social access is set to "fb".
      if (PPS.HasKey(PPS.AllowedFacebookOnce) == false)
      {
        PPS.SaveValue(PPS.AllowedFacebookOnce, 1);
        yield return StartCoroutine(UpdateFacebookAccess());

        user.UpdateUsersSocialAccess("fb", Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
      }
      // The friend count before the Graph call is kept so the number added by FBFriendsCallback
      // can be measured.
      var newFbFriendsWeHave = user.GetFbFriends().Count;
      fbFriendsCallbackCalled = false;
      //kinda weird but works, can't use coroutines in facebook callback
      Facebook.Unity.FB.API("/me/friends", Facebook.Unity.HttpMethod.GET, FBFriendsCallback);

      // Waits until the callback sets fbFriendsCallbackCalled or about 5 seconds of frame time
      // pass, whichever comes first.
      var t = 5f;
      while (fbFriendsCallbackCalled == false && t > 0f)
      {
        t -= Time.deltaTime;
        yield return null;
      }
      yield return null;
      // For example, 3 friends before and 5 after gives 2, which triggers the extra one-second
      // wait.
      newFbFriendsWeHave = user.GetFbFriends().Count - newFbFriendsWeHave;
      if (newFbFriendsWeHave > 0)
      {
        yield return new WaitForSeconds(1);
      }
    }
  }

  /// <summary>
  /// calls counts how many times the request has been retried after a 401, so the retry happens at
  /// most once.
  /// </summary>
  IEnumerator UpdateFacebookAccess(int calls = 0)
  {
    if (OnlineHandler.NewRequestAllowed() == false)
    {
      while (OnlineHandler.NewRequestAllowed() == false)
      {
        Debug.Log("Update Facebook Access:: no new REQUEST allowed " + Time.time);
        yield return new WaitForSeconds(1f);
      }
    }

    var dataToSend = new List<string>();
    // AddJWTData puts the JWT fields into the list first, then the Facebook id pair follows.
    JWT.JsonWebToken.AddJWTData(ref dataToSend);
    dataToSend.Add(postFbId);
    dataToSend.Add(Facebook.Unity.AccessToken.CurrentAccessToken.UserId);

    yield return StartCoroutine(OnlineRequestCoroutine(urlUpdateFacebookAccess, standardTimeOut, dataToSend.ToArray()));

    var stringData = new List<string>(OnlineHandler.ReturnOnlineRequestReturn().Split(new char[] {';'}));
    if (CheckServerMessages(stringData.ToArray()) == false)
    {
      OnlineHandler.CleanRequest();
      yield break;
    }

    switch (OnlineHandler.ReturnOnlineRequestStatusCode())
    {
      case HttpStatusCode.Unauthorized: //Jwt expired. get a new one and start over
        // On the first 401, a new JWT is requested and the whole call is repeated with calls set
        // to 1. A second 401, or a failed JWT refresh, just falls through to the final cleanup.
        if (calls == 0) //don't create endless loop
        {
          OnlineHandler.CleanRequest();
          yield return StartCoroutine(RequestNewJWT());
          if (OnlineHandler.ReturnOnlineRequestSuccess() == true)
          {
            yield return StartCoroutine(UpdateFacebookAccess(calls + 1));
            // The retried call cleans its own request, so this level returns without cleaning
            // again.
            yield break;
          }
        }
        break;

      case HttpStatusCode.MethodNotAllowed:
        break;

      case HttpStatusCode.OK:
        //update our Icon on MAIN HUB
        if (GameObject.FindObjectOfType<OnlineHub>())
        {
          GameObject.FindObjectOfType<OnlineHub>().UpdateOurSocialIcon();
        }
        break;

      case HttpStatusCode.Unused: //306 no internet
        // The popup shown depends on whether the device reports no network reachability at all.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
          yield return StartCoroutine(ShowLocalizedPopup(334, 335, 271));
        }
        else
        {
          yield return StartCoroutine(ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
        }
        break;

      // Any status without its own case shows a generic error popup; MethodNotAllowed is
      // deliberately silent.
      default:
        yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227));
        break;
    }

    OnlineHandler.CleanRequest();
  }

//---------------------------------------------------------------------------------
//-- REFRESH FUNCTIONS
//---------------------------------------------------------------------------------
  public void ReAlignHubFriendsCallback() //used by indicator of accept friend requests
  {
    var targetHub = GameObject.FindObjectOfType<OnlineHub>();
    // Unity's bool conversion is false when no hub exists or it has been destroyed.
    if (targetHub == true)
    {
      StartCoroutine(targetHub.RepositionFriendRequests());
    }
  }

  public void AppInviteCallback(IAppInviteResult r)
  {
    Debug.Log("FB InviteResult: " + r.ToString());
  }

  public IEnumerator RequestNewJWT()
  {
    // Any earlier request is cleared first. This coroutine does not wait for NewRequestAllowed
    // before sending.
    OnlineHandler.CleanRequest();
    bool getAccessCalled = false; //dirty quickfix to prevent us requesting Access twice

    // Only when Facebook is not ready: a stored FbId tries a Facebook login, a stored DvId skips
    // it, and with neither stored a Facebook login is tried anyway.
    if (Facebook.Unity.FB.IsInitialized == false || Facebook.Unity.FB.IsLoggedIn == false)
    {
      if (PPS.HasKey(PPS.FbId))
      {
        getAccessCalled = true;
        yield return StartCoroutine(GainFacebookAccess(false));
      }
      else if (PPS.HasKey(PPS.DvId))
      {
        getAccessCalled = true;
      }

      if (getAccessCalled == false)
      {
        //default to avoid null, login device or fb (gets called if we quit fresh after intro (deviceid saved). in that case we need default call
        yield return StartCoroutine(GainFacebookAccess(false));
      }
    }

    // The device branch runs whenever Facebook access was not gained, even if
    // DeviceLoginAccessGained is false.
    if (FacebookAccessGained() == true)
    {
      // Unlike relogin, this request also sends the current nickname and the token.
      yield return StartCoroutine(OnlineRequestCoroutine(urlRequestNewJWT, standardTimeOut, new string[] { postSecretRefreshJWT, secretRefreshJWT, postFbId,
            Facebook.Unity.AccessToken.CurrentAccessToken.UserId, postFbToken, Facebook.Unity.AccessToken.CurrentAccessToken.ToJson(), postNickname, UserProfile.GetCurrentNickname(),
            postUserVersion, Application.version, postUserDevice,
            SystemInfo.deviceUniqueIdentifier, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
            }));
    }
    else
    {
      yield return StartCoroutine(OnlineRequestCoroutine(urlRequestNewJWT, standardTimeOut, new string[] { postSecretRefreshJWT, secretRefreshJWT, postFbId,
            "dv" + GetDeviceIdentifier(), postFbToken, "12346579abcdefg" + UnityEngine.Random.Range(1000,9999), postNickname, UserProfile.GetCurrentNickname(),
            postUserVersion, Application.version, postUserDevice,
            SystemInfo.deviceUniqueIdentifier, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
            }));
    }

    if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
    {
      // Conflict and PreconditionFailed open a popup that also passes a callback name and an
      // ErrorCodes value; every other failure shows the plain popup.
      switch (OnlineHandler.ReturnOnlineRequestStatusCode())
      {
        case HttpStatusCode.Conflict: //409 nick is in use by someone else
          yield return StartCoroutine(ShowLocalizedPopup(351, 350, 227, 0, "ReturnToStartMenuCallback", string.Empty, ErrorCodes.JWTnick));
          break;

        case HttpStatusCode.PreconditionFailed: //412 FB not registered
          yield return StartCoroutine(ShowLocalizedPopup(351, 350, 227, 0, "ReturnToStartMenuCallback", string.Empty, ErrorCodes.JWTprec));
          break;

        default:
          yield return StartCoroutine(ShowLocalizedPopup(351, 350, 227));
          break;
      }
    }
    else
    {
      var responseText = OnlineHandler.ReturnOnlineRequestReturn();
      OnlineHandler.CleanRequest();
      var data = new List<string>(responseText.Split(new char[] { ';' }));
      var listLength = data.Count - 1;
      // This loop does not stop at the first match, so the last JWT entry in the response is the
      // one saved.
      for (int i = 0; i < listLength; i += 2)
      {
        switch (data[i])
        {
          case UserProfile.jwtReturn:
            JWT.JsonWebToken.SaveJWT(data[i + 1]);
            break;
        }
      }
    }
    // Also covers the failure path, which never cleared the request.
    OnlineHandler.CleanRequest();
  }

  public IEnumerator GainFacebookAccess(bool callCheckUserOnline = true)
  {
    Debug.Log("Gain FacebookAccess");

    // FB.Init is started once, then the coroutine polls every frame until the SDK reports it is
    // initialized.
    if (Facebook.Unity.FB.IsInitialized == false)
    {
      Facebook.Unity.FB.Init(FbInitCallback, null, null);
      while (Facebook.Unity.FB.IsInitialized == false)
      {
        yield return null;
      }
    }

    yield return new WaitForEndOfFrame();

    // Already logged in with all needed permissions: the flag is set and no new login happens.
    // Permissions missing: log out, wait until logout completes, then fall through to a fresh
    // login. A null token also falls through.
    if (Facebook.Unity.FB.IsLoggedIn == true)
    {
      Debug.Log("Already logged in");
      if (Facebook.Unity.AccessToken.CurrentAccessToken != null)
      {
        var permissionsGranted = CheckFbPermissions(Facebook.Unity.AccessToken.CurrentAccessToken.Permissions);

        if (permissionsGranted == false)
        {
          Debug.Log("Permissions we asked for were NOT (fully) granted");
          facebookAccessGained = false;
          Facebook.Unity.FB.LogOut();

          while (Facebook.Unity.FB.IsLoggedIn == true)
          {
            yield return null;
          }
        }
        else
        {
          //all permissions were granted, don't ask again
          Debug.Log("Permissions we asked for were granted");
          facebookAccessGained = true;
          yield break;
        }
      }
    }

    // fbCallbackExecuted is reset before the login so the loop waits for this login's callback,
    // which sets it on every return path.
    FbLoginCallbackShouldCall_CheckUser = callCheckUserOnline;
    fbCallbackExecuted = false;
    Facebook.Unity.FB.LogInWithReadPermissions(fbLoginPermissionsWeWant, FacebookLoginAccessCallback);
    while (fbCallbackExecuted == false)
    {
      yield return null;
    }
    Debug.Log("fbCallbackExecuted executed!");
  }
  //------shows private perm. overlay but doesnt check user online incase we have to update mimic benefits
  public IEnumerator AskAgainForFbFriendsPermission(OnlineHub hub)
  {
    // Same login as GainFacebookAccess, but it always skips the already-logged-in check and stores
    // false for the check-user flag.
    FbLoginCallbackShouldCall_CheckUser = false;
    fbCallbackExecuted = false;
    Facebook.Unity.FB.LogInWithReadPermissions(fbLoginPermissionsWeWant, FacebookLoginAccessCallback);
    while (fbCallbackExecuted == false)
    {
      yield return null;
    }

    // fbFriendsPermission is updated by CheckFbPermissions during the login callback, and only
    // when the first wanted permission was granted.
    if (fbFriendsPermission == false)
    {
      // Hides the return button, shows the popup, waits for the avatar overlay animation to
      // finish, then turns interaction off.
      hub.returnToHubButton.SetActive(false);
      yield return StartCoroutine(ShowLocalizedPopup(267, 331, 227));
      var anim = GameObject.Find("OnlineHUB_Avatar").GetComponent<Animation>();
      anim.Play("AvatarOverlay_inOffScreen");
      while (anim.isPlaying)
      {
        yield return null;
      }
      InteractableElement.SetInteraction(false);
    }
    else
    {
      //CHECK 90 SECONDS COOLDOWN
      var elapsedSeconds = (Int32) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
      // The elapsed value is Unix seconds. If the last refresh was at 1000 and now is 1050, then
      // 1050 < 1090, so the coroutine stops and no co-op game starts. HasKey keeps a first run
      // from comparing against an unset value.
      if (elapsedSeconds < PPS.GetInt(PPS.LastSocialRefresh) + 90 && PPS.HasKey(PPS.LastSocialRefresh))
      {
        yield break;
      }
      elapsedSeconds = (Int32) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
      // The time is saved before the Graph call, so the cooldown counts from this attempt whether
      // or not it succeeds.
      PPS.SaveValue(PPS.LastSocialRefresh, elapsedSeconds);
      //->PERMISSION GRANTED, PROCEED
      fbFriendsCallbackCalled = false;
      Facebook.Unity.FB.API("/me/friends", Facebook.Unity.HttpMethod.GET, FBFriendsCallback);
      var t = 5f;
      while (fbFriendsCallbackCalled == false && t > 0f)
      {
        t -= Time.deltaTime;
        yield return null;
      }

      // The co-op game starts after the friends callback or the 5-second timeout, whichever comes
      // first.
      hub.StartNewCoopGame();
    }
  }

  //---------------------------------------------------------------------------------
  //-- FAKE-FUNCTIONS in case facebook fails
  //---------------------------------------------------------------------------------
  public void GainFacebookAccessFake()
  {
    // The fake id is the device identifier followed by a number from 10000 to 99999 and another
    // from 100 to 999, so 8 extra digits.
    PPS.SaveValue(PPS.FbId, SystemInfo.deviceUniqueIdentifier + UnityEngine.Random.Range(10000,99999) + UnityEngine.Random.Range(100,999));
    PPS.SaveValue(PPS.FbPermissions, Facebook.Unity.Utilities.ToCommaSeparateList(fbLoginPermissionsWeWant));
    FbLoginCallbackShouldCall_CheckUser = true;
    facebookAccessGained = true;
    // Setting the flags as a completed login would makes any loop waiting on fbCallbackExecuted
    // end at once.
    fbCallbackExecuted = true;
  }

  //---------------------------------------------------------------------------------
  //-- FACEBOOK FUNCTIONS
  //---------------------------------------------------------------------------------
  public IEnumerator LoadFriendsAfterRegistration()
  {
    if (fbFriendsPermission == true)
    {
      //CHECK 90 SECONDS COOLDOWN
      var elapsedSeconds = (Int32) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
      // Same 90-second cooldown as AskAgainForFbFriendsPermission, sharing the LastSocialRefresh
      // key, but it waits up to 7 seconds.
      if (elapsedSeconds < PPS.GetInt(PPS.LastSocialRefresh) + 90 && PPS.HasKey(PPS.LastSocialRefresh))
      {
        yield break;
      }
      elapsedSeconds = (Int32) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
      PPS.SaveValue(PPS.LastSocialRefresh, elapsedSeconds);
      fbFriendsCallbackCalled = false;
      Facebook.Unity.FB.API("/me/friends", Facebook.Unity.HttpMethod.GET, FBFriendsCallback);
      var t = 7f;
      while (fbFriendsCallbackCalled == false && t > 0f)
      {
        t -= Time.deltaTime;
        yield return null;
      }
    }
  }

  void FBFriendsCallback(IGraphResult result)
  { 
    // On an error only the completion flag is set; the stored friend list is left unchanged.
    if (string.IsNullOrEmpty(result.Error) == false)
    {
      Debug.Log("FB FriendsCallback Error: " + result.Error);
      fbFriendsCallbackCalled = true;
    }
    else
    {
      var dict = result.ResultDictionary;
      // The "data" entry is expected to be a list of dictionaries, each holding "id" and "name".
      IList friends = dict ["data"] as IList;
      var countfound = friends.Count;
      Debug.Log("f count ... " + countfound);
      var idList = new List<string>();
      var nameList = new List<string>();
      for (int i = 0; i < countfound; i++)
      {
        // A missing id or name becomes an empty string. Both lists are filled in the same order,
        // so index i describes one friend.
        var id = GetDataValueForKey(friends [i] as IDictionary<string, object>, "id");
        var name = GetDataValueForKey(friends [i] as IDictionary<string, object>, "name");
        idList.Add(id);
        nameList.Add(name);
      }
      // The loading overlay is shown only when an OnlineHub exists and its loading animation is
      // not already shown.
      if (GameObject.FindObjectOfType<OnlineHub>() && !GameObject.FindObjectOfType<OnlineHub>().LoadingAnimIsShown())
      {
        ShowLoadingOverlay();
        InteractableElement.SetInteraction(true); //interaction must remain blocked (loading anim has to be able to receive events)
      }
      user.SetFacebookFriends(nameList, idList);
    }
    // Set on both the error and success paths, so every wait loop on this flag ends.
    fbFriendsCallbackCalled = true;
  }

  string GetDataValueForKey(IDictionary<string, object> dict, string key)
  {
    object value;
    // A missing key gives an empty string; a present value is cast directly to string.
    if (dict.TryGetValue(key, out value))
    {
      return (string) value;
    }
    return string.Empty;
  }

  void FbInitCallback()
  {
    if (Facebook.Unity.FB.IsInitialized == true)
    {
      Debug.Log("Initialized Facebook SDK");
    }
    else
    {
      Debug.Log("Failed to Initialize the Facebook SDK");
    }
  }

  public bool FacebookAccessGained()
  {
    return facebookAccessGained;
  }

  public bool UserExisted()
  {
    return user.DoesUserExist();
  }

  /// <summary>
  /// Each return path sets fbCallbackExecuted so the coroutines polling it can continue.
  /// </summary>
  void FacebookLoginAccessCallback(ILoginResult result)
  {
    Debug.Log("FacebookLoginAccess Callback result received");
    // Cancellation and failure are both detected through FB.IsLoggedIn rather than through the
    // result object.
    if (Facebook.Unity.FB.IsLoggedIn == false)
    {
      facebookAccessGained = false;
      Debug.Log("User cancelled login");
      fbCallbackExecuted = true;
      return;
    }

    var accessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
    if (accessToken == null || accessToken.Permissions == null)
    {
      Debug.Log("Facebook Null Error when ToString is needed");
      facebookAccessGained = false;
      fbCallbackExecuted = true;
      return;
    }

    var permissionsGranted = CheckFbPermissions(accessToken.Permissions);

    if (permissionsGranted == false)
    {
      Debug.Log("Permissions we asked for were NOT (fully) granted");
      facebookAccessGained = false;
    }
    else
    {
      Debug.Log("Permissions we asked for were granted");
      // The token and granted permissions are saved only when the permission check passes.
      PPS.SaveValue(PPS.FbAccessToken, accessToken.TokenString);
      PPS.SaveValue(PPS.FbPermissions, Facebook.Unity.Utilities.ToCommaSeparateList(accessToken.Permissions));
      facebookAccessGained = true;
    }

    fbCallbackExecuted = true;
  }

  public void FacebookAccessCallbackDependenciesExecutes()
  {
    // Releases coroutines waiting for the login callback without changing facebookAccessGained.
    fbCallbackExecuted = true;
  }

  /// <summary>
  /// Every wanted permission is first checked against the granted ones, but a granted first entry
  /// (index 0) overrides the result to true. With wanted [A, B, C] and granted {A}, the loop gives
  /// false, then A resets it to true and fbFriendsPermission becomes false. With granted {B, C}, it
  /// returns false and fbFriendsPermission keeps its old value.
  /// </summary>
  bool CheckFbPermissions(IEnumerable<string> fbPermissionsWeGot)
  {
    var returnVal = true;
    var publicProfilePermGot = false;
    var fbFriendsPermGot = false;

    foreach (var fbPermWe in fbLoginPermissionsWeWant)
    {
      var foundPermission = false;
      foreach (var fbPermGot in fbPermissionsWeGot)
      {
        if (fbPermWe == fbPermGot)
        {
          foundPermission = true;

          if (fbPermWe == fbLoginPermissionsWeWant[0])
          {
            publicProfilePermGot = true;
          }
          if (fbPermWe == fbLoginPermissionsWeWant[1])
          {
            fbFriendsPermGot = true;
          }
        }
      }

      if (foundPermission == false)
      {
        returnVal = false;
      }
    }

    if (publicProfilePermGot == true)
    {
      returnVal = true;
      if (fbFriendsPermGot == false)
      {
        fbFriendsPermission = false;
      }
      else
      {
        fbFriendsPermission = true;
      }
    }

    return returnVal;
  }

  //---------------------------------------------------------------------------------
  //-- GOOGLEPLAY FUNCTIONS
  //---------------------------------------------------------------------------------
  public bool GoogleLoginAccessGained()
  {
    // Always returns false.
    return false;
  }

  //---------------------------------------------------------------------------------
  //-- LOGIN VIA DEVICE
  //---------------------------------------------------------------------------------
  public IEnumerator GainDeviceAccess(bool callCheckUserOnline = true)
  {
    // Device access needs no server call: it stores the identifier under DvId and marks device
    // login as successful.
    PPS.SaveValue(PPS.DvId, SystemInfo.deviceUniqueIdentifier);
    deviceLoginCallbackSuccess = true;
    yield return null;
  }

  public bool DeviceLoginAccessGained()
  {
    return deviceLoginCallbackSuccess;
  }

  public IEnumerator ReloginDeviceUser(Interact_RegisterLogin script)
  {
    yield return StartCoroutine(GainDeviceAccess(false));

    if (OnlineHandler.NewRequestAllowed() == false)
    {
      while (OnlineHandler.NewRequestAllowed() == false)
      {
        Debug.Log("Relogin DeviceUser:: no new REQUEST allowed " + Time.time);
        yield return new WaitForSeconds(1f);
      }
    }

    // The id is sent under postDvId rather than postFbId, with the same "dv" prefix used at
    // registration.
    yield return StartCoroutine(OnlineRequestCoroutine(urlRelogin, standardTimeOut, new string[] { postSecretUserDataByFbIdRelogin, secretDataByFbIdRelogin, postDvId,
            "dv" + GetDeviceIdentifier(),
            postUserVersion, Application.version, postUserDevice,
            SystemInfo.deviceUniqueIdentifier, postClientServerMsgVersion, PPS.GetIntWithoutPrefix(PPS.serverMsgVersion).ToString()
          }));

    if (script)
    {
      script.SetCallOutcome(OnlineHandler.ReturnOnlineRequestStatusCode());
    }
    if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
    {
      OnlineHandler.CleanRequest();
      // The device key that GainDeviceAccess stored goes too, so that a later login tries Facebook again.
      deviceLoginCallbackSuccess = false;
      PPS.DeleteKey(PPS.DvId);
      yield break;
    }

    var receivedNick = string.Empty;
    var receivedJWT = string.Empty;
    var responseText = OnlineHandler.ReturnOnlineRequestReturn();
    OnlineHandler.CleanRequest();
    var data = responseText.Split(new char[] { ';' });

    // Rejected server messages end the relogin but keep the stored DvId and the success flag.
    if (CheckServerMessages(data) == false)
    {
      yield break;
    }

    var listLength = data.Length - 1;
    for (int i = 0; i < listLength; i += 2)
    {
      switch (data[i])
      {
        case UserProfile.jwtReturn:
          receivedJWT = data[i + 1];
          break;

        case "_id":
          receivedNick = data[i + 1];
          break;
      }
    }
    Debug.Log("Relogin DeviceUser, nick: " + receivedNick);

    responseText = null;
    // An empty nickname clears the success flag but keeps DvId stored.
    if (receivedNick == string.Empty)
    {
      Debug.LogWarning("Empty Nick received via ReLogin. Probably means we need a ClientUpdate");
      deviceLoginCallbackSuccess = false;
      yield break;
    }

    deviceLoginCallbackSuccess = true;
    // The local user id is the identifier without the "dv" prefix sent to the server.
    user.ChangeUser(receivedNick, GetDeviceIdentifier(), null, "dv");
    JWT.JsonWebToken.SaveJWT(receivedJWT);
    inRegistrationProcess = false;
    freshAppStart = true;
    yield return null;
  }

  string GetDeviceIdentifier()
  {
    // Returns SystemInfo.deviceUniqueIdentifier; the server-side id adds "dv" in front of this
    // value.
    return SystemInfo.deviceUniqueIdentifier;
  }
}
