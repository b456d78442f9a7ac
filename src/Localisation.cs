/*
 * Loads a semicolon-separated text table from a TextAsset into one record per row, chooses a
 * display language from the system language and the current culture, and answers id lookups in
 * that language. Start runs GetCSVGrid, which splits the table with SplitCsvGrid and passes it to
 * CreateLanguages. That method fills allTexts and the id list, frees the grid and sets
 * detectedLanguage, and GetLocaText reads all three. AdjustText works on its own: it shrinks or
 * wraps a TextMesh's text until its renderer fits the world bounds of its BoxCollider.
 */
using System.Globalization;
using UnityEngine;
using System;
using System.Collections.Generic;

public class Localisation : MonoBehaviour
{
	public const char lineSeparator = '\n';
	public const char cellSeparator = ';';

    const bool lokaIsOn = true;

	public TextAsset	csvFile;
	/// <summary>
	/// Raw cells as [column, row], filled by SplitCsvGrid and set to null once CreateLanguages has
	/// copied what it needs.
	/// </summary>
	private string[,]	csvGrid;
	/// <summary>
	/// A Game.LANGUAGE value stored as int, chosen in CreateLanguages and used by GetLocaText to
	/// pick a field.
	/// </summary>
	private int			detectedLanguage;

	/// <summary>
	/// Indexed by CSV row number; row 0 (the header) and rows without an id stay null.
	/// </summary>
	private DifferentLanguages[]	allTexts;
	/// <summary>
	/// Each list position is a CSV row and each value is that row's id, with -1 for the header and
	/// for rows lacking an id. GetLocaText turns an id into a row with IndexOf, so for a duplicate
	/// id the first row wins.
	/// </summary>
	private List<int> allTextIdToStructNr = new List<int>();

	[System.Serializable]
	public class LocalisationFilesNeeded
	{
		public uint id = 0;
		[HideInInspector]public TextMesh 		tm;
		[HideInInspector]public MeshRenderer	mr;
		[HideInInspector]public BoxCollider 	bc;
		[HideInInspector]public float replaceForNr;

		/// <summary>
		/// Read by AdjustText: when true it first tries to fit the text on one line by shrinking
		/// the font, before any wrapping.
		/// </summary>
		public bool tryWithoutLineBreaks = true;

		LocalisationFilesNeeded()
		{
			replaceForNr = -1f;
		}
	}

	public class DifferentLanguages
	{
		public string english = string.Empty;
		public string german = string.Empty;
		public string spanish = string.Empty;
		public string italian = string.Empty;
		public string france = string.Empty;
		public string russian = string.Empty;
		public string portuguese = string.Empty;
		public string turkish = string.Empty;
		public string chinese = string.Empty;
		public string chineseSimplified = string.Empty;
		public string japanese = string.Empty;
		public string korean = string.Empty;
		public string saSpanish = string.Empty;//SASpanish
		public string saPortuguese = string.Empty;
	}


	/// <summary>
	/// Each instance, on Awake, destroys the whole GameObject of every other Localisation it finds,
	/// together with anything else on those objects.
	/// </summary>
	void Awake()
	{
		if(FindObjectsOfType<Localisation>().Length > 1)
		{
			foreach(Localisation loc in FindObjectsOfType<Localisation>())
			{
				if(loc != this)
				{
					Destroy(loc.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Persisting the object keeps the loaded texts across scene loads. Until this Start has run
	/// the id list is empty, so every lookup returns the ID NOT FOUND message.
	/// </summary>
	void Start()
	{
		DontDestroyOnLoad(this.gameObject);
		GetCSVGrid();
	}

	/// <summary>
	/// The uint id is cast to int before lookup; txtWas is the caller's current text, which is
	/// returned inside or instead of the error messages.
	/// </summary>
	public string GetString(uint textId, float replaceWithNr = -1, string txtWas = "")
	{
		return GetLocaText((int)textId, replaceWithNr, txtWas);
	}

	/// <summary>
	/// Resolves the id to a row, picks that row's field for detectedLanguage and, when nr is not
	/// -1, replaces every # with nr. For example, a text 'Level #' with nr 3 gives 'Level 3'. nr is
	/// formatted with float.ToString in the current culture, so 2.5 may appear with a comma.
	/// </summary>
	string GetLocaText(int id, float nr = -1, string  txtWas = "")
	{
		string txt = string.Empty;
		int row = allTextIdToStructNr.IndexOf(id);
		if(row == -1)
		{
			Debug.LogWarning("allTextIdToStructNr of id " + id + " not found!");
			return "ID NOT FOUND (" + txtWas + ")";
		}
		else{
			id = row;
		}


        // Reached if the row lies outside allTexts. txtWas 't' and an empty txtWas get fixed
        // messages; any other txtWas is returned unchanged.
        if (allTexts == null || allTexts.Length <= id)
		{
			Debug.LogWarning("LOKA ID NOT GIVEN (" + id + ")");
			if(txtWas == "t")
                return "LOKA ID NOT GIVEN, SORRY FOR THAT!";
			else if(txtWas == string.Empty)
				return "NOPE!";
			else
				return txtWas;
		}

		// An id of -1 maps to row 0, the header, whose entry is never created, so such a lookup
		// ends here.
		if(allTexts[id] == null)
		{
			Debug.Log("EMPTY ELEMENT IN LOKA");
			return "O.O";
		}

		// An unlisted language value leaves txt empty, so string.Empty is returned. The Russian,
		// Chinese, Japanese and Korean fields are never filled by CreateLanguages, and
		// detectedLanguage is remapped away from those languages there.
		switch(detectedLanguage)
		{
		case (int)Game.LANGUAGE.ENGLISH:
			txt = allTexts[id].english;
			break;
		case (int)Game.LANGUAGE.GERMAN:
			txt = allTexts[id].german;
			break;
		case (int)Game.LANGUAGE.SPANISH:
			txt = allTexts[id].spanish;
			break;
		case (int)Game.LANGUAGE.ITALIAN:
			txt = allTexts[id].italian;
			break;
		case (int)Game.LANGUAGE.FRANCE:
			txt = allTexts[id].france;
			break;
		case (int)Game.LANGUAGE.RUSSIAN:
			txt = allTexts[id].russian;
			break;
		case (int)Game.LANGUAGE.PORTUGUESE:
			txt = allTexts[id].portuguese;
			break;
		case (int)Game.LANGUAGE.TURKISH:
			txt = allTexts[id].turkish;
			break;
		case (int)Game.LANGUAGE.CHINESE_SIMPLIFIED:
			txt = allTexts[id].chineseSimplified;
			break;
		case (int)Game.LANGUAGE.CHINESE:
			txt = allTexts[id].chinese;
			break;
		case (int)Game.LANGUAGE.JAPANESE:
			txt = allTexts[id].japanese;
			break;
		case (int)Game.LANGUAGE.KOREAN:
			txt = allTexts[id].korean;
			break;
		case (int)Game.LANGUAGE.SPANISHSA:
			txt = allTexts[id].saSpanish;
			break;
		case (int)Game.LANGUAGE.PORTUGUESESA:
			txt = allTexts[id].saPortuguese;
			break;
		}

		if(nr != -1 && txt.Contains("#"))
		{
			txt = txt.Replace("#", nr.ToString());
		}

		return txt;
	}


	/// <summary>
	/// Must run before any lookup. csvFile has to be assigned, and CreateLanguages clears it, so a
	/// second call needs a new asset.
	/// </summary>
	void GetCSVGrid()
	{
		csvGrid = SplitCsvGrid(csvFile.text);
		Debug.Log("size = " + (1 + csvGrid.GetUpperBound(0)) + "," + 
		      (1 + csvGrid.GetUpperBound(1)));
		CreateLanguages();
	}


	/// <summary>
	/// Splits on '\n' into rows and ';' into cells, with no quoting, so a ';' inside a text starts
	/// a new cell. The column count comes from the first line: 'id;en;de' gives width 2 and three
	/// columns, and shorter rows are padded with empty strings. A trailing newline adds a last
	/// empty line whose id cell is empty.
	/// </summary>
	string[,] SplitCsvGrid(string csvText)
	{
		//[Nr][Language]
		string[] lines = csvText.Split(lineSeparator);
		int width = lines[0].Split(cellSeparator).Length - 1;

		// One extra row is allocated beyond the line count, so GetUpperBound(1) equals
		// lines.Length. Cells missing in short rows are empty.
		string[,] outputGrid = new string[width + 1, lines.Length+1];
		for (int y = 0; y < lines.Length; y++) {
			string[] row_stings = lines[y].Split(cellSeparator);
			for (int x = 0; x < row_stings.Length; x++) {
				outputGrid [x, y] = row_stings [x];
			}
			for (int x = row_stings.Length; x <= width; x++) {
				outputGrid [x, y] = string.Empty;
			}
		}

		return outputGrid;
	}

	/// <summary>
	/// Turns rows 1 to lines.Length-1 into records, so the first line must have at least 15 cells,
	/// because columns up to 14 are read. Columns 1 to 5 feed English to French, 7 and 8 feed
	/// Portuguese and Turkish, and 13 and 14 feed the South American variants; columns 6 and 9 to
	/// 12 are not read. A non-numeric id cell makes int.Parse throw.
	/// </summary>
	void CreateLanguages()
	{
		// Equals lines.Length because of the extra row allocated in SplitCsvGrid, so the loop
		// covers every text line and allTexts[i] always stays in range.
		int count = csvGrid.GetUpperBound(1);
		allTexts = new DifferentLanguages[count];
		// Placeholder for the header row, so list positions match row numbers.
		allTextIdToStructNr.Add(-1);

		for(int i = 1; i < count; i++)
		{
			// Rows with an empty id cell, and a trailing empty line, get a -1 placeholder, so every
			// id's list position stays its row number in allTexts.
			if(csvGrid[0, i] == string.Empty || csvGrid[0, i] == null){ allTextIdToStructNr.Add(-1); continue; }
			allTextIdToStructNr.Add(int.Parse(csvGrid[0,i]));
			allTexts[i] = new DifferentLanguages();
			allTexts[i].english = csvGrid[1,i];
			allTexts[i].german = csvGrid[2,i];
			allTexts[i].spanish = csvGrid[3,i];
			allTexts[i].italian = csvGrid[4,i];
			allTexts[i].france = csvGrid[5,i];
			allTexts[i].portuguese = csvGrid[7,i];
			allTexts[i].turkish = csvGrid[8,i];
			allTexts[i].saSpanish = csvGrid[13,i];
			allTexts[i].saPortuguese = csvGrid[14,i];
		}


		//clear it
		csvGrid = null;
		csvFile = null;


		// System languages without a column, Unknown, and any other enum value all fall back to
		// English.
		switch(Application.systemLanguage)
		{
		case SystemLanguage.English:
			detectedLanguage = (int)Game.LANGUAGE.ENGLISH;
			break;
		case SystemLanguage.German:
			detectedLanguage = (int)Game.LANGUAGE.GERMAN;
			break;
		case SystemLanguage.Spanish:
			detectedLanguage = (int)Game.LANGUAGE.SPANISH;
			break;
		case SystemLanguage.Italian:
			detectedLanguage = (int)Game.LANGUAGE.ITALIAN;
			break;
		case SystemLanguage.French:
			detectedLanguage = (int)Game.LANGUAGE.FRANCE;
			break;
		case SystemLanguage.Russian:
			detectedLanguage = (int)Game.LANGUAGE.RUSSIAN;
			break;
		case SystemLanguage.Portuguese:
			detectedLanguage = (int)Game.LANGUAGE.PORTUGUESE;
			break;
		case SystemLanguage.Turkish:
			detectedLanguage = (int)Game.LANGUAGE.TURKISH;
			break;
		case SystemLanguage.ChineseSimplified:
			detectedLanguage = (int)Game.LANGUAGE.CHINESE_SIMPLIFIED;
			break;
		case SystemLanguage.Chinese:
			detectedLanguage = (int)Game.LANGUAGE.CHINESE;
			break;
		case SystemLanguage.Japanese:
			detectedLanguage = (int)Game.LANGUAGE.JAPANESE;
			break;
		case SystemLanguage.Korean:
			detectedLanguage = (int)Game.LANGUAGE.KOREAN;
			break;

		case SystemLanguage.Afrikaans:
		case SystemLanguage.Arabic:
		case SystemLanguage.Basque:
		case SystemLanguage.Belarusian:
		case SystemLanguage.Bulgarian:
		case SystemLanguage.Catalan:
		case SystemLanguage.Czech:
		case SystemLanguage.Danish:
		case SystemLanguage.Dutch:
		case SystemLanguage.Estonian:
		case SystemLanguage.Faroese:
		case SystemLanguage.Finnish:
		case SystemLanguage.Greek:
		case SystemLanguage.Hebrew:
		case SystemLanguage.Hungarian:
		case SystemLanguage.Icelandic:
		case SystemLanguage.Indonesian:
		case SystemLanguage.Latvian:
		case SystemLanguage.Lithuanian:
		case SystemLanguage.Norwegian:
		case SystemLanguage.Polish:
		case SystemLanguage.Romanian:
		case SystemLanguage.SerboCroatian:
		case SystemLanguage.Slovak:
		case SystemLanguage.Slovenian:
		case SystemLanguage.Swedish:
		case SystemLanguage.Thai:
		case SystemLanguage.Ukrainian:
		case SystemLanguage.Vietnamese:
			Debug.Log("Language " + Application.systemLanguage.ToString() + " not localized");
			detectedLanguage = (int)Game.LANGUAGE.ENGLISH;
			break;
			
		case SystemLanguage.Unknown:
			Debug.Log("Unknown language");
			detectedLanguage = (int)Game.LANGUAGE.ENGLISH;
			break;
		default:
			Debug.Log("Language not implemented in Unity");
			detectedLanguage = (int)Game.LANGUAGE.ENGLISH;
			break;
		}

		// Spanish or Portuguese outside the Spain or Portugal cultures becomes the South American
		// variant: a Spanish system language with a Mexican Spanish culture yields SPANISHSA.
		detectedLanguage = DetectCulturalLanguage(detectedLanguage);

        //IS THE RIGHT LANGUAGE TO USE:
        switch (detectedLanguage)
		{
			// These languages have no filled text fields, so they are shown in English.
			case (int)Game.LANGUAGE.RUSSIAN:
			case (int)Game.LANGUAGE.CHINESE_SIMPLIFIED:
			case (int)Game.LANGUAGE.CHINESE:
		    case (int)Game.LANGUAGE.JAPANESE:
		    case (int)Game.LANGUAGE.KOREAN:
		        detectedLanguage = (int)Game.LANGUAGE.ENGLISH;
		        break;
		}

		Debug.Log("detectedLanguage = " + detectedLanguage);

	}

	/// <summary>
	/// Checks only the LCID of the current .NET culture, not the system language. The neutral
	/// culture and the Spain or Portugal cultures keep the European variant.
	/// </summary>
	static int DetectCulturalLanguage(int currentLang)
	{
		bool isSpanishSpainCulture = false;
		bool isPortuguesePortugalCulture = false;

		switch(CultureInfo.CurrentCulture.LCID)
		{
		case 10:	//spanish
		case 1034:	//spanish spain, traditional sort
		case 3082:	//spanish spain, modern sort
			isSpanishSpainCulture = true;
			break;
		case 22:	//portuguese
		case 2070:	//portugal
			isPortuguesePortugalCulture = true;
			break;
		}

		if(currentLang == (int)Game.LANGUAGE.SPANISH && !isSpanishSpainCulture)
		{
			currentLang = (int)Game.LANGUAGE.SPANISHSA;
			Debug.Log("detected SA Spanish");
		}
		else if(currentLang == (int)Game.LANGUAGE.PORTUGUESE && !isPortuguesePortugalCulture)
		{
			currentLang = (int)Game.LANGUAGE.PORTUGUESESA;
			Debug.Log("detected SA Portuguese");
		}
		return currentLang;
	}

	/// <summary>
	/// Fits locaFiles.tm's text inside the world bounds of its BoxCollider by measuring the
	/// MeshRenderer's bounds; the collider is enabled while measuring and disabled again on every
	/// path except the empty-text one. With tryWithoutLineBreaks it first lowers the font up to
	/// maxTries times to fit a single line. If that fails, the font is restored and the text is
	/// then either wrapped at spaces, when the box is more than twice the line height, or only
	/// shrunk by up to 20 more steps.
	/// </summary>
	public void AdjustText(ref LocalisationFilesNeeded locaFiles)
	{
		locaFiles.mr = locaFiles.tm.GetComponent< MeshRenderer >();
		locaFiles.bc = locaFiles.tm.GetComponent< BoxCollider >();
		locaFiles.bc.enabled = true;

		string loka = locaFiles.tm.text;
		// Empty text or a single space is replaced by a visible marker, and nothing is fitted.
		if(loka == null || loka == string.Empty || loka == " ")
		{
			Debug.LogWarning("AdjustText ERROR, we received an empty string from the Localisation to adjust!");
			loka = "HOPPLA";
			locaFiles.tm.text = loka;
			return;
		}

		// A zero-width collider is sized to the inverse of the local scale on x and y, which makes
		// it about one world unit each way when the parents are unscaled.
		if(locaFiles.bc.size.x == 0)
		{
			Debug.LogWarning("!!!!LOKA WARNING!!!! BoxCollider Size is zero!");
			Vector3 lscale = locaFiles.mr.gameObject.GetComponent< Transform >().localScale;
			locaFiles.bc.size = new Vector3(1/lscale.x, 1/lscale.y, 1);
		}

		bool inSpace = false;
		// Caps on passes through the wrapping loop (50) and the later shrink loops (20), so a text
		// that never fits still ends.
		int extinguisher = 50;
		int extinguisher2 = 0;
		int currCount = 0;
		int allChars = loka.Length;
		int tries = 0;
		int maxTries = 4;
		// Font-size decrement per try, a twentieth of the font size rounded: fontSize 100 gives
		// 100/100/4*20 = 5, so four tries remove 20. At fontSize 10 or less this rounds to 0.
		int steps = Mathf.RoundToInt(locaFiles.tm.fontSize / 100f / maxTries * 20);

		bool objectWasDisabled = false;
		bool objectWasEnabled = true;
		Transform texTransform = null;
		// An inactive renderer has no valid bounds to measure, so the object is detached from its
		// parent and activated here. Its parent and own active flag are put back before each later
		// return.
		if(!locaFiles.mr.gameObject.activeInHierarchy)
		{
			objectWasDisabled = true;
			objectWasEnabled = locaFiles.mr.gameObject.activeSelf;
			texTransform = locaFiles.mr.transform.parent;
			locaFiles.mr.transform.parent = null;
			locaFiles.mr.gameObject.SetActive(true);
		}

		// World-space size of the box; all fitting below compares renderer bounds against these
		// two values.
		float bcx = locaFiles.bc.bounds.size.x;
		float bcy = locaFiles.bc.bounds.size.y;
		// Makes sure the font texture holds the glyphs of this text before sizes are read.
		locaFiles.tm.font.RequestCharactersInTexture(loka);

		//fit line without line breaks:
		if(locaFiles.tryWithoutLineBreaks)
		{
			if(locaFiles.mr.bounds.size.x < bcx)
			{
				//aha, it is ok!
				if(objectWasDisabled)
				{
					objectWasDisabled = true;
					locaFiles.mr.transform.parent = texTransform;
					locaFiles.mr.gameObject.SetActive(objectWasEnabled);
				}
				locaFiles.bc.enabled = false;
				return;
			}
			else
			{
				//scale it!
				bool lineIsOk = false;
				bool fontIsSmallEnough = false;
				// Each pass re-reads the renderer width after a decrement, and the loop ends when
				// the width is no longer above the box or after maxTries decrements.
				while(!lineIsOk && !fontIsSmallEnough)
				{
					if(locaFiles.mr.bounds.size.x > bcx)
					{
						if(tries < maxTries)
						{
							locaFiles.tm.fontSize -= steps;
							tries++;
						}
						else
						{
							fontIsSmallEnough = true;
						}
					}
					else
					{
						lineIsOk = true;
					}
				}
				if(lineIsOk)
				{
					if(objectWasDisabled)
					{
						objectWasDisabled = true;
						locaFiles.mr.transform.parent = texTransform;
						locaFiles.mr.gameObject.SetActive(objectWasEnabled);
					}
					locaFiles.bc.enabled = false;
					return;
				}
				else
				{
					//we couldn't scale down enough, so it doesn't seem to be possible to fit without line breaks.
					locaFiles.tm.fontSize += steps*maxTries;
					// The font was lowered exactly maxTries times, so the line above restored it.
					// tries is reset so the wrapping code gets its own shrink attempts.
					tries = 0;
				}
			}
		}

		// Wrapping is chosen only when the box is more than twice as tall as the current text;
		// otherwise the text is only shrunk.
		if(locaFiles.mr.bounds.size.y*2 < bcy)
		{
			// The text is rebuilt in tm.text one character at a time from loka, the untouched
			// copy.
			locaFiles.tm.text = string.Empty;
			//try to use more space than only one line, but scale down to 50% in Y
			while(!inSpace  && extinguisher2 < extinguisher)
			{
				//ignore first spaces
				if(loka[currCount] == ' ')
				{
					// Drops one space at the start of the text, or right after a newline already
					// present in loka.
					if(currCount == 0 || loka[currCount-1] == '\n')
					{
						currCount++;
					}
				}

				// Appends characters until the rendered width reaches the box width or loka is
				// used up; with several lines the width is that of the widest line.
				while(currCount < allChars && locaFiles.mr.bounds.size.x < bcx)
				{
					locaFiles.tm.text += loka[currCount];
					currCount++;
				}

				//jump out, if we are done, last word wasn't too long.
				if(currCount == allChars)
				{
					inSpace = true;
				}
				else
				{
					// Breaks at the last space of the built text, so the word that overflowed
					// moves to the new line together with the characters added after it. If there
					// is no space, the font is lowered up to maxTries times. After that, a hyphen
					// and newline go before the last two characters, so 'Extraordinar' becomes
					// 'Extraordin-\nar'.
					int lastSpace = locaFiles.tm.text.LastIndexOf(' ');
					//there was no space last time:
					//either we are waaaay too small
					//indicates, there was one loooong word that is too long to fit into this space.
					if(lastSpace == -1)
					{
						//check: did we try to scale down ones (or two times?) or is it all over?
						if(tries < maxTries)
						{
							//scale down again, try again:
							locaFiles.tm.fontSize -= steps;
							tries++;
						}
						else
						{
							//its time for a break.
							//CASE: your loooong word is too long!!!
							locaFiles.tm.text = locaFiles.tm.text.Insert(locaFiles.tm.text.Length -2, "-" + '\n');
						}
					}
					else
					{
						// Swaps that space for a newline, so the text length stays the same.
						locaFiles.tm.text = locaFiles.tm.text.Remove(lastSpace, 1).Insert(lastSpace, "" + '\n');
					}
				}

				// Counts passes; the loop stops after 50 even if loka has not been fully copied.
				extinguisher2++;
			}
			extinguisher = 20;
			extinguisher2 = 0;
			// Then lowers the font, at most 20 steps, until the wrapped block is no taller than
			// the box.
			while(locaFiles.mr.bounds.size.y > bcy && extinguisher2 < extinguisher)
			{
				locaFiles.tm.fontSize -= steps;
				extinguisher2 ++;
			}
		}
		else
		{
			// Single-line case: lowers the font, at most 20 steps, while the text is wider than
			// the box.
			extinguisher2 = 0;
			extinguisher = 20;
			//these are too long strings for the allowed x sizes:
			while(locaFiles.mr.bounds.size.x > bcx && extinguisher2 < extinguisher)
			{
				locaFiles.tm.fontSize -= steps;
				extinguisher2++;
			}
		}

		// Puts a temporarily activated object back under its parent with its original active flag.
		if(objectWasDisabled)
		{
			objectWasDisabled = true;
			locaFiles.mr.transform.parent = texTransform;
			locaFiles.mr.gameObject.SetActive(objectWasEnabled);
		}
		locaFiles.bc.enabled = false;
	}

	/// <summary>
	/// Replaces the first space with a newline, so 'Hello big world' becomes 'Hello\nbig world'. It
	/// returns false and leaves the text as it is when there is no space or the text starts with
	/// one.
	/// </summary>
	bool MakeLineBreak(ref TextMesh tm, ref MeshRenderer mr, string lokaText)
	{
		int space = tm.text.IndexOf(" ");

		if(space > 0)
		{
			tm.text = tm.text.Remove(space, 1);

			tm.text = tm.text.Insert(space, "\n");

			return true;
		}

		return false;
	}

    /// <summary>
    /// Returns the Game.LANGUAGE values as numbers. It skips the switch in
    /// CreateLanguages that maps Russian, Chinese, Japanese and Korean to English.
    /// </summary>
    public static int LanguageToInt()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                return (int)Game.LANGUAGE.ENGLISH;
            case SystemLanguage.German:
                return (int)Game.LANGUAGE.GERMAN;
            case SystemLanguage.Spanish:
                // Spanish and Portuguese still get the same culture check as in CreateLanguages.
                return DetectCulturalLanguage((int)Game.LANGUAGE.SPANISH);
            case SystemLanguage.Italian:
                return (int)Game.LANGUAGE.ITALIAN;
            case SystemLanguage.French:
                return (int)Game.LANGUAGE.FRANCE;
            case SystemLanguage.Russian:
                return (int)Game.LANGUAGE.RUSSIAN;
            case SystemLanguage.Portuguese:
                return DetectCulturalLanguage((int)Game.LANGUAGE.PORTUGUESE);
            case SystemLanguage.Turkish:
                return (int)Game.LANGUAGE.TURKISH;
            case SystemLanguage.Chinese:
                return (int)Game.LANGUAGE.CHINESE;
            case SystemLanguage.ChineseSimplified:
                return (int)Game.LANGUAGE.CHINESE_SIMPLIFIED;
            case SystemLanguage.Japanese:
                return (int)Game.LANGUAGE.JAPANESE;
            case SystemLanguage.Korean:
                return (int)Game.LANGUAGE.KOREAN;

            // Every other system language, Unknown included, maps to English.
            default:
                return (int)Game.LANGUAGE.ENGLISH;
        }
    }
}
