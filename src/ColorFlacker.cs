using UnityEngine;

/// <summary>
/// While enabled, the material colour of this object's MeshRenderer flickers between its own
/// colour and flackerColor, switching every interval seconds. Disabling puts the own colour back.
/// </summary>
public class ColorFlacker : MonoBehaviour
{
	public Color flackerColor = Color.white;
	public float interval = 0.1f;

	private Material mat;
	private Color ownColor;
	private bool flackerShown;
	private float nextSwitch;

	void Update()
	{
		if (mat == null)
		{
			MeshRenderer mr = GetComponent<MeshRenderer>();
			if (mr == null) { return; }
			mat = mr.material;
			ownColor = mat.color;
		}
		if (Time.time < nextSwitch) { return; }
		flackerShown = !flackerShown;
		mat.color = flackerShown ? flackerColor : ownColor;
		nextSwitch = Time.time + interval;
	}

	void OnDisable()
	{
		if (mat != null)
		{
			mat.color = ownColor;
			flackerShown = false;
		}
	}
}
