/*
 * Keeps one persistent MessageSystem and creates dialog frames from its prefab. The static showing
 * flag allows only one frame at a time and is cleared by MessageFrame on close.
 */
using UnityEngine;

public class MessageSystem : MonoBehaviour {

	private static MessageSystem singleton = null;

	public GameObject messageObject;

	public static bool showing = false;

	public void Awake () {
		if (singleton != null) {
			// A later copy destroys itself, so the first instance stays the singleton across scene
			// loads.
			Destroy (gameObject);
		} else {
			GameObject.DontDestroyOnLoad (gameObject);
			singleton = this;
		}
	}

	public MessageSystem Instance() {
		return singleton;
	}

	public static MessageFrame Create (){
		// Returns null while a frame is showing, so callers must check the result.
		if (showing)
			return null;

		showing = true;
		GameObject newMessageObject = GameObject.Instantiate(singleton.messageObject);
		return newMessageObject.GetComponent<MessageFrame>();
	}

}
