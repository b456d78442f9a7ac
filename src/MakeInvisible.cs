/*
 * Hides and shows a set of child renderers and a material by moving material render queues. While
 * shown, LateUpdate rescales and repositions those children each frame to offset the parent's
 * current scale against a reference scale. Awake sets up the parent, the reference scale and the
 * first queues, and ChangeVisiblity switches between states.
 */
using UnityEngine;

public class MakeInvisible : MonoBehaviour
{
	/// <summary>
	/// Lower render queues draw first: when hidden, matToHide draws before the mask material at
	/// 3010, and when shown, after it.
	/// </summary>
	public const int QueueAfterWebshot = 2990;
	public const int QueueAfterRegGeometry = 3020;
	public const int OffsetForMaskObject = 3010;

	public Material matToHide;
	public Material hideMat;
	public MeshRenderer reconnectMatToHideOnChange;
	public MeshRenderer reconnectHideMatOnChange;
	public Transform[] invisibleChilds;
	private Transform parentTr;
	private Vector3 parentScaleWas;
	
	[SerializeField]Vector3[] correctPositions;
	[SerializeField]Vector3[] correctScales;
	bool ensureRightScalingAndPosition = false;

	bool inited = false;

	void Awake()
	{
		Debug.Log("MakeInvisible Awake, inited = " + inited);
		if(inited)return;
		inited = true;

		parentTr = GetComponent< Transform >();

		Game game = FindObjectOfType< Game >();
		if(game != null)
		{
			// Reference scale the children were laid out for. Its x is negated like the scale set
			// in DoScalingStuff, and 640 by 480 is used when no Game exists.
			parentScaleWas = new Vector3(-game.webcamSize, game.webcamSize, 1);
		}
		else
		{
			parentScaleWas = new Vector3(-640, 480, 1);
		}

		if(FindObjectOfType< TeamModi_Telephone >() != null)
		{
			return;
		}
		if(matToHide != null)
		{
			matToHide.renderQueue = QueueAfterRegGeometry;
		}
		if(hideMat != null)
		{
			hideMat.renderQueue = OffsetForMaskObject;
		}
	}

	void LateUpdate()
	{
		if(!ensureRightScalingAndPosition)return;

		for(int i = 0; i < invisibleChilds.Length; i++)
		{
			// Reference over current parent scale, times the stored child scale: reference x -640,
			// parent x -1280 and stored 0.2 give 0.1. The position then shifts by 0.2 - 0.1 = 0.1.
			// correctPositions and correctScales need at least as many entries as invisibleChilds.
			Vector3 scaleFix = new Vector3(parentScaleWas.x / parentTr.localScale.x * correctScales[i].x, parentScaleWas.y / parentTr.localScale.y * correctScales[i].y, correctScales[i].z);
			invisibleChilds[i].localScale = scaleFix;
			
			Vector3 posFix = new Vector3(correctPositions[i].x + (correctScales[i].x - scaleFix.x), correctPositions[i].y + (correctScales[i].y - scaleFix.y), correctPositions[i].z);
			
			if(Mathf.Abs(parentTr.localScale.x) > Mathf.Abs(parentScaleWas.x) && correctPositions[i].x > 0)
			{
				posFix.x = correctPositions[i].x - (correctScales[i].x - scaleFix.x);
			}
			
			if(correctPositions[i].x == 0)
			{
				posFix.x = 0;
			}
			if(correctPositions[i].y == 0)
			{
				posFix.y = 0;
			}
			
			//hardcode for countdown object
			if(correctPositions[i].y > 0.5f)
			{
				posFix.y = correctPositions[i].y - (correctScales[i].y - scaleFix.y);
			}
			
			invisibleChilds[i].localPosition = posFix;
		}
	}
	
	public void MaterialChanged()
	{
		
		if(matToHide != null)
		{
			matToHide = reconnectMatToHideOnChange.sharedMaterial;
		}
		if(hideMat != null)
		{
			hideMat = reconnectHideMatOnChange.sharedMaterial;
		}
		// Awake runs again in full, so the new materials get their render queues.
		inited = false;
		Awake();
	}

	public void DeconnectInvisibles()
	{
		foreach(var o in invisibleChilds)
		{
			o.parent = null;
		}
	}

	public void DoScalingStuff(float size, float ratio)
	{
		Transform tr = GetComponent< Transform >();
		// Negative x mirrors horizontally, then y is multiplied by ratio, so size 2 and ratio 0.75
		// give (-2, 1.5, 1).
		tr.localScale = new Vector3(-size, size, 1);
		
		//if the camera is showing in landscape mode:
		Vector3 scaleFix = tr.localScale;
		Debug.Log("Scale was " + scaleFix);
		scaleFix.y = scaleFix.y * ratio;
		tr.localScale = scaleFix;
		Debug.Log("DoScalingStuff, scale is " + scaleFix);
	}

	public void ReconnectInvisibles()
	{
		Transform tr = GetComponent< Transform >();

		foreach(var o in invisibleChilds)
		{
			o.parent = tr;
		}
	}

	public void ChangeVisiblity(bool makeVisible)
	{
		Debug.Log("ChangeVisiblity " + makeVisible);
		if(!inited)
		{
			Awake();
		}

		if(!makeVisible)
		{
			foreach(Transform invisChild in invisibleChilds)
			{
				invisChild.GetComponent<MeshRenderer>().enabled = makeVisible;
			}
			if(matToHide != null)
			{
				matToHide.renderQueue = QueueAfterWebshot; //So its non-visible over time.
			}
			ensureRightScalingAndPosition = false;
		}
		else
		{
			if(matToHide != null)
			{
				matToHide.renderQueue = QueueAfterRegGeometry;
			}
			ensureRightScalingAndPosition = true;
			foreach(Transform invisChild in invisibleChilds)
			{
				invisChild.GetComponent<MeshRenderer>().enabled = makeVisible;
			}

		}
	}

}
