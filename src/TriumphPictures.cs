/*
 * Forwards a picture change to the scene's TriumphScreen, choosing the winner or loser variant and
 * passing this object's renderer.
 */
using UnityEngine;

public class TriumphPictures : MonoBehaviour
{
    public MeshRenderer visualizePicChange;
    public bool isWinner = true;
    TriumphScreen tri;


    public void ChangePic()
    {
        if (visualizePicChange == null)
        {
            return;
        }

        // The TriumphScreen is looked up once and cached. If it cannot be found, nothing happens.
        if (tri == null)
        {
            tri = FindObjectOfType<TriumphScreen>();
        }

        if (tri == null)
        {
            return;
        }

        if (isWinner)
        {
            StartCoroutine(tri.ChangePicWinner(visualizePicChange));
        }
        else
        {
            StartCoroutine(tri.ChangePicLooser(visualizePicChange));
        }
    }
}
