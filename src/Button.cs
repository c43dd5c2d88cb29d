/*
 * Turns this object's collider into a touch button. Each frame it raycasts every touch through
 * raycastCam; a touch that begins on the collider dims the Image or SpriteRenderer and records its
 * finger, and the same finger ending there restores it, plays the optional sound and fires
 * unityEvent. Input is ignored while MessageSystem.showing is true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Button : MonoBehaviour {

	public Camera raycastCam;
	Collider col;
	public UnityEvent unityEvent;
	public AudioSource buttonSound;
	Image image;
	SpriteRenderer sprite;

	public bool usesSprite;

	/// <summary>
	/// -1 means no finger is holding a press.
	/// </summary>
	int finger = -1;

	bool holding = false;
	/// <summary>
	/// Read in Start; a press sets alpha to half of it, so 0.8 becomes 0.4, and release or cancel
	/// restores it.
	/// </summary>
	float normalAlpha;

	public float repressDelay = 1f;
	
	void Start () {
		if (usesSprite) {
			sprite = GetComponent<SpriteRenderer>();
			normalAlpha = sprite.color.a;
		} else {
			image = GetComponent<Image>(); 
			normalAlpha = image.color.a;
		}
		if (col == null) {
			col = GetComponent<Collider>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (MessageSystem.showing) {
			return;
		}
		if (Input.touchCount > 0) {
			for (int i = 0; i < Input.touchCount; i++) {
				var touch = Input.GetTouch(i);
				RaycastHit hit;
				if (Physics.Raycast(raycastCam.ScreenPointToRay(touch.position), out hit, 100f) && hit.collider == col) {
					if (touch.phase == TouchPhase.Began) {
						holding = true;
						if (usesSprite) {
							sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, normalAlpha * 0.5f);
						} else {
							image.color = new Color(image.color.r, image.color.g, image.color.b, normalAlpha * 0.5f);
						}
						finger = touch.fingerId;
					} else if (touch.phase == TouchPhase.Ended) {
						if (!holding || touch.fingerId != finger) {
							continue;
						}
						holding = false;
						if (usesSprite) {
							sprite.color = new Color (sprite.color.r, sprite.color.g, sprite.color.b, normalAlpha);
						} else {
							image.color = new Color (image.color.r, image.color.g, image.color.b, normalAlpha);
						}
						if (buttonSound != null) {
							buttonSound.Play ();
						}
						unityEvent.Invoke ();
						// Disabling stops Update so no repeat press registers until Invoke calls
						// Reset after repressDelay seconds.
						enabled = false;
						Invoke("Reset", repressDelay);
					}
				} else {
					// A touch off the collider only matters if it is the tracked finger, which
					// cancels the press without firing.
					if (touch.fingerId != finger) {
						continue;
					}
					finger = -1;
					holding = false;
					if (usesSprite) {
						sprite.color = new Color (sprite.color.r, sprite.color.g, sprite.color.b, normalAlpha);
					} else {
						image.color = new Color (image.color.r, image.color.g, image.color.b, normalAlpha);
					}
				}
			}
		}
	}

	void Reset () {
		enabled = true;
	}
}
