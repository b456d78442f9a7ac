/*
 * Lets touch gestures pan, zoom and rotate a face photo inside its frame by changing the photo
 * material's texture offset and scale and the transform's rotation. Nothing runs until AnimReady
 * calls Init, which caches each photo's position. A touch-down starts a coroutine that picks the
 * face under it and, if contact lasts past 0.3 seconds, activates adjustment; from then on Update
 * calls Adjust every frame until the first finger lifts. One finger pans and two fingers rotate
 * and zoom, all acting on the material and transform stored in shared fields. EndFaceAdjustments
 * resets the gesture baselines and stops coroutines.
 */
using UnityEngine;
using System.Collections;

public class ShareFaceAdjustments : MonoBehaviour 
{
	void Update()
	{
		if(!inited)
			return;
		
		if(!activated)
		{
			if(Input.touchCount>0)
			{
				if(Input.touches[0].phase==TouchPhase.Began && !determining)
				{
					Debug.Log("Determine by touchPhase Began!");
					determining = true;
					StartCoroutine(DetermineStartFaceAdj());
				}
				else if(Input.touches[0].phase==TouchPhase.Ended || Input.touches[0].phase==TouchPhase.Canceled)
				{
					EndFaceAdjustments();
				}
				else if(Input.touchCount>1 && Input.touches[1].phase==TouchPhase.Began && !determining)
				{
					determining = true;
					StartCoroutine(DetermineFaceScaleRotAdj());
				}
			}
		}
		else
		{
			if(Input.touchCount == 0)
				EndFaceAdjustments();
			else if(Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
				EndFaceAdjustments();
			else
				Adjust();
		}
	}
	
	/// <summary>
	/// These limit the texture scale on each axis: 1 shows the whole texture and 0.5 shows half of
	/// it, so zooming in stops at twice magnification.
	/// </summary>
	const float zoomLimitMinX = 0.5f;
	const float zoomLimitMinY = 0.5f;
	const float zoomLimitMaxX = 1.0f;
	const float zoomLimitMaxY = 1.0f;
	
	const float MoveSpeed = 0.5f;
	const float RotateSpeed = 1.0f;
	const float ZoomSpeed = 0.005f;
	
	ShareScreenPhotoConnection photoContainer;
	Vector3[] photoPositions;
	
	bool inited;
	bool activated;
	bool determining;
	
	/// <summary>
	/// This is -1 when the chosen photo is mirrored, which flips the pan direction so the image
	/// follows the finger.
	/// </summary>
	int movingDirection = 1;
	
	int currentAdjustmentTask = 2;
	
	public void AnimReady()
	{
		Init();
	}
	
	void Init()
	{
		Debug.Log("Init");
		photoContainer = GetComponent<ShareScreenPhotoConnection>();
		// Positions are cached once, so photos moved after Init are still matched at their old
		// places.
		photoPositions = new Vector3[photoContainer.allFacePics.Length];
		
		for(int i=0;i<photoPositions.Length;i++)
		{
			photoPositions[i] = photoContainer.allFacePics[i].GetComponent<Transform>().position;
		}
		inited = true;
	}
	
	IEnumerator DetermineStartFaceAdj()
	{
		Debug.Log("DetermineStart FaceAdj");
		if(!DetermineFaceToUse())
		{
			EndFaceAdjustments();
			yield break;
		}
		
		float timer = 0f;
		// Adjustment starts only if a touch lasts past 0.3 seconds; a shorter tap ends the
		// attempt. An Ended touch in Update calls EndFaceAdjustments, whose StopAllCoroutines also
		// stops this loop.
		while(Input.touchCount>0 && determining)
		{
			timer += Time.deltaTime;
			if(timer>.3f)
			{
				UseFaceAdjustments();
				yield break;
			}
			yield return null;
		}
		
		determining = false;
		EndFaceAdjustments();
	}
	
	IEnumerator DetermineFaceScaleRotAdj()
	{
		Debug.Log("DetermineFaceScale RotAdj");
		if(!DetermineTwoFingerFaceToUse())
		{
			EndFaceAdjustments();
			yield break;
		}
		float timer = 0f;
		while(Input.touchCount>0 && determining)
		{
			timer += Time.deltaTime;
			if(timer>.3f)
			{
				UseFaceAdjustments();
				yield break;
			}
			yield return null;
		}
		
		determining = false;
		EndFaceAdjustments();
	}
	
	Material faceMatToUse;
	Transform faceTrToUse;
	
	/// <summary>
	/// Takes the first photo in array order whose cached position lies within 1 world unit of the
	/// touch, not the nearest one; the Vector2 distance ignores z.
	/// </summary>
	bool DetermineFaceToUse()
	{
		int photoContainerLength = photoPositions.Length;
		
		if(Input.touchCount==0)
			return false;
		
		Vector3 touchPos = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
		float bestDist = 1F;
		
		for(int i=0;i<photoContainerLength;i++)
		{
			if(Vector2.Distance(photoPositions[i], touchPos) < bestDist)
			{
				faceMatToUse = photoContainer.allFacePics[i].material;
				faceTrToUse = photoContainer.allFacePics[i].GetComponent<Transform>();

				if (faceTrToUse.localScale.x < 0)
					movingDirection = -1;
				else
					movingDirection = 1;
				
				onlyScaleAndRotate = false;
				return true;
			}
		}
		
		return false;
	}
	
	bool onlyScaleAndRotate;
	bool DetermineTwoFingerFaceToUse()
	{
		Debug.Log("Determine TwoFingerFaceToUse");
		int photoContainerLength = photoPositions.Length;
		
		if(Input.touchCount<2)
			return false;
		
		Vector3 firstTouchPos = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
		Vector3 secondTouchPos = Camera.main.ScreenToWorldPoint(Input.touches[1].position);
		// Unlike the one-finger case, this finds the photo nearest to the fingers' midpoint,
		// starting the search at 10 units.
		Vector3 touchPos = (firstTouchPos+secondTouchPos)/2f;
		float bestDist = 10f;
		
		int bestIndex = 0;
		float currDist;
		for(int i=0;i<photoContainerLength;i++)
		{
			currDist = Vector2.Distance(photoPositions[i], touchPos);
			if(bestDist > currDist)
			{
				bestDist = currDist;
				bestIndex = i;
			}
		}
		
		float currHeight = Mathf.Abs(photoContainer.allFacePics[bestIndex].GetComponent<Transform>().localScale.y);
		// The acceptance radius follows the photo's height, kept between 1 and 3: a y scale of 2.5
		// accepts within 2.5 units and 0.4 within 1. When no photo is closer than 10, bestDist
		// stays at 10 and the test fails.
		float photoSize = Mathf.Clamp(currHeight,1f,3f);
		
		if(bestDist < photoSize)
		{
			faceMatToUse = photoContainer.allFacePics[bestIndex].material;
			faceTrToUse = photoContainer.allFacePics[bestIndex].GetComponent<Transform>();
			
			if (faceTrToUse.localScale.x < 0)
				movingDirection = -1;
			else
				movingDirection = 1;
			
			// Two-finger mode keeps Adjust from panning if one of the fingers lifts.
			onlyScaleAndRotate = true;
			return true;
		}
		else
		{
			onlyScaleAndRotate = false;
			return false;
		}
	}
	
	void UseFaceAdjustments()
	{
		Debug.Log("UseFaceAdjustments");
		activated = true;
		InteractableElement.WeActivatedShareScreenAdjustments();
		InteractableElement.SetInteraction(true);
	}
	
	void EndFaceAdjustments()
	{
		Debug.Log("EndFace Adjustments");
		determining = false;
		
		twoFingerRotationLineWas = Vector2.zero;
		twoFingerRotationLineIs = Vector2.zero;
		twoFingerZoomDistWas = 0f;
		twoFingerZoomDistIs = 0f;
		currentAdjustmentTask = 0;
		
		// Interaction is switched off only when UseFaceAdjustments switched it on.
		if(activated)
			InteractableElement.SetInteraction(false);
		
		activated = false;
		
		StopAllCoroutines();
	}
	
	void Adjust()
	{
		if(Input.touchCount == 1 && !onlyScaleAndRotate)
		{
			
			// Scales the touch delta by frame time over touch interval so the pan matches this
			// frame; an interval of 0, NaN or infinity counts as 1. Dividing by dpi, kept between
			// 1 and 1000, turns pixels into inches: 50 pixels at 400 dpi gives 0.125, which
			// becomes a 0.0625 offset change after MoveSpeed.
			float deltaTime = Input.touches[0].deltaTime;
			if(float.IsNaN(deltaTime) || float.IsInfinity(deltaTime) || deltaTime==0)
			{
				deltaTime = 1f;
			}
			
			Vector2 movementInPixels = Input.touches[0].deltaPosition*(Time.deltaTime/deltaTime);
			movementInPixels /= Mathf.Clamp(Screen.dpi,1,1000);
			
			if(float.IsNaN(movementInPixels.x) || float.IsInfinity(movementInPixels.x)
				|| float.IsNaN(movementInPixels.y) || float.IsInfinity(movementInPixels.y))
			{
			}
			else
				Move(movementInPixels);
			
			// Clearing the two-finger baselines makes a later second finger start rotation and
			// zoom from fresh values instead of jumping.
			twoFingerRotationLineWas = Vector2.zero;
			twoFingerZoomDistWas = 0f;
		}
		else if(Input.touchCount == 2)
		{
			float angle = Rotate();
			
			Vector2 newScale;
			Vector2 newOffset;
			Zoom(out newOffset, out newScale);
			
			faceTrToUse.Rotate(Vector3.forward * angle * RotateSpeed);
			faceMatToUse.SetTextureOffset("_MainTex", newOffset);
			faceMatToUse.SetTextureScale("_MainTex", newScale);
			
			// A zero move applies the offset clamp again against the new scale.
			Move(Vector2.zero);
			return;
		}
	}
	
	void Move(Vector2 strength)
	{
		// Finds the signed angle between the photo's down direction and screen down, then rotates
		// the drag vector by it so a drag moves the image along the photo's own axes.
		float angle = Vector3.Cross(Vector2.down,-faceTrToUse.up).z;
		float sign = -Mathf.Sign(angle);
		
		strength = Quaternion.Euler(0f,0f, Vector2.Angle(Vector2.down,-faceTrToUse.up)*sign) * strength;
		Vector2 offset = faceMatToUse.GetTextureOffset("_MainTex");
		offset -= strength*MoveSpeed*movingDirection;
		
		Vector2 scale = faceMatToUse.GetTextureScale("_MainTex");
		
		// Keeps the visible window inside the texture: with a scale of 0.8, the offset stays
		// between 0 and 0.2.
		offset.x = Mathf.Clamp(offset.x, 0f, 1f-scale.x);
		offset.y = Mathf.Clamp(offset.y, 0f, 1f-scale.y);
		
		faceMatToUse.SetTextureOffset("_MainTex", offset);
	}
	
	Vector2 twoFingerRotationLineWas;
	Vector2 twoFingerRotationLineIs;
	float Rotate()
	{
		
		// A zero baseline means a new gesture, so the first call stores the line and returns 0;
		// later calls return the signed change since the previous frame.
		if(twoFingerRotationLineWas == Vector2.zero)
		{
			twoFingerRotationLineWas = Input.touches[0].position - Input.touches[1].position;
			twoFingerRotationLineIs = Input.touches[0].position - Input.touches[1].position;
		}
		else
		{
			twoFingerRotationLineIs = Input.touches[0].position - Input.touches[1].position;
		}
		
		float angle = Vector2.Angle(twoFingerRotationLineWas,twoFingerRotationLineIs);
		angle *= -Mathf.Sign(Vector3.Cross(twoFingerRotationLineWas,twoFingerRotationLineIs).z);
		
		twoFingerRotationLineWas = twoFingerRotationLineIs;
		
		return angle;
	}
	
	float twoFingerZoomDistWas;
	float twoFingerZoomDistIs;
	float Zoom(out Vector2 newOffset, out Vector2 newScale)
	{
		if(twoFingerZoomDistWas == 0)
		{
			twoFingerZoomDistWas = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
			twoFingerZoomDistIs = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
		}
		else
			twoFingerZoomDistIs = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
		
		// Each pixel of spread change moves the scale by 0.01 and the offset by half that, keeping
		// the view centred: spreading 10 pixels from scale 1 and offset 0 gives scale 0.9 and
		// offset 0.05, with the centre still at 0.5.
		float distForZoom = twoFingerZoomDistIs - twoFingerZoomDistWas;
		twoFingerZoomDistWas = twoFingerZoomDistIs;
		
		Vector2 oldPos = faceMatToUse.GetTextureOffset("_MainTex");
		Vector2 oldScale = faceMatToUse.GetTextureScale("_MainTex");
		newOffset = oldPos + new Vector2(0.5f,0.5f)*distForZoom*0.01f;
		newScale = oldScale - new Vector2(1f,1f)*distForZoom*0.01f;
		
		// A zoom out beyond full texture or before its start, or a zoom in below the minimum scale,
		// is rejected entirely.
		if(newOffset.x<0f || newScale.x>zoomLimitMaxX || newScale.x<zoomLimitMinX)
		{
			newOffset = oldPos;
			newScale = oldScale;
		}
		else if(newOffset.x+newScale.x>zoomLimitMaxX)
		{
			// The offset is pulled back so the window ends exactly at the texture edge.
			newOffset.x = zoomLimitMaxX - newScale.x;
		}
		
		// The y check restores both axes, so it can also undo the x values accepted above.
		if(newOffset.y<0f || newScale.y>zoomLimitMaxY || newScale.y<zoomLimitMinY)
		{
			newOffset = oldPos;
			newScale = oldScale;
		}
		else if(newOffset.y+newScale.y>zoomLimitMaxY)
		{
			newOffset.y = zoomLimitMaxY - newScale.y;
		}
		
		return distForZoom;
	}
}
