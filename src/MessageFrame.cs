/*
 * Configures and runs one dialog. Callers chain the Set methods on a newly created frame to fill
 * the title, body, buttons and an optional text input, and register an OnClickable. Accepting
 * passes the input text to that OnClickable and closes. Closing clears MessageSystem.showing so
 * another dialog can be created, then plays the Disappear animation; Destroy removes the whole
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageFrame : MonoBehaviour {

	public Text title;
	public Text bodyText;

	public InputField bodyInput;

	public RectTransform titleFrame;
	public RectTransform movableParent;

	public GameObject inputBackground;
	public GameObject singleButton;
	public GameObject doubleButton;

	public Text acceptButtonText;
	public Text declineButtonText;

	Animator anim;
	OnClickable onClickable;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
	}

	// Update is called once per frame
	void Update () {
		// Disabling this component first stops later Escape presses from replaying the close
		// animation.
		if(Input.GetKeyDown(KeyCode.Escape)){
			enabled = false;
			Close();
		}
	}

	public MessageFrame SetTitle(string title){
		this.title.text = title;
		return this;
	}

	/// <summary>
	/// Switches the frame into input mode: enables and focuses the field, relabels both buttons,
	/// and clears any earlier body and input text.
	/// </summary>
	public MessageFrame SetInput(){
		bodyInput.enabled = true;
		bodyInput.ActivateInputField();
		inputBackground.SetActive(true);

		SetAcceptButtonText("Submit");
		SetDeclineButtonText("Cancel");

		// Only the y of the movable content changes, to 115; x and z are kept.
		movableParent.anchoredPosition3D = new Vector3(movableParent.anchoredPosition3D.x, 115.0f, movableParent.anchoredPosition3D.z);

		bodyText.fontSize = 262;

		bodyText.text = string.Empty;
		bodyInput.text = string.Empty;

		return this;
	}

	public MessageFrame SetBodyText(string bodyText){
		this.bodyText.text = bodyText;
		return this;
	}

	public MessageFrame SetAcceptButtonText(string text){
		acceptButtonText.text = text;
		return this;
	}

	public MessageFrame SetDeclineButtonText(string text){
		declineButtonText.text = text;
		return this;
	}

	/// <summary>
	/// SetSingle and SetDouble each show exactly one of the two button groups.
	/// </summary>
	public MessageFrame SetSingle(){
		singleButton.SetActive(true);
		doubleButton.SetActive(false);
		return this;
	}

	public MessageFrame SetDouble(){
		singleButton.SetActive(false);
		doubleButton.SetActive(true);
		return this;
	}

	public MessageFrame SetTitleWidth(int width){
		titleFrame.sizeDelta = new Vector2(width, titleFrame.sizeDelta.y);
		return this;
	}

	public MessageFrame SetOnClickDelegate(OnClickable clickDelegate){
		onClickable = clickDelegate;
		return this;
	}

	public void AcceptButtonClick(){
		MessageSystem.showing = false;
		// onClickable must already be set through SetOnClickDelegate before accept is clicked, or
		// this call throws.
		onClickable.OnClick(bodyInput.text);
		Close();
	}

	/// <summary>
	/// Shared by Escape and accept; the showing flag is cleared before the animation starts.
	/// </summary>
	public void Close(){
		MessageSystem.showing = false;
		anim.Play("Disappear");
	}

	public void Destroy(){
		Destroy(this.gameObject);
	}
}
