/*
 * On Initiate, stores the textures and, only when ButtonComboForAmaze.allowPrinting is set, starts
 * one CreatePicToPrint coroutine per texture, createPicDelay seconds apart, then destroys its own
 * GameObject four seconds after the last one starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrintScript : MonoBehaviour
{
    List<Texture2D> texturesForPrinting;
    float createPicDelay = 1;
    float printDelay = 1;

    public void Initiate(List<Texture2D> textures)
    {
        texturesForPrinting = textures;

        if (ButtonComboForAmaze.allowPrinting)
            StartCoroutine(Initiating());
    }

    IEnumerator Initiating()
    {
        foreach (Texture2D tex in texturesForPrinting)
        {
            StartCoroutine(CreatePicToPrint(tex));
            yield return new WaitForSeconds(createPicDelay);
        }

        yield return new WaitForSeconds(4f);
        Destroy(this.gameObject);
    }

    IEnumerator CreatePicToPrint(Texture2D tex)
    {

        int currentWidth = tex.width;
        // Integer division runs first: a width of 540 gives 540 / 54 * 70 = 700, but a width of
        // 100 gives 1 * 70 = 70.
        int calculatedHeight = currentWidth / 54 * 70;

        byte[] picTextureBytes = tex.EncodeToJPG();

        yield return null;
    }

    string GetTextToPrint()
    {
        return "Hello World";
    }

}
