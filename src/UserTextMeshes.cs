/*
 * Fills the TextMeshes listed in tms with the current user's level and XP, taken from the
 * UserProfile found in the scene, or with fixed XP reward amounts. Each entry is handled by its
 * display type first and its update type second, so an entry with both set ends up showing the
 * reward. AnimationEvent_UpdatedXP refreshes the in-game entries with XP that includes the pending
 * increase, and UserUpdated reruns the whole fill.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserTextMeshes : MonoBehaviour {

    public enum UserTextMeshType { hub_userLevel, hub_xpAll, hub_username, ingame_currentXpAndCap, ingame_currentLevel, none };
    public enum TextMeshUpdateType { ingame_correctGuessPlus, ingame_correctMimicPlus, ingame_coopLevelReached, none };

    [System.Serializable]
     public class TextMeshClass {
        public UserTextMeshType tmType;
        public TextMeshUpdateType tmUpdateType;
        public TextMesh tm;
    }

    [SerializeField]
    public List<TextMeshClass> tms;

    UserProfile user;
      
    void Awake() {
        user = FindObjectOfType<UserProfile>();

        foreach (TextMeshClass tm in tms) {
            
            switch (tm.tmType) {
                case UserTextMeshType.hub_userLevel:
                    // The level is shown one higher than the stored value; for example, a stored 0
                    // shows LEVEL 1.
                    tm.tm.text = "LEVEL " + (user.GetUserLevel () + 1);
                    break;

                case UserTextMeshType.hub_xpAll:
                    // Shows the cap only while it is above the XP: 120 of 200 reads "120 / 200
                    // XP", and 200 of 200 reads "200 XP".
                    if (user.GetUserCurrentLevelCap () > user.GetUserXP ()) {
                        tm.tm.text = user.GetUserXP () + " / " + user.GetUserCurrentLevelCap () + " XP";
                    } else {
                        tm.tm.text = user.GetUserXP () + " XP";
                    }
                    break;

                case UserTextMeshType.hub_username:
                    // Writes the nickname through the LocalizeThis component on this GameObject
                    // rather than through the entry's TextMesh, so that component must be present.
                    GetComponent<LocalizeThis> ().ScriptInsertText (UserProfile.GetCurrentNickname (), true,string.Empty);
                    break;

                case UserTextMeshType.ingame_currentXpAndCap:
                    tm.tm.text = user.GetUserXP () + "\n / \n" + user.GetUserCurrentLevelCap () + " XP";
                    break;

                case UserTextMeshType.ingame_currentLevel:
                    tm.tm.text = "LEVEL " + (user.GetUserLevel () + 1);
                    break;

                default:
                    break;
            }


            switch (tm.tmUpdateType) {
                case TextMeshUpdateType.ingame_correctGuessPlus:
                    tm.tm.text = "+" + UserProfile.xpGlobalGuessed.ToString()+ " XP";
                    break;

                case TextMeshUpdateType.ingame_correctMimicPlus:
                    tm.tm.text ="+" + UserProfile.xpGlobalOurGuessed.ToString() +" XP";
                    break;

                case TextMeshUpdateType.ingame_coopLevelReached:
                    tm.tm.text = "+" + UserProfile.xpCoopLevel.ToString () + " XP";
                    break;

                default:
                    break;
            }
        }
    }

    public void AnimationEvent_UpdatedXP() {
        foreach (TextMeshClass tm in tms) {

            switch (tm.tmType) {
                case UserTextMeshType.ingame_currentXpAndCap:
                    // Adds GetFutureXpIncreasement to the current XP. The level line is read
                    // again, but the cap is not recalculated.
                    tm.tm.text =  (user.GetUserXP () + user.GetFutureXpIncreasement ()) + "\n / \n" + user.GetUserCurrentLevelCap () + " XP";
                    break;

                case UserTextMeshType.ingame_currentLevel:
                    tm.tm.text = "LEVEL " + (user.GetUserLevel () + 1);
                    break;

                default:
                    break;
            }
        }
    }

	/// <summary>
	/// Reruns Awake, which also looks up the UserProfile again.
	/// </summary>
	public void UserUpdated() {
		Awake();
	}
		
}
