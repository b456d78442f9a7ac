/*
 * Shows a player's social profile picture on a mesh, using a local file cache before the Facebook
 * Graph API. Load hides the mesh, records its original scale, and links any cached file for the
 * social id to the nick/uid key. It then starts LoadLocal, which shows the cached file or falls
 * back to Download. Download fetches the picture, shows it with a scale or flash animation, and
 * writes it to disk with a timestamp. Every failure path restores the saved scale, so the mesh is
 * never left hidden at zero size.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using Facebook.Unity;
using Facebook.MiniJSON;



public class SocialPicLoader : MonoBehaviour
{
    public MeshRenderer friendSocialPic;
    /// <summary>
    /// Base of the Graph request; Download appends the id and "/picture?redirect=false" to get JSON
    /// rather than the image itself.
    /// </summary>
    public static string GraphAdress = "https://graph.facebook.com/";

    /// <summary>
    /// Stored by Load but not read by any shown method.
    /// </summary>
    bool loadBigPic = false;
    /// <summary>
    /// Uniform scale the mesh had before Load zeroed it; every show or fallback path restores this
    /// value, and DoScaleIn animates toward it.
    /// </summary>
    float scaleWas = 1f;

    /// <summary>
    /// Cache key suffix shared by LoadLocal and Download; a later Load call overwrites it for any
    /// coroutines still running.
    /// </summary>
    string nickUidToSave = string.Empty;
    /// <summary>
    /// Call once per display; socialId picks the remote picture, and _nickUidToSave names the cache
    /// entry and file.
    /// </summary>
    public void Load(string socialId, string _nickUidToSave, bool bigPic = false, bool isOurOwnPic = false)
    {
        // The scale is read before zeroing, because every later restore depends on it.
        scaleWas = friendSocialPic.GetComponent<Transform>().localScale.x;
        friendSocialPic.GetComponent<Transform>().localScale = Vector3.zero;

        loadBigPic = bigPic;

        nickUidToSave = _nickUidToSave;

        // If the picture is cached under the social id and the file still exists, that path and
        // timestamp are copied to the nick/uid key so LoadLocal can reuse them.
        if (socialId != string.Empty && PPS.HasKey(PPS.FriendSocialPicPath + socialId))
        {
            try
            {
                if (File.Exists(PPS.GetString(PPS.FriendSocialPicPath + socialId)))
                {
                    PPS.SaveValue(PPS.FriendSocialPicPath + _nickUidToSave, PPS.GetString(PPS.FriendSocialPicPath + socialId));
                    PPS.SaveValue(PPS.FriendSocialPicTime + _nickUidToSave, PPS.GetInt(PPS.FriendSocialPicTime + socialId));
                }
            }
            catch (Exception ex)
            {
                Debug.Log("ou " + ex.Message);
            }
        }

        // For our own picture the stored FbId replaces the given socialId.
        if (PPS.HasKey(PPS.FbId) && isOurOwnPic)
        {
            StartCoroutine(LoadLocal(PPS.GetString(PPS.FbId), isOurOwnPic));
        }
        else
        {
            StartCoroutine(LoadLocal(socialId, isOurOwnPic));
        }
    }

    IEnumerator LoadLocal(string socialId, bool isOurOwnPic)
    {
        // No cache entry for this nick/uid, so the code goes straight to download.
        if (!PPS.HasKey(PPS.FriendSocialPicPath + nickUidToSave))
        {
            if (!isOurOwnPic)
            {
                // A random 0.05 to 0.25 second wait staggers other players' pictures; our own
                // picture skips it.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.25f));
            }

            StartCoroutine(Download(socialId, isOurOwnPic));
            yield break;
        }

        // Seconds since the Unix epoch when the file was cached.
        int savedTime = PPS.GetInt(PPS.FriendSocialPicTime + nickUidToSave);

        if (!isOurOwnPic)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.25f));
        }

        TimeSpan ts = DateTime.UtcNow - new System.DateTime(1970, 1, 1);

        // 259200 seconds is 3 days; for example, cached at 1,000,000 and now 1,300,000 gives an
        // age of 300,000, which triggers a refresh.
        if ((int)ts.TotalSeconds - savedTime > 259200)
        {
            StartCoroutine(Download(socialId, isOurOwnPic));
            yield break;
        }

        byte[] bytes = new byte[0];
        string path = PPS.GetString(PPS.FriendSocialPicPath + nickUidToSave);

        // A missing file or a failing File.Exists check both lead to a fresh download.
        bool picDoesNotExist = false;

        try
        {
            if (!File.Exists(path))
            {
                picDoesNotExist = true;
            }
        }
        catch (Exception ex)
        {
            Debug.Log("ou " + ex.Message);
            picDoesNotExist = true;
        }

        if (picDoesNotExist)
        {
            if (!isOurOwnPic)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.25f));
            }

            StartCoroutine(Download(socialId, isOurOwnPic));
            yield break;
        }

        bytes = File.ReadAllBytes(path);
        yield return new WaitForEndOfFrame();

        // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the decoded
        // image.
        Texture2D newPic = new Texture2D(2, 2, TextureFormat.RGB24, false);

        // If the bytes fail to decode, the mesh is only unhidden and no texture is changed.
        if (newPic.LoadImage(bytes))
        {
            newPic.Compress(false);

            // Our own picture appears at once with the shader reset; other pictures go through
            // DoScaleIn(false), which also just restores the scale.
            if (isOurOwnPic)
            {
                SetShader();
                friendSocialPic.material.mainTexture = newPic;
                friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
            }
            else
            {
                friendSocialPic.material.mainTexture = newPic;
                yield return StartCoroutine(DoScaleIn(false));
            }
        }
        else
        {
            friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
        }
    }

    /// <summary>
    /// Two requests are made: JSON metadata from the Graph API, then the image from the returned
    /// URL. Only a successful decode is displayed and cached.
    /// </summary>
    IEnumerator Download(string socialID, bool isOurOwnPic)
    {
        // Ids that are empty, start with dv/DV/gg/GG, equal the stored DvId, or contain non-digits
        // are not requested.
        if (socialID == string.Empty || socialID[0] == 'd' && socialID[1] == 'v' || socialID[0] == 'D' && socialID[1] == 'V' || socialID[0] == 'g' && socialID[1] == 'g' || socialID[0] == 'G' && socialID[1] == 'G' || socialID == PPS.GetString(PPS.DvId) || !IsDigitsOnly(socialID))
        {
            friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
            yield break;
        }

        string url = string.Empty;

        bool googleImage = false;

        Texture2D newPic = new Texture2D(2, 2, TextureFormat.RGB24, false);

        WWW www = null;
        url = GraphAdress + socialID + "/picture?redirect=false";

        bool loaded = false;
            
        if (!googleImage)
        {
            www = new WWW(url);
            float maxTimer = 0f;

            // maxTimer sums frame times, so the 2 second limit counts game time, not wall-clock
            // time.
            while (!www.isDone && maxTimer < 2f)
            {
                maxTimer += Time.deltaTime;
                yield return null;
            }

            if (maxTimer >= 2f)
            {
                friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
                yield break;
            }

            if (string.IsNullOrEmpty(www.error))
            {
                Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
                List<object> jsonDataObject = new List<object>();
                object jsonData;
                // Expects {"data": {"is_silhouette": bool, "url": string}}; a missing data entry
                // or flag ends the download with the mesh restored.
                if (dict.TryGetValue("data", out jsonData))
                {
                  Dictionary<string, object> dataDict = (Dictionary<string, object>)jsonData;

                  if (!dataDict.ContainsKey("is_silhouette"))
                  {
                        friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
                        yield break;
                  }

                  // A silhouette is treated as no picture, and the mesh keeps its previous
                  // texture.
                  if ((bool)dataDict["is_silhouette"])
                  {
                        friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
                        yield break;
                    }
                    else
                  {
                        Debug.LogWarning(" is re");
                        url = (string)dataDict["url"];

                        www = new WWW(url);

                        maxTimer = 0f;

                        // The image download gets 5 seconds, compared with 2 for the metadata.
                        while (!www.isDone && maxTimer < 5f)
                        {
                            maxTimer += Time.deltaTime;
                            yield return null;
                        }

                        if (maxTimer >= 5f)
                        {
                            friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
                            yield break;
                        }
                  }
                }
                else
                {
                    Debug.LogWarning(" no da");

                    friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
                    yield break;
                }
            }
            else
            {
                Debug.LogWarning("FBAPI JSON ERROR");
                friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
                yield break;
            }

            Debug.LogWarning("FBPic downloaded");

            if (newPic.LoadImage(www.bytes))
            {
                newPic.Compress(false);

                loaded = true;
            }
        }

        if (!loaded)
        {
            friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
            yield break;
        }

        // Our own picture fades out, has its texture swapped, then scales in while fading back.
        // Other pictures just scale in.
        if (isOurOwnPic)
        {
            yield return StartCoroutine(DoFlashLikeIn());
            friendSocialPic.material.mainTexture = newPic;
            StartCoroutine(DoScaleIn());
            yield return StartCoroutine(DoFlashLikeOut());
        }
        else
        {
            friendSocialPic.material.mainTexture = newPic;
            yield return StartCoroutine(DoScaleIn());
        }

        string dataPath = string.Empty;
        
        dataPath = Application.persistentDataPath;

        if (!Directory.Exists(dataPath))
            Directory.CreateDirectory(dataPath);

        // The file is named after the nick/uid key, so a new download replaces the previous one.
        dataPath = dataPath + "/" + nickUidToSave + ".jpeg";

        PPS.SaveValue(PPS.FriendSocialPicPath + nickUidToSave, dataPath);

        // This timestamp is what LoadLocal compares against its 3 day limit.
        TimeSpan ts = DateTime.UtcNow - new System.DateTime(1970, 1, 1);
        PPS.SaveValue(PPS.FriendSocialPicTime + nickUidToSave, (int)ts.TotalSeconds);

        // The path and time are saved before the write, so a failed write leaves an entry pointing
        // at a missing file, which LoadLocal then downloads again.
        try
        {
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
                File.WriteAllBytes(dataPath, www.bytes);

            }
            else
            {
                File.WriteAllBytes(dataPath, www.bytes);
            }
        }
        catch (Exception ex)
        {
            Debug.Log("ou " + ex.Message);
            File.WriteAllBytes(dataPath, www.bytes);
        }
    }

    /// <summary>
    /// Only ASCII '0' to '9' count as digits; an empty string returns true.
    /// </summary>
    bool IsDigitsOnly(string str)
    {
        foreach (char c in str)
        {
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }

    /// <summary>
    /// Material.material gives this renderer its own instance, so the shader and color changes do
    /// not reach other renderers.
    /// </summary>
    void SetShader()
    {
        Material mat = friendSocialPic.material;
        if (mat.shader.name != "Navel/Unlit Colored Texture")
        {
            mat.shader = Shader.Find("Navel/Unlit Colored Texture");
        }

        mat.color = Color.white;
    }

    /// <summary>
    /// Fades alpha from its current value to 0 at 8 to 10 units per second, which takes about 0.1
    /// to 0.125 seconds. It then forces the color to white at zero alpha.
    /// </summary>
    IEnumerator DoFlashLikeIn()
    {
        SetShader();

        Material mat = friendSocialPic.material;

        Color start = mat.color;
        Color end = start;
        end.a = 0f;
        float t = 0;

        float speed = UnityEngine.Random.Range(8f, 10f);

        Color c = start;

        while (t < 1)
        {
            t += Time.deltaTime * speed;
            c = UnityEngine.Color.Lerp(start, end, t);
            mat.color = c;
            yield return null;
        }

        // The RGB is reset to white so the fade back only changes alpha.
        end = Color.white;
        end.a = 0f;
        mat.color = end;
    }

    /// <summary>
    /// Raises alpha back to 1 at 2 to 3 units per second, which takes roughly a third to half a
    /// second.
    /// </summary>
    IEnumerator DoFlashLikeOut()
    {
        Material mat = friendSocialPic.material;
        Color start = mat.color;
        Color end = start;
        end.a = 1f;
        float t = 0;

        float speed = UnityEngine.Random.Range(2f, 3f);

        Color c = start;

        while (t < 1)
        {
            t += Time.deltaTime * speed;
            c = UnityEngine.Color.Lerp(start, end, t);
            mat.color = c;
            yield return null;
        }
    }

    /// <summary>
    /// Grows the mesh from zero to scaleWas over 0.5 to 1 second. With doScale false it only resets
    /// the shader and restores the scale.
    /// </summary>
    IEnumerator DoScaleIn(bool doScale = true)
    {
        SetShader();

        if (!doScale)
        {
            friendSocialPic.GetComponent<Transform>().localScale = new Vector3(scaleWas, scaleWas, scaleWas);
            yield break;
        }

        Transform trPic = friendSocialPic.GetComponent<Transform>();

        Vector3 start = Vector3.zero;
        Vector3 end = new Vector3(scaleWas, scaleWas, scaleWas);
        Vector3 v = Vector3.zero;

        float t = 0;

        float speed = UnityEngine.Random.Range(1f, 2f);

        // Lerp clamps t to 1, so the last frame lands exactly on scaleWas.
        while (t < 1)
        {
            t += Time.deltaTime * speed;
            v = Vector3.Lerp(start, end, t);
            trPic.localScale = v;
            yield return null;
        }
    }
}
