/*
 * Fills the share-screen face pictures with textures from a TriumphScreen or an OnlineModi source,
 * and can shake those pictures. Wiggle starts one rotation coroutine per face picture, and the
 * static wiggleFirstTime flag, cleared when a wiggle ends, turns later Wiggle calls on any
 * instance into no-ops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShareScreenPhotoConnection : MonoBehaviour
{
    public MeshRenderer[] allFacePics;
    public MeshRenderer[] globalModeMimicedPics;

    /// <summary>
    /// Static, so one finished wiggle blocks wiggling in every instance; calls made before the
    /// first wiggle ends still start new ones.
    /// </summary>
    public static bool wiggleFirstTime = true;
    public void Init(TriumphScreen triScript)
    {
        foreach (var f in allFacePics)
        {
            var mat = f.material;
            triScript.GetPicForShare(mat, allFacePics);
        }
    }

    public void Init(OnlineModi m)
    {
        foreach (var f in allFacePics)
        {
            var mat = f.material;
            mat.mainTexture = m.GetMimicedPicForShare();
        }
        foreach (var f in globalModeMimicedPics)
        {
            var mat = f.material;
            mat.mainTexture = m.GetMimicForShare();
        }
    }

    public void Wiggle()
    {
        if (wiggleFirstTime == true)
        {
            for (int i = 0; i < allFacePics.Length; i++)
            {
                StartCoroutine(DoWiggle(allFacePics[i].GetComponent<Transform>()));
            }
            
        }
    }

    IEnumerator DoWiggle(Transform tr)
    {
        Vector3 startEuler = tr.eulerAngles;
        yield return new WaitForSeconds(0.5f);
        float strength = 10f;
        for(int x = 0; x < 6; x++)
        {
            float t = 0f;
            // t rises by 20 × deltaTime each frame, so at 60 fps each swing lasts about 3 frames
            // and turns about 30 degrees, which varies with frame rate.
            while (t < 1f)
            {
                t += Time.deltaTime * 20;
                tr.Rotate(Vector3.forward * strength);
                yield return null;
            }
            strength = -strength;
        }
        // The per-frame turns need not cancel out across the six swings, so the starting angles
        // are restored.
        tr.eulerAngles = startEuler;
        wiggleFirstTime = false;
    }

}
