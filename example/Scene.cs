using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the app's scene as its scene file would: each part on its own, for the example and the tests.
/// Screen coordinates are pixels from the bottom-left corner; the screen is 640 x 960.
/// </summary>
public static class Scene {

	public static Camera cam;

	public static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f) {
		var g = new GameObject(name);
		g.transform.parent = parent?.transform;
		g.transform.localPosition = new Vector3(x, y, 0f);
		return g;
	}

	public static void Camera() {
		cam = Make("Main Camera").AddComponent<Camera>();
		cam.transform.localPosition = new Vector3(0f, 0f, -10f);
	}

	static Text Label(string name, GameObject parent, string text) {
		var label = Make(name, parent).AddComponent<Text>();
		label.text = text;
		return label;
	}

	/// <summary>
	/// MessageSystem with its message prefab: title, body, input field, the single OK button and the Yes/No pair.
	/// </summary>
	public static MessageSystem Messages() {
		var prefab = Make("Message");
		prefab.AddComponent<Animator>();
		var frame = prefab.AddComponent<MessageFrame>();
		frame.title = Label("Title", prefab, "Title");
		frame.titleFrame = frame.title.gameObject.AddComponent<RectTransform>();
		frame.bodyText = Label("Body", prefab, string.Empty);
		frame.movableParent = frame.bodyText.gameObject.AddComponent<RectTransform>();
		frame.bodyInput = Make("Input", prefab).AddComponent<InputField>();
		frame.bodyInput.enabled = false;
		frame.inputBackground = Make("InputBackground", prefab);
		frame.inputBackground.SetActive(false);
		frame.singleButton = Label("OK", prefab, "OK").gameObject;
		frame.doubleButton = Make("YesNo", prefab);
		frame.doubleButton.SetActive(false);
		frame.acceptButtonText = Label("Yes", frame.doubleButton, "Yes");
		frame.declineButtonText = Label("No", frame.doubleButton, "No");
		var system = Make("MessageSystem").AddComponent<MessageSystem>();
		system.messageObject = Host.Prefab(prefab);
		return system;
	}

	/// <summary>
	/// The open message: one whose "Disappear" has not played.
	/// </summary>
	public static MessageFrame Shown() {
		return Object.FindObjectsOfType<MessageFrame>().FirstOrDefault(frame => frame.GetComponent<Animator>().state != "Disappear");
	}

	/// <summary>
	/// The finger's touch at x y in the next frame.
	/// </summary>
	public static void Touch(float x, float y, TouchPhase phase, int finger = 0) {
		var touch = new Touch { fingerId = finger, position = new Vector2(x, y), phase = phase };
		int index = Input.touches.FindIndex(held => held.fingerId == finger);
		if (index < 0) {
			Input.touches.Add(touch);
		} else {
			Input.touches[index] = touch;
		}
		Host.Frame();
	}

	/// <summary>
	/// Presses a button of the open message in the next frame, as its UI button would: Yes accepts, No and OK close.
	/// </summary>
	public static void Press(bool accept) {
		var message = Shown();
		Host.Frame();
		if (accept && message.doubleButton.activeSelf) {
			message.AcceptButtonClick();
		} else {
			message.Close();
		}
	}

	public static Button TouchButton(string name, float x, float y, UnityAction onPress) {
		var g = Make(name, null, x, y);
		g.AddComponent<Image>();
		g.AddComponent<Collider>().size = new Vector3(200f, 80f, 1f);
		var button = g.AddComponent<Button>();
		button.raycastCam = cam;
		button.buttonSound = g.AddComponent<AudioSource>();
		button.unityEvent = new UnityEvent();
		button.unityEvent.AddListener(onPress);
		return button;
	}

	/// <summary>
	/// A 300 x 400 panel at the left edge, y 480: closed, only x 0 to 20 shows; open, x 0 to 300.
	/// </summary>
	public static PullOptions Panel() {
		var g = Make("Options");
		var panel = g.AddComponent<PullOptions>();
		panel.col = g.AddComponent<Collider>();
		panel.col.size = new Vector3(300f, 400f, 1f);
		panel.raycastCam = cam;
		panel.closedPosition = new Vector3(-130f, 480f, 0f);
		panel.openPosition = new Vector3(150f, 480f, 0f);
		panel.minX = -150f;
		panel.maxX = 170f;
		panel.returnAccel = 2000f;
		panel.maxSpeed = 1500f;
		panel.selectTheme = Make("SelectTheme", g).AddComponent<NextAnimation>();
		panel.selectTheme.anim = panel.selectTheme.gameObject.AddComponent<Animation>();
		return panel;
	}

	public static Purchaser Shop() {
		var purchaser = Make("Purchaser").AddComponent<Purchaser>();
		purchaser.scaleWorld = Make("World").AddComponent<Scale_World>();
		purchaser.scaleWorld.adBanner = Make("AdBanner", null, 320f, 25f);
		purchaser.scaleWorld.adBanner.SetActive(false);
		return purchaser;
	}

	public static void Build() {
		Camera();
		Messages();
		Make("Rating").AddComponent<ControlRating>();
		Make("FPS").AddComponent<FPSDisplay>();
		Panel();
		var shop = Shop();
		TouchButton("RemoveAds", 420f, 100f, shop.BuyRemoveAds);
		TouchButton("Restore", 420f, 200f, shop.RestorePurchases);
	}
}
