/*
 * Stores and reads values in Unity PlayerPrefs under the key constants declared here. Most
 * accessors put the current nickname from UserProfile in front of the key, so each profile gets
 * its own entries. The Plain and WithoutPrefix variants use the key as it is, so one entry is
 * shared by all profiles. The encrypting string overloads shift every character by an amount
 * chosen from the key's length, and the value must be read back through the matching decrypting
 * getter with the same key. Int and float values are stored unchanged.
 */
using UnityEngine;
using System;

public class PPS : MonoBehaviour {
    /// <summary>
    /// Each constant is a PlayerPrefs key, and some are prefixes that get a number appended.
    /// Changing a value orphans data already stored under the old key. Because the cipher shift
    /// depends on key length, changing a key's length also changes how its string values are
    /// shifted.
    /// </summary>
    public const string SavedGalleryPic = "adfbio_";

    public const string AppPausedTime = "p4sdT";

    public const string SessionsUpdates = "2t2t2t2sd8";
    public const string WhereToSavePics = "foawk34jnafbad";
    public const string IngameGalleryPicsSavedNr = "ascvihadj64kgfs";
    public const string IngameGalleryPicPath = "asdg8azjk2_";
    public const string MimicedSavedPicPath = "309ds908089";
    public const string MimicedSavedPicTripleID = "asfasfxx";
    public const string MimicedSavedPicTripleCorrect = "asfa232534sfxx";
    public const string MimicsTransferPhotosString = "ViaTransferFotosNr_";

    public const string SecToken = "56sd4gasdg4_as5";
    public const string ourGlobalTripleUidPP = "56sd4gasdg4_as5t";
    public const string ourGlobalTripleUidPPTime = "asfduiadizu12412";
    public const string ourLast20GlobalTriUidPP = "56ds4gbsdg4_as5tt";
    public const string LastGuessedOnlineTriples = "qwqw";
    public const string LastMimicedOnlineTriples = "sdf87asasd";

    public const string LastGuessedLocalTriples = "34545";
    public const string LastMimicedLocalTriples = "erreree";

    public const string LastHubRefresh = "l4grb3";
    public const string LastSocialRefresh = "fbfbfb";

    public const string PushToken = "pas7";
    public const string PushState = "sdiofu";
    public const string PrevPushToken = "87676sf";

    public const string GlobalPic = "sdvo";
    public const string GlobalTripleId = "asd-s_d";
    public const string GlobalTripleCorrect = "ggccs1";
    public const string GlobalSummarySeenWith="xcybv789978";

    public const string CoopPic = "scdvo";
    public const string CoopTripleId = "asd-s_dcp";
    public const string CoopTripleGuessed = "asg897";
    public const string CoopTripleCorrect = "gcgccs1";
    public const string CurrentCoopGameRevenge = "crop022";

    public const string FriendSocialPicPath = "asdfjv7";
    public const string FriendSocialPicTime = "932904";

    public const string RunningCoopGames = "asdcv56";
    public const string CoopGameSavedPicPaths = "lklkjio90";

    public const string NewCoopFriends = "popiopoi";

    public const string AllowedFacebookOnce = "fb1fb1once2";
    public const string NewFriendRequest = "frw896sdf";
    public const string WaitingFriendRequestRemoved = "rm896adfeq";

    public const string IsBurstCoop = "b888rs";
	public const string RevengeSceneOverwrite = "r3r3r3r3";

    public const string MusicIsMute = "sdvioe";
    public const string ShortMode = "23dfg";

    public const string SecretOptions_OtherCam = "sdgkl089";
    public const string SecretOptions_CamRotation = "ccda7568";

    public const string AdCycleNumber = "234uuhfw";
    public const string AdPoints = "809szb";
    public const string AdOccurence = "poidsf";

	public const string Nickname = "bnviop";
	public const string DeviceUid = "sdazu";
	public const string Email = "zuuz";
	public const string UserPwd = "sadg89";
	public const string FbId = "ggol";
    public const string FbAccessToken = "314341";
	public const string FbPermissions = "kllkkl";
	public const string FbFriendsAccess = "aaff45";
	public const string FbFriendsByID = "bfffb1dd";
	public const string EulerAccepted = "908sdf";
	public const string UserDbUID = "8989asfd";
	public const string GgId = "g87g78gg3";
	public const string GgAccessToken = "314gg3424";
	public const string GgFriendsByID = "bfggggb1dd";
	public const string DvId = "dvdv86sdgudv";
	public const string DvFriendById = "dv897sdfrid";
	public const string SocialAccess = "s000c44";
	public const string AllFbFriendIds = "f6f6f87s6d8f";
	public const string PathToAvatar = "ok2131";
	public const string UserLevel = "rtztr";
	public const string UserXP = "afjk99";
	public const string Prem = "ukl8";
	public const string serverMsgVersion = "svrmsg2";
	public const string TrackAppClosing = "a-sdf78";
	public const string NewVersionDelete = "sdlkvfasdfadsfgs";


    /// <summary>
    /// Checks the nickname-prefixed key, so the same name can exist for one profile and not for
    /// another; HasKeyPlain checks the bare key instead.
    /// </summary>
    public static bool HasKey(string name) {
		return PlayerPrefs.HasKey (UserProfile.GetCurrentNickname() + name);
    }

    public static bool HasKeyPlain(string name) {
        return PlayerPrefs.HasKey(name);
    }

    public static void SaveValuePlainWithoutPrefix(string name, string s) {
        PlayerPrefs.SetString(name, s);
    }

    /// <summary>
    /// Encrypts using the bare name as the cipher key and stores under the bare name; read it back
    /// with GetStringWithOutPrefix, not GetStringPlainWithOutPrefix.
    /// </summary>
    public static void SaveValueWithoutPrefix(string name, string s) {
        PlayerPrefs.SetString(name, Encrypt(name, s));
    }

    /// <summary>
    /// Unlike the string overload of the same name, this stores the number unencrypted; read it
    /// with GetIntWithoutPrefix.
    /// </summary>
    public static void SaveValueWithoutPrefix(string name, int i) {
        PlayerPrefs.SetInt(name, i);
    }

    public static void SaveValuePlain(string name, string s) {
        PlayerPrefs.SetString(UserProfile.GetCurrentNickname() + name, s);
    }

    /// <summary>
    /// Only the bare name selects the shift, not the nickname-prefixed key, so a value encrypts the
    /// same way for every profile.
    /// </summary>
    public static void SaveValue(string name, string s) {
		PlayerPrefs.SetString(UserProfile.GetCurrentNickname() + name, Encrypt(name, s));
    }

    public static void SaveValue(string name, float f) {
		PlayerPrefs.SetFloat(UserProfile.GetCurrentNickname() + name, f);
    }

    public static void SaveValue(string name, int i) {
		PlayerPrefs.SetInt(UserProfile.GetCurrentNickname() + name, i);
    }

    /// <summary>
    /// Reads the arguments as name, value, name, value, and so on, and sends each pair through the
    /// encrypting SaveValue. The count must be even, or the last read goes past the end of the
    /// array.
    /// </summary>
    public static void SaveValues(params string[] nameValuePair) {
        int length = nameValuePair.Length;
        for (int x = 0; x < length; x = x + 2) {
            SaveValue(nameValuePair[x], nameValuePair[x + 1]);
        }
    }

    public static string GetStringPlainWithOutPrefix(string name) {
        return PlayerPrefs.GetString(name, string.Empty);
    }

    /// <summary>
    /// A missing key reads as empty, and Caesar returns empty for empty input, so the result is
    /// empty rather than shifted garbage.
    /// </summary>
    public static string GetStringWithOutPrefix(string name) {
        return Decrypt(name, PlayerPrefs.GetString(name, string.Empty));
    }

    public static string GetString(string name) {
		return Decrypt(name, PlayerPrefs.GetString(UserProfile.GetCurrentNickname() + name, string.Empty));
    }

    /// <summary>
    /// Returns the stored shifted text without reversing the shift, or empty if the key is absent.
    /// </summary>
    public static string GetStringEncrypted(string name) {
		return PlayerPrefs.GetString(UserProfile.GetCurrentNickname() + name, string.Empty);
    }


    /// <summary>
    /// A missing key yields PlayerPrefs' default of 0.
    /// </summary>
    public static float GetFloat(string name) {
		return PlayerPrefs.GetFloat(UserProfile.GetCurrentNickname() + name);
    }

    /// <summary>
    /// A missing key yields -1 rather than 0; GetSavedPicturesCount relies on -1 to mean that no
    /// picture has been saved yet.
    /// </summary>
    public static int GetInt(string name) {
		return PlayerPrefs.GetInt(UserProfile.GetCurrentNickname() + name, -1);
    }

    public static int GetIntWithoutPrefix(string name) {
        return PlayerPrefs.GetInt(name, -1);
    }

    public static void DeleteKeyPlain(string name) {
        PlayerPrefs.DeleteKey(name);
    }

    public static void DeleteKey(string name) {
		PlayerPrefs.DeleteKey(UserProfile.GetCurrentNickname() + name);
    }

    /// <summary>
    /// Clears every PlayerPrefs entry of the application, including every profile's prefixed keys
    /// and all unprefixed ones.
    /// </summary>
    public static void DeleteAll() {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// The two following Caesar Ciphers work for every character in the unicode:
    /// http://de.wikipedia.org/wiki/Unicode
    /// </summary>
    #region CaesarCipher

    static short[] shiftHappens = new short[]{ 16,8, 36, 4, 36, 7, 12, 7, 16, 15, 43, 11,17,2,40,38};
    /// <summary>
    /// Each entry is the negation of the shiftHappens entry at the same index. Both arrays must
    /// stay the same length and paired like this, or Decrypt no longer reverses Encrypt.
    /// </summary>
    static short[] shiftReturns = new short[]{ -16, -8, -36, -4, -36, -7, -12, -7, -16, -15, -43, -11, -17, -2, -40, -38 };

    static string Encrypt(string name, string plainValue) {
        // The index is the key length modulo 16. For example, a 4-character key uses
        // shiftHappens[4] = 36, and a 20-character key wraps to index 4 as well.
        return Caesar(plainValue, shiftHappens[name.Length% shiftHappens.Length]);
    }

    static string Decrypt(string name, string caesaredValue) {
        return Caesar(caesaredValue,shiftReturns[name.Length% shiftReturns.Length]);
    }

    /// <summary>
    /// Adds the shift to every UTF-16 code unit. A result above Char.MaxValue has 65535 subtracted,
    /// and a negative result has 65535 added, so a shift followed by its negation restores the
    /// text. For example, 'A' (65) shifted by 16 becomes 'Q' (81), and -16 turns it back. Null or
    /// empty input returns empty.
    /// </summary>
    private static string Caesar(string source, short shift) { 
        if (source == string.Empty || source == null)
            return string.Empty;

        int maxChar = System.Convert.ToInt32(Char.MaxValue);
        int minChar = System.Convert.ToInt32(Char.MinValue);

        char[] buffer = source.ToCharArray();

        for (int i = 0; i < buffer.Length; i++) {
            // get the character to be Caesared
            int tmp = System.Convert.ToInt32(buffer[i]) + shift;

            // if it falls past the end of the range, circle it around
            if (tmp > maxChar)
                tmp -= maxChar;
            // if it falls short of the range, then mark it as from the end of the range
            else if (tmp < minChar)
                tmp += maxChar;
             
            // set the character back
            buffer[i] = System.Convert.ToChar(tmp);
        }
        return new string(buffer);
    }
    #endregion
    
    /// <summary>
    /// Clamps the index instead of taking it modulo, and doubles the shift, so its output differs
    /// from Encrypt for the same key. For example, a 20-character name clamps to index 15, giving
    /// 38 * 2 = 76. Only PublicDecrypt reverses it.
    /// </summary>
    public static string PublicEncrypt(string name, string plainValue) {
		return Caesar(plainValue, (short)(shiftHappens[Mathf.Clamp(name.Length,0,shiftHappens.Length - 1)]*2));
    }

    public static string PublicDecrypt(string name, string caesaredValue) {
		// Clamps using shiftHappens' length, which equals shiftReturns' length, so it picks the
		// negated partner of PublicEncrypt's shift.
		return Caesar(caesaredValue, (short)(shiftReturns[Mathf.Clamp(name.Length,0,shiftHappens.Length - 1)]*2));
	}
}
