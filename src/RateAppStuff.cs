using UnityEngine;

/// <summary>
/// Counts rating opportunities per app version so that each new version starts its own count.
/// </summary>
public class RateAppStuff : MonoBehaviour {

    public const int ShowRateApp = 8;
    public const string rateAppPrefs = "rateAppDialogeApprearance";


    public GameObject rateAppScreen;


    /// <summary>
    /// The first call only creates the key, and the prompt shows on the 8th call after that; the
    /// count then resets to 0.
    /// </summary>
    public bool DoWeRateNow()
    {
        string rateAppCount = rateAppPrefs + Application.version;
        if (!PlayerPrefs.HasKey(rateAppCount))
        {
            PlayerPrefs.SetInt(rateAppCount, 0);
            return false;
        }

        int thisTimeCount = PlayerPrefs.GetInt(rateAppCount) + 1;

        if (thisTimeCount >= ShowRateApp)
        {
            PlayerPrefs.SetInt(rateAppCount, 0);
            return true;
        }

        PlayerPrefs.SetInt(rateAppCount, thisTimeCount);
        return false;

    }

    public void SetToRateNextTime()
    {
        string rateAppCount = rateAppPrefs + Application.version;
        // Storing ShowRateApp makes the next DoWeRateNow call return true.
        PlayerPrefs.SetInt(rateAppCount, ShowRateApp);
    }

    public void OpenRateApp()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.faceapp");
    }

    public void ClickedRateApp()
    {
        OnlineData.LogSumAvg("RateApp", "rated");
        string rateAppCount = rateAppPrefs + Application.version;
        // A large negative count delays the prompt for about 15000 calls in this version.
        PlayerPrefs.SetInt(rateAppCount, -15000);
    }

    public void DismissedRateApp()
    {
        OnlineData.LogSumAvg("RateApp", "dismissed");
        string rateAppCount = rateAppPrefs + Application.version;
        PlayerPrefs.SetInt(rateAppCount, -15000);
    }

    public void ClickedRateLater()
    {
        OnlineData.LogSumAvg("RateApp", "later");
        string rateAppCount = rateAppPrefs + Application.version;
        // Restarts the count, so "later" brings the prompt back after another 8 calls.
        PlayerPrefs.SetInt(rateAppCount, 0);
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {

        }
    }

}
