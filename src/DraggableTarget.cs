/*
 * Lets one or two touches move and pinch-scale a target Transform. updateInput watches the touch
 * count. The first touch, if hitTest allows it, reparents the target under targetCamera and starts
 * a drag; a second touch starts scaling; lifting all fingers restores the parent and stops both.
 * Each change in finger count rebases the start position and the touch anchor, so continueDrag and
 * continueScaling in Update apply offsets measured from that moment.
 */
using UnityEngine;
using UnityEngine.Events;

public class DraggableTarget : MonoBehaviour
{
	int inputDetected = 0;
	public Transform 	target;
	public Camera 		targetCamera;



	public bool			isDragging;
	public bool			isScaling;
	Vector3 			initialPosition;
	Transform 			parentOfTarget;
	Vector3 			startPosition;
	Vector3				startScale;
	float 				scale;
	Vector2				touchDownPosition = Vector2.zero;
	Vector2				offset = Vector2.zero;

	float inputScale = 1;
	float inputStartScaleMagnitude = 1;


	public bool hitTestUnLock = false;
	bool invertX;




	void Start ()
	{
		initPosition();
	}	// Start

	public void updateInput()
	{
		if (Input.touchCount > 0)
		{
			if(inputDetected != Input.touchCount)
			{
				if(inputDetected == 0)
				{
					// hitTest returns hitTestUnLock. While it is false a new touch is ignored and
					// inputDetected stays 0.
					if(!hitTest())return;
					startDrag();
				}	// if next touch

				if(inputDetected >= 1 && Input.touchCount <= 1)
				{
					endScaling();
				}



				inputDetected = Input.touchCount;
				// Rebasing when fingers are added or removed stops the target jumping as the
				// anchor switches between one touch and the midpoint of two.
				startPosition = target.localPosition;



				if(Input.touchCount == 2)
				{
					startScaling();
					touchDownPosition = (Input.GetTouch(0).position + Input.GetTouch(1).position) * .5f;
					inputStartScaleMagnitude = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
				}
				else
				{
					touchDownPosition = Input.GetTouch(0).position;
				}
			}	// if changed touches count



			Vector2 newPosition;
			if(Input.touchCount >= 2)
			{
				newPosition = (Input.GetTouch(0).position + Input.GetTouch(1).position) * .5f;
				// Pinch factor relative to the finger spacing when scaling began: 200 px growing
				// to 300 px gives 1.5.
				inputScale = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) / (inputStartScaleMagnitude);
			}
			else
			{
				newPosition = Input.GetTouch(0).position;
			}
			offset =  newPosition - touchDownPosition;
		}
		else      
		{
			if (inputDetected != 0)
			{
				inputDetected = 0;
				endDrag();
				endScaling();
			}
		}
	}	// updateInput

	void Update ()
	{
		updateInput();
		if(isDragging)
		{
			continueDrag();
		}
		if(isScaling)
		{
			continueScaling();
		}
	}	// Update



	#region init target position
	public void initPosition()
	{
		initialPosition = target.localPosition;
	}	// initPosition



	public void invalidatePosition()
	{
		target.localPosition = initialPosition;
	}
	#endregion



	#region events and hit test
	public bool hitTest()
	{
		return hitTestUnLock;
	}	// hitTest


	#region scaling
	public void startScaling()
	{
		isScaling = true;
		inputScale = 1;
		startScale = target.localScale;
	}	// startScaling

	public void continueScaling()
	{
		target.localScale = startScale * inputScale;
	}	// continueScaling

	public void endScaling()
	{
		isScaling = false;
	}	// endScaling
	#endregion


	#region move
	public void startDrag()
	{
		offset = Vector2.zero;
		parentOfTarget = target.parent;
		// Setting parent keeps the world position, so startPosition below is expressed in the
		// camera's local space.
		target.parent = targetCamera.transform;
		startPosition = target.localPosition;
		// Per-pixel factor from twice the world x of the screen's bottom-left corner at the
		// target's depth, divided by the screen width. continueDrag multiplies the finger offset
		// by it.
		scale = 2 * targetCamera.ScreenToWorldPoint(new Vector3(0,0,startPosition.z)).x / Screen.width;
		isDragging = true;
	}	// startDrag

	void continueDrag()
	{
		target.localPosition = startPosition - (Vector3) ( new Vector2(offset.x * (invertX ? -1 : 1), offset.y) * scale);
	}	// continueDrag

	public void endDrag()
	{
		// Setting parent keeps the world position, so the target stays where it was dragged.
		target.parent = parentOfTarget;
		isDragging = false;
	}	// endDrag
	#endregion
	#endregion
}	// CLASS
