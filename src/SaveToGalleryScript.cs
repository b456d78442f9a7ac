/*
 * Holds one texture, either passed in or built from image bytes in Init. Save hands it to the
 * Android gallery through the AndroidCamera singleton, then waits for the save callback or ten
 * seconds, whichever comes first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SA.Android.Media;
using Facebook.Unity;
using SA.Common.Pattern;

public class SaveToGalleryScript : MonoBehaviour
{
    Texture2D texToUse;
    bool finishedSaving;

    /// <summary>
    /// When no texture is passed, the one decoded from bytes is written back through the ref
    /// parameter, and the caller's bytes reference is set to null.
    /// </summary>
    public void Init(ref Texture2D _texToUse, ref byte[] bytes)
    {
        if(_texToUse != null)
        {
            texToUse = _texToUse;
        }else
        {
            _texToUse = new Texture2D(2, 2, TextureFormat.RGB24, false);
            _texToUse.LoadImage(bytes);
            texToUse = _texToUse;
            bytes = null;
        }
    }

    public IEnumerator Save()
    {
        finishedSaving = false;
        float t = 10;

        // Random.Range with int bounds yields 100 to 998, which is appended after the timestamp.
        string uniqueName = "Mimics_" + System.DateTime.Now.ToString(PicFunctions.dateFormatString) + UnityEngine.Random.Range(100, 999);
        Singleton<AndroidCamera>.instance.OnImageSaved += OnAndroidImageSaved;
        Singleton<AndroidCamera>.instance.SaveImageToGallery(texToUse, uniqueName);

        while (!finishedSaving && t > 0)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        Singleton<AndroidCamera>.instance.OnImageSaved -= OnAndroidImageSaved;
        texToUse = null;
    }

    
    void OnAndroidImageSaved(GallerySaveResult result)
    {
        // Removing the handler here and again after the wait in Save does no harm, because
        // removing a handler that is not attached has no effect.
        Singleton<AndroidCamera>.instance.OnImageSaved -= OnAndroidImageSaved;

        texToUse = null;

        if (result.IsSucceeded)
        {
            Debug.Log("Image saved to gallery \nPath: " + result.imagePath);
        }
        else
        {
            Debug.Log("Image save to gallery failed");
        }

        texToUse = null;
        finishedSaving = true;
    }
}
