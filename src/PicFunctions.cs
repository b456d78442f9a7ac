/*
 * Saves captured pictures per platform, either to disk or to the device gallery, and keeps a
 * numbered index of saved picture paths in PlayerPrefs through PPS. It also provides pixel helpers
 * that rescale and rotate square webcam images, and a form upload. In the save coroutines, saveAt
 * 0 means the in-game store, 1 the gallery and 2 no save. Each recorded picture takes the next
 * number from latestPicNr and stores its file path and the related path under keys ending in that
 * number. Callers load the counter with SetupCurrentPathNrs before saving and persist it with
 * SaveCurrentPathNrs afterwards. Otherwise numbering starts from the field's default of 0 and the
 * stored count is not updated.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class PicFunctions : MonoBehaviour
{
        /// <summary>
        /// In-memory copy of the saved-picture counter. A value of -1 means nothing is saved;
        /// SavePath increments it before use, so the first picture gets number 0.
        /// </summary>
        private int latestPicNr;

        /// <summary>
        /// The enum values are compared against Game.currentWebcamRotationUsed in Rotate.
        /// </summary>
        public enum PicRotations {bottomLeft, bottom, bottomRight, upsideDown};
        const string SavePrefix = "/Mimic_";
        public const string dateFormatString = "yyyy-MM-dd_H-mm-ss";

        private static string url = "https://uploads.example/gameproto/mymeme/wbcmtx";
        private static string scriptName = "txtUpl.php";

        #region "For IngameGallery"
        /// <summary>
        /// Makes sure the counter key exists, seeding -1 so the count reads 0. It then reports
        /// whether a save location has ever been stored.
        /// </summary>
        public static bool ChoosenWhereToSave() {
            if (!PPS.HasKeyPlain(PPS.IngameGalleryPicsSavedNr)) {
                PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicsSavedNr, -1);
            }
            return PPS.HasKeyPlain (PPS.WhereToSavePics);
        }

        /// <summary>
        /// On the first call it stores location 0 as the default, so later calls read back the
        /// stored value.
        /// </summary>
        public static int WhereToSave() {
            if (!PPS.HasKeyPlain(PPS.WhereToSavePics)) {
                PPS.SaveValueWithoutPrefix(PPS.WhereToSavePics,0);
            }
            return PPS.GetIntWithoutPrefix(PPS.WhereToSavePics);
        }

        public static void SetSaveToGallery(int val) {
            PPS.SaveValueWithoutPrefix(PPS.WhereToSavePics,val);
        }
        #endregion

        #region "Saving"
        /// <summary>
        /// Writes a PNG into a WebcamShots folder next to the project's Assets folder. For saveAt
        /// 1, when correctPicPath contains the transfer marker, the file only gets a _TRANSFER_
        /// name prefix and no path is recorded. For other saves at 0 or 1, the path is recorded
        /// before the write. For saveAt 2, nothing is recorded and the coroutine stops after
        /// encoding.
        /// </summary>
        public IEnumerator SavePic_Editor(Texture2D textureToSave, string correctPicPath, int saveAt, byte[] bytes = null)
        {
            string picName = GetUniqueNameForPic();

            if (saveAt == 1 && correctPicPath.Contains(PPS.MimicsTransferPhotosString)) {

                picName = "_TRANSFER_" + picName;

            } else if (saveAt != 2) {
               
                SavePath(Application.dataPath + "/../WebcamShots/Mimic_" + picName + ".png", correctPicPath);
            }
            // Bytes supplied by the caller take precedence. Without them the texture is encoded,
            // and with neither the coroutine ends.
            if (bytes == null) {
                if (textureToSave != null) {
                    bytes = textureToSave.EncodeToPNG ();

                } else {
                    yield break;
                }
            }

            // The texture is destroyed here even when the bytes came from the caller, so callers
            // must not use it afterwards.
            Destroy(textureToSave);

            yield return null;

            switch (saveAt) {
                case 0:
                case 1:
                    break;
                case 2:
                    yield break;
            }

            float timeBeforeSave = Time.realtimeSinceStartup;

            if (!Directory.Exists (Application.dataPath + "/../WebcamShots")) {
                Directory.CreateDirectory (Application.dataPath + "/../WebcamShots");
            }
            File.WriteAllBytes(Application.dataPath + "/../WebcamShots/Mimic_" + picName + ".png", bytes);

            Debug.Log("Editor save Pictures at " + Application.dataPath + "/../WebcamShots/Mimic_" + picName + ".png");

            float timeAfterSave = Time.realtimeSinceStartup;
            float timeForSaving = timeAfterSave - timeBeforeSave;
            // Pads each save to at least 0.2 seconds of real time; for example, a write that took
            // 0.05 s waits another 0.15 s.
            if (timeForSaving - 0.2f < 0) {
                yield return new WaitForSeconds (0.2f - timeForSaving);
            }

            yield return null;
        }

        /// <summary>
        /// Destroys the texture and schedules this component's GameObject for destruction 0.5
        /// seconds later.
        /// </summary>
        public IEnumerator SavePicComputer(Texture2D textureToSave, string prefix) {
            byte[] bytes = textureToSave.EncodeToPNG();

            Destroy(textureToSave);
            yield return null;

            bytes = null;

            Destroy(gameObject, 0.5f);

            yield return null;

        }
    
        /// <summary>
        /// Encodes before checking saveAt, so textureToSave must be non-null even for saveAt 2. For
        /// 0 or 1, the hosting page is told to navigate to a data URI that carries the base64 PNG.
        /// No path is recorded.
        /// </summary>
        public IEnumerator SavePic_Webplayer(Texture2D textureToSave, string correctPicPath, int saveAt, byte[] bytes = null)
        {
            var base64Png = System.Convert.ToBase64String(textureToSave.EncodeToPNG());

            Destroy(textureToSave);

            switch (saveAt) {
                case 0:
                case 1:
                    break;
                case 2:
                    yield break;
            }
    
            Application.ExternalEval("document.location.href='data:image/octet-stream;base64," + base64Png + "'");
            yield return null;
        }

        /// <summary>
        /// Encodes a JPEG at default quality and writes it next to the data folder. A transfer save
        /// gets the _TRANSFER_ prefix and no recorded path; every other save records the path after
        /// the file is written.
        /// </summary>
        public IEnumerator SavePic_Standalone(Texture2D textureToSave, string correctPicPath, int saveAt, byte[] bytes = null) {
        
            if (textureToSave != null) {
                bytes = textureToSave.EncodeToJPG();
            } else {
                yield break;
            }
            Destroy(textureToSave);

            switch (saveAt) {
                case 0:
                case 1:
                    break;
                case 2:
                    yield break;
            }

        
            yield return null;
            // The name is built after a frame yield, using the counter value at that moment.
            string picName = GetUniqueNameForPic();

            if (saveAt == 1 && correctPicPath.Contains(PPS.MimicsTransferPhotosString)) {

                picName = "_TRANSFER_" + picName;
        
                File.WriteAllBytes(Application.dataPath + "/../Mimic_" + picName + ".jpeg", bytes);

            } else {

                File.WriteAllBytes(Application.dataPath + "/../Mimic_" + picName + ".jpeg", bytes);
                yield return null;

                SavePath(Application.dataPath + "/../Mimic_" + picName + ".jpeg",correctPicPath);
                yield return null;

            }


            bytes = null;
        }
        public IEnumerator SavePic_Android(Texture2D textureToSave, string correctPicPath, int saveAt, byte[] bytes = null)
        {
            switch (saveAt) {

                // Records the path, then writes a quality-40 JPEG into persistentDataPath using
                // the same generated name.
                case 0: // ingame
                    string picName = GetUniqueNameForPic();

                    string dataPath = Application.persistentDataPath;
                    Debug.Log ("SavePic_Android at " + dataPath);

                    SavePath(dataPath + SavePrefix + picName + ".jpeg",correctPicPath);

                    if (bytes == null) {
                        if (textureToSave != null) {
                            bytes = textureToSave.EncodeToJPG(40);
                        } else {
                            yield break;
                        }
                    }

                    Destroy(textureToSave);

                    float timeBeforeSave = Time.realtimeSinceStartup;

                    File.WriteAllBytes(dataPath + SavePrefix + picName + ".jpeg", bytes);
                    bytes = null;

                    float timeAfterSave = Time.realtimeSinceStartup;
                    float timeForSaving = timeAfterSave - timeBeforeSave;
                    if (timeForSaving - 0.2f < 0) {
                        yield return new WaitForSeconds (0.2f - timeForSaving);
                    }

                    break;

                case 1: // gallery
                    Debug.Log("SaveImageToDeviceGallery on Android ");

                    // Gallery saving is delegated to SaveToGalleryScript and waited for; the
                    // texture is destroyed only after that finishes.
                    yield return StartCoroutine(SaveImageToDeviceGallery(textureToSave, bytes));
                    Destroy(textureToSave);
                    break;

                case 2: // dont save
                    yield break;
                default:
                    break;

            }
        }
    
        /// <summary>
        /// Writes a quality-40 JPEG into the user's personal folder, named with a random number
        /// from 0 to 9999. File.WriteAllBytes overwrites, so a repeated number replaces the earlier
        /// file. Nothing is added to the gallery index.
        /// </summary>
        public static void SecretOption_SaveToDevice(Texture2D textureToSave)
        {
            string picName = "SecretOptions_SaveToDevice_" + UnityEngine.Random.Range(0, 10000);
            string dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            byte[] bytes = textureToSave.EncodeToJPG(40);
            Destroy(textureToSave);
            File.WriteAllBytes(dataPath + SavePrefix + picName + ".jpeg", bytes);
            bytes = null;
        }
        #endregion
    
        /// <summary>
        /// Looks up the decrypted path stored under the prefix plus nr. The cipher key is that
        /// whole string, so the digit count of nr changes the shift; this matches because SavePath
        /// builds the same key. A missing file yields an empty array rather than an exception.
        /// </summary>
        public static byte[] GetGalleryPic (int nr) {
            string path = PPS.GetStringWithOutPrefix (PPS.IngameGalleryPicPath + nr);
            Debug.Log ("GetGalleryPic path for PlayerPref (" + PPS.IngameGalleryPicPath + nr + ") is " + path);
            if (File.Exists (path)) {
                return File.ReadAllBytes(path);
            } else {
                return new byte[0];
            }
        }

        /// <summary>
        /// Unlike the numbered overload, this reads the given path directly and lets
        /// File.ReadAllBytes throw if the file does not exist.
        /// </summary>
        public static byte[] GetGalleryPic (string existentPath) {
            return File.ReadAllBytes(existentPath);
        }

        /// <summary>
        /// Deletes the file, then the key holding its path. The counter is not lowered, so
        /// GetSavedPicturesCount still includes this number, and GetGalleryPic returns an empty
        /// array for it.
        /// </summary>
        public static void DeletePic_Android (int nr) {
            File.Delete (PPS.GetStringWithOutPrefix (PPS.IngameGalleryPicPath + nr));
            PPS.DeleteKeyPlain (PPS.IngameGalleryPicPath + nr);
        }

        /* PHOTO FUNC */
        #region PhotoFunc
        public static void PrintPic(Texture2D tex) {
            // The date plus a random 1000 to 9998 suffix makes it unlikely that repeated prints
            // overwrite each other. The file lands in the process's working directory.
            string dateTimeString = System.DateTime.Now.ToString(dateFormatString) + "_" + UnityEngine.Random.Range(1000, 9999);
            string filename = "Webcam_" + dateTimeString + ".jpeg";
            File.WriteAllBytes(filename, tex.EncodeToJPG());

            // Passes the file to mspaint with its /p switch, which prints it; this requires that
            // program to be available, as on Windows.
            System.Diagnostics.Process.Start("mspaint.exe", filename+" /p");
        }

    public static void SaveAndPrintPic(byte[] bytes) {
    }
#endregion

    #region Some public methods
    /// <summary>
    /// Must run before any save that calls SavePath, so numbering continues from the stored count.
    /// </summary>
    public void SetupCurrentPathNrs() {
        latestPicNr = PPS.GetIntWithoutPrefix(PPS.IngameGalleryPicsSavedNr);
    }

    /// <summary>
    /// Persists the counter after a batch of saves. Without this call, the next SetupCurrentPathNrs
    /// reloads the old value and new saves reuse the same numbers.
    /// </summary>
    public void SaveCurrentPathNrs() {
        PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicsSavedNr, latestPicNr);
        Debug.Log("Finished Saving Pictures, now SaveCurrentPathNrs");
    }

    /// <summary>
    /// Increments first, so with a counter of 4 both paths go under number 5. Each path is
    /// encrypted with its own prefixed key. The counter stays in memory only until
    /// SaveCurrentPathNrs runs.
    /// </summary>
    void SavePath(string path, string mimicedPicPath) {
        latestPicNr++;
        PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicPath + latestPicNr, path);
        PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicPath + latestPicNr, mimicedPicPath); 
    }

    #region PrivateMethodsForGallery
    void DeleteIngameGalleryPic(int nr) {
    }
    #endregion

    #endregion

    #region "Rescale and rotate"
    /// <summary>
    /// Performs a nearest-neighbour resize to a newSize by newSize square. The step ratio comes
    /// from the width alone and rows are addressed by the old width, so the source is treated as
    /// square. For example, going from 512 wide to 128 gives a ratio of 4, and target pixel (x 3, y
    /// 2) copies source index 8*512 + 12 = 4108.
    /// </summary>
    public static void Rescale(ref Texture2D tex, int newSize) {
		Color[] oldPic = tex.GetPixels ();
		Color[] newPic = new Color[(newSize) * (newSize)];

		float ratio = tex.width / (float)newSize;
		int oldW = tex.width;

		for (int y = 0; y < newSize; y++) {
			int settingY = (int)(ratio * y) * oldW;
			int placingY = y * (newSize);

			for (var x = 0; x < newSize; x++) {
				newPic [placingY + x] = oldPic [(int)(settingY + ratio * x)];
			}
		}

		// Resize replaces the pixel storage, so the new pixels are set afterwards, and Apply
		// uploads them to the GPU.
		tex.Resize (newSize, newSize);
		tex.SetPixels (newPic);
		tex.Apply ();
	}

    /// <summary>
    /// Reuses an existing SaveToGalleryScript on this GameObject or adds one. With neither bytes
    /// nor a texture, it does nothing further.
    /// </summary>
    IEnumerator SaveImageToDeviceGallery (Texture2D textureToSave, byte[] bytes)
    {
        var script = this.gameObject.GetComponent<SaveToGalleryScript>();
        if (script == null)
        {
        script = this.gameObject.AddComponent<SaveToGalleryScript>();
        }

        if (bytes == null && (textureToSave == null)) {
            yield break;
        }

        script.Init (ref textureToSave, ref bytes);
        yield return StartCoroutine (script.Save ());
    }

    /// <summary>
    /// Reorders a square, row-major pixel list of size by size according to
    /// Game.currentWebcamRotationUsed, then mirrors each row unless webcamFlipped is set. The
    /// bottom case uses res[y*size+x] = color[size*x + size-y-1]; for size 2 this takes indexes 1,
    /// 3, 0, 2. The bottomRight case reverses the whole list, so the first entry comes from index
    /// size*size-1.
    /// </summary>
    public static void Rotate(ref List<Color32> color, int size, bool webcamFlipped = false) {
        List<Color32> res = new List<Color32>();
        switch (Game.currentWebcamRotationUsed) {
            case (int)PicRotations.bottomLeft:
			res.AddRange(color);
                 break;

            case (int)PicRotations.bottom:
			for (int y = 0; y < size; y++) {
				for (int x = 0; x < size; x++) { /*flip right */
					res.Add(color [size * x + (size - y - 1)]);
                    }
                }
                 break;

            case (int)PicRotations.bottomRight:
			for (int y = 0; y < size; y++) {
                    for (int x = 0; x < size; x++) {
				res.Add(color [size * (size - y) - (x + 1)]);
                    }
                }
                 break;

            // Takes color[size*(size-x-1)+y]; for size 2 the order is 2, 0, 3, 1.
            case (int)PicRotations.upsideDown:
			for (int y = 0; y < size; y++) {
                    for (int x = 0; x < size; x++) {
				res.Add(color [size * (size - x - 1) + y]);
                    }
                }
                 break;
            }

            Debug.Log("*** ROTATED ***");

        // The bottom rotation always skips the mirror step, whatever argument was passed.
        if (Game.currentWebcamRotationUsed == (int)PicRotations.bottom) {
				webcamFlipped = true;
			}

            //NOT FLIPPED
            if (!webcamFlipped) {
			// Writes back into the caller's list in place, reversing each row: res index x+size*y
			// lands at size-x-1+size*y. This means color must already hold size*size entries.
			for (int y = 0; y < size; y++) {
				for (int x = 0; x < size; x++) {
					color [size - x - 1 + size * y] = res [x + size * y];
                    }
                }
            Debug.Log("*** MIRRORED ***");
            } else {
                // In the flipped case, the caller's reference is replaced with the new list.
                color = res;
            }
        }

    #endregion

    #region "Non asset-bundled Webplayer/Standalone method: Upload to server"

    /// <summary>
    /// Because the method is static, it creates a GameObject that survives scene loads and gives it
    /// a fresh PicFunctions just to host the upload coroutine. The JPEG, at quality 50, goes into
    /// the form field named file with a timestamped file name.
    /// </summary>
    public static void DoUpload(Texture2D tex) {
        int quality = 50; 
        var textureBytes = tex.EncodeToJPG(quality);
        WWWForm form = new WWWForm();
        string dateTimeString = System.DateTime.Now.ToString(dateFormatString);
        form.AddBinaryData("file", textureBytes, "Webshot" + dateTimeString + ".jpeg", "image/jpeg");

        GameObject instanceHolder = new GameObject();
        DontDestroyOnLoad(instanceHolder);
        MonoBehaviour runningInstance = instanceHolder.AddComponent<PicFunctions>();
        runningInstance.StartCoroutine(YieldUpload(form, instanceHolder));
    }

    /// <summary>
    /// Waits until the request finishes, whatever its result, then destroys the host object; the
    /// response is not read.
    /// </summary>
    static IEnumerator YieldUpload(WWWForm form, GameObject instanceHolder) {
        WWW www = new WWW(url + "/" + scriptName, form);
        yield return www;
        Destroy(instanceHolder);
    }
       #endregion

    #region "Privates"
    /// <summary>
    /// Combines the time to the second, a random number from 1000 to 9998 and the counter. The
    /// random part separates names created within the same second.
    /// </summary>
    string GetUniqueNameForPic() {
        return System.DateTime.Now.ToString(PicFunctions.dateFormatString) + "_" + UnityEngine.Random.Range(1000, 9999) + "_" + latestPicNr;
    }
        #endregion

    #region "Static Helper Methods"
    /// <summary>
    /// Returns the counter plus one: the stored -1 for none gives 0, and a counter of 4 means 5
    /// pictures. A missing key also reads as -1, so it gives 0 as well.
    /// </summary>
    public static int GetSavedPicturesCount() {
            return PPS.GetIntWithoutPrefix(PPS.IngameGalleryPicsSavedNr) + 1; // because its starting with 0
        }
    #endregion

    #region "Video Capturing"
    public static void StartRecordingVideo (Material webcamMat) {
    }

    public static void StopRecordingVideo () {
    }
        #endregion
}
