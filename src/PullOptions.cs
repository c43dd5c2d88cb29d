/*
 * Drives an options panel pulled sideways by touch. Dragging on its collider moves it between minX
 * and maxX. On release it accelerates toward one end, overshoots to minX or maxX, then rebounds to
 * closedPosition or openPosition, and closedLast records which end it settled at. While closed, a
 * delayed Bounce repeatedly runs the closing motion from rest as a nudge until the panel is
 * grabbed.
 */
using UnityEngine;

public class PullOptions : MonoBehaviour {

	public Vector3 closedPosition;
	public Vector3 openPosition;

	public float minX;
	public float maxX;

	/// <summary>
	/// Width of the drag range, cached once in Start.
	/// </summary>
	float diffX;

	public Camera raycastCam;
	public Collider col;

	public NextAnimation selectTheme;

	bool opening = false;
	bool closing = false;

	bool bouncingOpen = false;
	bool bouncingClosed = false;

	bool holding = false;

	public float clickTimeThreshold = 0.1f;
	float holdStartTime = 0.0f;

	float returnSpeed = 5.0f;
	public float returnAccel = 1.0f;
	public float maxSpeed = 5.0f;

	public bool closedLast = true;

	public float bounceDelay = 3.0f;

	// Use this for initialization
	void Start () {
		diffX = maxX - minX;
		transform.localPosition = closedPosition;

		// Bounce starts a closing run from the closed position, so the panel dips to minX and
		// springs back.
		Invoke ("Bounce", bounceDelay);
	}

	void Bounce(){
		closing = true;
	}

	// Update is called once per frame
	void Update () {


		// Only one motion phase runs per frame, in this priority, and touches are read only when
		// all four flags are clear.
		if(opening){
			if(transform.localPosition.x > maxX){
				transform.localPosition = new Vector3(maxX, transform.localPosition.y, transform.localPosition.z);
				returnSpeed = 0.0f;
				opening = false;
				bouncingOpen = true;
			}else{
				// Speed grows by returnAccel per second until it reaches maxSpeed; the last step
				// can pass it slightly.
				if(returnSpeed < maxSpeed){
					returnSpeed += returnAccel * Time.deltaTime;
				}
				transform.Translate(returnSpeed * Time.deltaTime, 0.0f, 0.0f);
			}
		}else if(closing){
			if(transform.localPosition.x < minX){
				transform.localPosition = new Vector3(minX, transform.localPosition.y, transform.localPosition.z);
				returnSpeed = 0.0f;
				closing = false;
				bouncingClosed = true;
			}else{
				if(returnSpeed < maxSpeed){
					returnSpeed += returnAccel * Time.deltaTime;
				}
				transform.Translate(-returnSpeed * Time.deltaTime, 0.0f, 0.0f);
			}
		}else if(bouncingOpen){
			// Rebound speed keeps growing without the maxSpeed cap.
			returnSpeed += returnAccel * Time.deltaTime;
			transform.Translate(-returnSpeed * Time.deltaTime, 0.0f, 0.0f);

			if(transform.localPosition.x < openPosition.x){
				transform.localPosition = openPosition;
				bouncingOpen = false;
				returnSpeed = 5.0f;

				closedLast = false;
			}
		}else if(bouncingClosed){
			returnSpeed += returnAccel * Time.deltaTime;
			transform.Translate(returnSpeed * Time.deltaTime, 0.0f, 0.0f);
			if(transform.localPosition.x > closedPosition.x){
				transform.localPosition = closedPosition;
				bouncingClosed = false;
				returnSpeed = 5.0f;

				closedLast = true;

				// Re-arms the nudge only after the panel settles closed.
				Invoke ("Bounce", bounceDelay);
			}
		}else if(Input.touchCount > 0){
			Touch touch = Input.GetTouch(0);

			if(touch.phase == TouchPhase.Began){
				Ray r = raycastCam.ScreenPointToRay(touch.position);
				RaycastHit hit;
				
				
				if(Physics.Raycast(r, out hit, 100.0f) && hit.collider == col){
					holding = true;
					// Grabbing the panel cancels the pending nudge.
					CancelInvoke("Bounce");
					holdStartTime = Time.time;
				}else{
					holding = false;
				}
			}else if(touch.phase == TouchPhase.Ended){
				if(holding){
					holding = false;

					// Release point as a fraction of screen width, from 0 at the left edge to 1 at
					// the right.
					float amt = touch.position.x / Screen.width;

					if(closedLast){
						// From closed, only a hold longer than clickTimeThreshold that ends in the
						// left 15% keeps it closed; a quick tap or any other release opens it.
						if(amt < 0.15f && Time.time - holdStartTime > clickTimeThreshold){
							closing = true;
							if(!closedLast)
							selectTheme.PlayAnimation();
						}else{
							opening = true;
						}
					}else{
						// From open, only a long hold ending in the right 15% keeps it open;
						// otherwise it closes and plays the theme animation.
						if(amt > 0.85f && Time.time - holdStartTime > clickTimeThreshold){
							opening = true;
						}else{
							closing = true;
							if(!closedLast)
								selectTheme.PlayAnimation();
						}
					}

				}
			}else{
				if(holding){

					// Maps screen x linearly onto minX to maxX: with minX -2 and maxX 2, a touch
					// at three quarters of the width gives -2 + 4 * 0.75 = 1.
					float bPos = minX + diffX * touch.position.x / Screen.width;

					// Positions at or past either end are ignored, so the panel keeps its last
					// in-range spot.
					if(bPos > minX && bPos < maxX){
						transform.localPosition = new Vector3(bPos, transform.localPosition.y, transform.localPosition.z);
					}

				}
			}
		}
	}
}
