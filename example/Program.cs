// The host's part: builds the scene, reads a frame a line from standard input, runs it on the stand-in
// engine (stubs/) and prints each part of the screen when it changes.
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

static class Program {

	/// <summary>
	/// Printed once at start and again whenever a line cannot be run, so a bad line never ends the
	/// loop.
	/// </summary>
	const string usage = "down|move|up X Y [FINGER] (a touch) | escape | accept | decline (the message's buttons) | wait SECONDS"
		+ " | internet on|off | platform IPhonePlayer|OSXPlayer|LinuxPlayer|...";

	/// <summary>
	/// The text last printed for each screen part. A missing key reads as null, which differs from
	/// every part's text, so the first Show prints every part.
	/// </summary>
	static Dictionary<string, string> shown = new Dictionary<string, string>();

	static void Main() {
		Scene.Build();
		Console.WriteLine(usage);
		// One frame before the first Show, so the built scene's Awake and Start have run and its
		// parts hold their starting values.
		Host.Frame();
		Show();
		for (string line; (line = Console.ReadLine()) != null;) {
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// A short line fails at words[1] with IndexOutOfRangeException, a bad number with
			// FormatException, and an unknown platform name with ArgumentException; each prints
			// the usage. An empty line has no first word, so it reaches the default case and
			// prints the usage too.
			try {
				Run(words);
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
				Console.WriteLine(usage);
			}
			// The end of the "Disappear" clip destroys the message, as its animation event would.
			foreach (var frame in Object.FindObjectsOfType<MessageFrame>().Where(frame => frame.GetComponent<Animator>().state == "Disappear")) {
				frame.Destroy();
			}
			Show();
		}
	}

	static void Run(string[] words) {
		switch (words.FirstOrDefault()) {
		case "down": case "move": case "up":
			// Any word but "down" or "up" here is "move", so it maps to Moved.
			var phase = words[0] == "down" ? TouchPhase.Began : words[0] == "up" ? TouchPhase.Ended : TouchPhase.Moved;
			// The finger defaults to 0. Scene.Touch also runs the frame that sees the touch.
			Scene.Touch(float.Parse(words[1]), float.Parse(words[2]), phase, words.Length > 3 ? int.Parse(words[3]) : 0);
			break;
		case "escape":
			Input.keysDown.Add(KeyCode.Escape);
			// The key must be in keysDown while a frame runs, since Frame clears keysDown at its
			// end.
			Host.Frame();
			break;
		case "accept": case "decline":
			// Press reads the open message's buttons, so it needs one to be shown.
			if (Scene.Shown() == null) {
				Console.WriteLine("No message is open");
			} else {
				Scene.Press(words[0] == "accept");
			}
			break;
		case "wait":
			// Wait rounds to whole 1/60 s frames, so "wait 0.5" runs 30 frames.
			Host.Wait(float.Parse(words[1]));
			break;
		case "internet":
			// Every word but "off" makes the internet reachable.
			Application.internetReachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
			break;
		case "platform":
			// The name must match an enum member exactly; any other name throws ArgumentException
			// and prints the usage.
			Application.platform = Enum.Parse<RuntimePlatform>(words[1]);
			break;
		default:
			throw new FormatException();
		}
	}

	static void Show() {
		var message = Scene.Shown();
		// Each Single() expects exactly one such component among active objects, as Scene.Build
		// makes.
		var parts = new Dictionary<string, string> {
			["message"] = message == null ? "none" : "\"" + message.title.text + "\"\n" + message.bodyText.text + "\n"
				+ (message.doubleButton.activeSelf ? "[" + message.acceptButtonText.text + "] [" + message.declineButtonText.text + "]" : "[OK]"),
			["options panel x"] = Object.FindObjectsOfType<PullOptions>().Single().transform.localPosition.x.ToString("0"),
			["select theme animation"] = Object.FindObjectsOfType<Animation>().Single().isPlaying ? "played" : "not played",
			["ad banner"] = Object.FindObjectsOfType<Scale_World>().Single().adBanner.activeSelf ? "shown" : "hidden",
			["buttons"] = string.Join(", ", Object.FindObjectsOfType<Button>().Select(button => button.name + " alpha " + button.GetComponent<Image>().color.a)),
			["fps label"] = string.Join(" ", GUI.drawn),
		};
		// Only parts whose text changed since the last print are printed and remembered.
		foreach (var part in parts.Where(part => shown.GetValueOrDefault(part.Key) != part.Value)) {
			Console.WriteLine(part.Key + ": " + part.Value);
			shown[part.Key] = part.Value;
		}
	}
}
