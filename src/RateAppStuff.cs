/*
 * Counts DoWeRateNow calls in PlayerPrefs under a key that ends with the app version, so each
 * version starts its own count. The dialog handlers log the choice through OnlineData and reset or
 * push that counter.
 */
using UnityEngine;

public class RateAppStuff : MonoBehaviour {

    public const int ShowRateApp = 8;
    public const string rateAppPrefs = "rateAppDialogeApprearance";


    public GameObject rateAppScreen;


    /// <summary>
    /// The first call only creates the counter at 0. Each later call adds one and returns true when
    /// the sum reaches ShowRateApp, then resets to 0, so the ninth call is the first to return
    /// true.
    /// </summary>
    public bool DoWeRateNow()
    {
        string rateAppKey = rateAppPrefs + Application.version;
        if (!PlayerPrefs.HasKey(rateAppKey))
        {
            PlayerPrefs.SetInt(rateAppKey, 0);
            return false;
        }

        int thisTimeCount = PlayerPrefs.GetInt(rateAppKey) + 1;

        if (thisTimeCount >= ShowRateApp)
        {
            PlayerPrefs.SetInt(rateAppKey, 0);
            return true;
        }

        PlayerPrefs.SetInt(rateAppKey, thisTimeCount);
        return false;

    }

    public void SetToRateNextTime()
    {
        string rateAppKey = rateAppPrefs + Application.version;
        // Storing ShowRateApp makes the next DoWeRateNow call return true.
        PlayerPrefs.SetInt(rateAppKey, ShowRateApp);
    }

    public void OpenRateApp()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.faceapp");
    }

    public void ClickedRateApp()
    {
        OnlineData.LogSumAvg("RateApp", "rated");
        string rateAppKey = rateAppPrefs + Application.version;
        // With -15000 stored, DoWeRateNow needs 15008 more calls before it returns true again.
        PlayerPrefs.SetInt(rateAppKey, -15000);
    }

    public void DismissedRateApp()
    {
        OnlineData.LogSumAvg("RateApp", "dismissed");
        string rateAppKey = rateAppPrefs + Application.version;
        PlayerPrefs.SetInt(rateAppKey, -15000);
    }

    public void ClickedRateLater()
    {
        OnlineData.LogSumAvg("RateApp", "later");
        string rateAppKey = rateAppPrefs + Application.version;
        PlayerPrefs.SetInt(rateAppKey, 0);
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {

        }
    }

}
