/// <summary>
/// One set of three pictures (a "triple") as FrontendTriples holds it. Each picture has its own
/// difficulty; themes, chance and pack are shared by the set. SessionClass filters the sets by
/// these values, so each enum must stay its own type.
/// </summary>
[System.Serializable]
public class CategoryClass
{
	public int udid;
	public PicClass[] pics = new PicClass[3];
	public Difficulty[] difficulty = new Difficulty[3];
	public ThemeEnum[] theme = new ThemeEnum[0];
	public ChanceModifier chanceModi;
	public TriplePack triplePack;

	public enum Difficulty { easy, medium, hard };
	public enum ThemeEnum { standard, particular, special, verySpecial, themed };
	public enum ChanceModifier { normal, rare, veryRare };
	public enum TriplePack { release, version14_cats };

	public CategoryClass()
	{
	}

	public CategoryClass(int udid)
	{
		this.udid = udid;
	}
}
