/*
 * Sets this object's material texture on Awake: a random built-in texture, or with useSavedPics a
 * random saved gallery picture loaded from bytes, falling back to a built-in texture or hiding the
 * renderer when no picture can be used.
 */
using UnityEngine;

public class RandomTexture : MonoBehaviour {

    public Texture2D[] texturesToChoose;

    public bool useSavedPics;

    void Awake() {

        Material mat = GetComponent<MeshRenderer>().material;

        if (!useSavedPics)
        {
            mat.mainTexture = texturesToChoose[Random.Range(0, texturesToChoose.Length)];
        }else
        {
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGB24, false); // Create new "empty" texture
            byte[] bytes = null;
            int max = PicFunctions.GetSavedPicturesCount();

            // With no saved pictures the renderer is hidden, although a built-in texture is still
            // assigned when the array has entries.
            if(max == 0)
            {
                if(texturesToChoose != null && texturesToChoose.Length > 0)
                    mat.mainTexture = texturesToChoose[Random.Range(0, texturesToChoose.Length)];

                GetComponent<MeshRenderer>().enabled = false;
                return;
            }

            int ranPic = Random.Range(0, max);

            bytes = PicFunctions.GetGalleryPic(ranPic);
            int tries = 0;

            // Steps forward from the random index with wraparound for at most 16 more reads; with
            // max 5 and a start of 3 it tries 4, 0, 1 and so on.
            while((bytes == null || bytes.Length < 16) && tries < 16)
            {
                ranPic++;
                ranPic %= max;
                bytes = PicFunctions.GetGalleryPic(ranPic);
                tries++;
            }

            // A result of exactly 16 bytes ends the loop above but still takes the built-in
            // fallback here.
            if (bytes != null && bytes.Length > 16)
            {
                if (tex.LoadImage(bytes))
                {
                    mat.mainTexture = tex;
                }
                else
                {
                    GetComponent<MeshRenderer>().enabled = false;
                }
            }
            else
            {
                mat.mainTexture = texturesToChoose[Random.Range(0, texturesToChoose.Length)];
            }
        }

    }

}
