/// <summary>
/// One picture of a set: either a photo, found by its path inside ZippedJPGs.zip, or a text that
/// is rendered from the localisation id textID.
/// </summary>
[System.Serializable]
public class PicClass
{
	public int udid;
	public string path = string.Empty;
	public bool isText;
	public uint textID;
}
