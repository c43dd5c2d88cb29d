/// <summary>
/// Answers a message's accept button; value is the message's input text.
/// </summary>
public interface OnClickable {
	void OnClick(string value);
}
