/*
 * Renders a string to a texture: a camera aimed at a child TextMesh draws into a RenderTexture,
 * and the pixels are copied into a new Texture2D. The texture is passed to the scene's Game with
 * its picture number, and the object is destroyed half a second later, so each instance serves one
 * RenderText call.
 */
using UnityEngine;
using System.Collections;

public class TextToRenderTexture : MonoBehaviour
{
    #region Fields

    public Camera cam;
    public Localisation.LocalisationFilesNeeded textMeshFile;
    private RenderTexture camRT;
    private Texture2D screenshot;
    private Rect rect;
    public Vector2 textureSize = new Vector2(200f, 200f);
    public bool debugCalcTexture;
    private string prefix = "fratzshot";
    public string testDebugText = "Debug Text Rendering Test";
    private int picNr;

    #endregion
    #region MonoBehaviour
    bool capture;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    void Awake()
    {
        // In the scene with build index 0, every other instance's object is destroyed, leaving
        // only this one.
        if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 0)
        {
            if(FindObjectsOfType<TextToRenderTexture>().Length > 1)
            {
                foreach (TextToRenderTexture t in FindObjectsOfType<TextToRenderTexture>())
                {
                    if(t != this)
                        Destroy(t.gameObject);
                }
            }
        }
    }

    void Start()
    {
        // we do this in the start since we want to wait for the prefabs to load.
        DontDestroyOnLoad(gameObject);
        camRT = new RenderTexture((int)textureSize.x, (int)textureSize.y, 24, RenderTextureFormat.ARGB32);
        camRT.antiAliasing = 1;
        cam.targetTexture = camRT;
        rect = new Rect(0, 0, textureSize.x, textureSize.y);
    }

    public void RenderText(string text, int _picNr)
    {
        cam.gameObject.SetActive(true);
        // A new RenderTexture and capture rect are made on each call, at textureSize.
        camRT = new RenderTexture((int)textureSize.x, (int)textureSize.y, 24, RenderTextureFormat.ARGB32);
        camRT.antiAliasing = 1;
        cam.targetTexture = camRT;
        rect = new Rect(0, 0, textureSize.x, textureSize.y);
        // The TextMesh is found even when inactive. Localisation adjusts the text through the same
        // textMeshFile before capture.
        textMeshFile.tm = GetComponentInChildren<TextMesh>(true);
        textMeshFile.tm.text = text;
        textMeshFile.tryWithoutLineBreaks = false;
        PerformTextAdjustments();
        picNr = _picNr;
        StartCoroutine(Capture());
    }

    IEnumerator Capture()
    {
        Debug.Log(Time.realtimeSinceStartup + " screenshot taken in LateUpdate");
        screenshot = new Texture2D((int)textureSize.x, (int)textureSize.y, TextureFormat.RGB24, false);
        // Renders once on demand. ReadPixels copies from RenderTexture.active, so the camera's
        // texture is made active for the copy and cleared again afterwards. Apply uploads the
        // pixels.
        cam.Render();
        RenderTexture.active = camRT;
        screenshot.ReadPixels(rect, 0, 0);
        RenderTexture.active = null;
        screenshot.Apply();
        capture = false;
        yield return new WaitForEndOfFrame();
        // Hands the finished texture to the first Game found, using the index given to RenderText.
        FindObjectOfType<Game>().AssignTextToTextureTriple(screenshot, picNr);
        Destroy(gameObject, 0.5f);
    }

    #endregion
    
    private void PerformTextAdjustments()
    {
        Debug.Log("TextToRenderTexture, PerformTextAdjustments");
        FindObjectOfType<Localisation>().AdjustText(ref textMeshFile);
    }
}
