/*
 * Localises the TextMesh on its own object once at Start, by id, through the Localisation on the
 * object tagged LocaObject, then lets that Localisation fit the text into the BoxCollider. Scripts
 * can force a new lookup with ScriptLocalisation, or pass raw text through the same fitting with
 * ScriptInsertText.
 */
using UnityEngine;

[RequireComponent (typeof(MeshRenderer), typeof(TextMesh), typeof(BoxCollider))]
public class LocalizeThis : MonoBehaviour 
{
	public Localisation.LocalisationFilesNeeded locadata;

	private Localisation loca;

    bool alreadyLocalized = false;


	public bool IsLocalizedYet()
	{
		return alreadyLocalized;
	}

	void Start()
	{
		// The tagged object's Localisation must have run its Start before this; otherwise the
		// lookup yields the ID NOT FOUND message.
		loca = GameObject.FindGameObjectWithTag("LocaObject").GetComponent< Localisation >();

        Localize();
	}
	
	void Localize(uint useThisID = 0, int replaceWith = -1)
	{
        // Id 0 means "not localised": such a text keeps its editor text unless a script gives an
        // id. The flag makes automatic localisation happen only once.
        if ((locadata.id == 0 && useThisID == 0) || alreadyLocalized)
        {
            return;
        }
        alreadyLocalized = true;

        if (locadata.tm == null)
        {
            locadata.tm = GetComponent<TextMesh>();

            locadata.mr = GetComponent<MeshRenderer>();

            locadata.bc = GetComponent<BoxCollider>();
            locadata.bc.enabled = false;
        }

        if (loca == null)
        {
            loca = GameObject.FindGameObjectWithTag("LocaObject").GetComponent<Localisation>();
        }
     
        if (useThisID != 0)
        {
            // The current text goes along as txtWas, so a missing id shows it inside the error
            // message; replaceWith is widened to float.
            locadata.tm.text = loca.GetString(useThisID, replaceWith, locadata.tm.text);
        }
        else
        {
            locadata.tm.text = loca.GetString(locadata.id, replaceWith, locadata.tm.text);
        }
        loca.AdjustText(ref locadata);
    }

	public void ScriptLocalisation(uint useThisID = 0, int replaceWith = -1)
	{
		alreadyLocalized = false;
		Localize(useThisID, replaceWith);
	}

	/// <summary>
	/// Skips the id lookup. With an error code, t 'Failed' and errorCode '7' give ' Failed(7)'.
	/// </summary>
	public void ScriptInsertText(string t, bool _tryWithoutLineBreaks = true, string errorCode = "")
	{
		if(locadata.tm == null)
		{
			locadata.tm = GetComponent< TextMesh >();
			locadata.mr = GetComponent< MeshRenderer >();
			locadata.bc = GetComponent< BoxCollider >();
			locadata.bc.enabled = false;
		}	
		if (errorCode != string.Empty)
		{
			locadata.tm.text = " " + t + "(" + errorCode + ")";
		}
		else
		{
			locadata.tm.text = t;
		}
        locadata.tryWithoutLineBreaks = _tryWithoutLineBreaks;

        if (loca == null)
        {
            loca = GameObject.FindGameObjectWithTag("LocaObject").GetComponent<Localisation>();
        }

		loca.AdjustText(ref locadata);
	}
}
