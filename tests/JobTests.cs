using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// One test a job of ../shared/JOBS.md, through src/'s scripts joined as Scene joins them. The tests share the
/// stand-in engine's static state, so they stay in this one class, which xunit runs one test at a time.
/// </summary>
public class JobTests {

	/// <summary>
	/// A prefs file in the temp folder keeps launch counts between Launch calls within the rating
	/// test.
	/// </summary>
	static readonly string prefsFile = Path.Combine(Path.GetTempPath(), "JobTests.PlayerPrefs.txt");
	/// <summary>
	/// Read by reflection, so owned and prices are keyed by the same id that Purchaser uses.
	/// </summary>
	static readonly string removeAdsId = (string)typeof(Purchaser).GetField("removeAdsGeneralId", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

	static void Launch() {
		// Relaunch also puts PlayerPrefs.path back to its first value, so the path is set after
		// it. The camera is made because TouchButton and Panel read Scene.cam.
		Host.Relaunch();
		PlayerPrefs.path = prefsFile;
		Scene.Camera();
	}

	/// <summary>
	/// Two frames at the same point: the touch begins, then ends.
	/// </summary>
	static void Tap(float x, float y) {
		Scene.Touch(x, y, TouchPhase.Began);
		Scene.Touch(x, y, TouchPhase.Ended);
	}

	/// <summary>
	/// Keeps the value that the accept button hands to OnClick.
	/// </summary>
	class Answer : OnClickable {
		public string value;

		public void OnClick(string value) {
			this.value = value;
		}
	}

	[Fact]
	public void ButtonDimsWhileHeldFiresOnReleaseThenWaitsRepressDelay() {
		Launch();
		int presses = 0;
		var button = Scene.TouchButton("Button", 100f, 100f, () => presses++);
		var image = button.GetComponent<Image>();
		// One frame so the button has run Start; Update runs only on started behaviours.
		Host.Frame();
		Scene.Touch(100f, 100f, TouchPhase.Began);
		Assert.Equal(0.5f, image.color.a);
		Scene.Touch(100f, 100f, TouchPhase.Ended);
		Assert.Equal((1f, 1, true), (image.color.a, presses, button.buttonSound.isPlaying));
		// A tap right after a press does not fire; after one second of frames it does.
		Tap(100f, 100f);
		Assert.Equal(1, presses);
		Host.Wait(1f);
		Tap(100f, 100f);
		Assert.Equal(2, presses);
		// A second finger holds the button while the first lifts.
		Host.Wait(1f);
		// Finger 1 begins away from the button and finger 2 begins on it. Finger 1 ends first,
		// then finger 2's release fires the press.
		Scene.Touch(400f, 400f, TouchPhase.Began, 1);
		Scene.Touch(100f, 100f, TouchPhase.Began, 2);
		Scene.Touch(400f, 400f, TouchPhase.Ended, 1);
		Scene.Touch(100f, 100f, TouchPhase.Ended, 2);
		Assert.Equal(3, presses);
	}

	[Fact]
	public void ButtonCancelsWhenTheTouchMovesOffAndIgnoresTouchesWhileAMessageShows() {
		Launch();
		int presses = 0;
		var button = Scene.TouchButton("Button", 100f, 100f, () => presses++);
		Host.Frame();
		Scene.Touch(100f, 100f, TouchPhase.Began);
		// Moving off restores full alpha, and the release back on the button does not count; the
		// final assert of 0 covers this.
		Scene.Touch(400f, 400f, TouchPhase.Moved);
		Assert.Equal(1f, button.GetComponent<Image>().color.a);
		Scene.Touch(100f, 100f, TouchPhase.Ended);
		// Set directly, with no message open, to block touches.
		MessageSystem.showing = true;
		Scene.Touch(100f, 100f, TouchPhase.Began);
		Assert.Equal(1f, button.GetComponent<Image>().color.a);
		Scene.Touch(100f, 100f, TouchPhase.Ended);
		Assert.Equal(0, presses);
	}

	[Fact]
	public void MessageShowsOneAtATimeHandsItsInputToTheDelegateAndStartsFromThePrefab() {
		Launch();
		Scene.Messages();
		Host.Frame();
		var answer = new Answer();
		var first = MessageSystem.Create().SetTitle("Name").SetDouble().SetInput().SetOnClickDelegate(answer);
		// Create gives null while a message is open.
		Assert.Null(MessageSystem.Create());
		first.bodyInput.text = "Ann";
		// Press runs one frame, then clicks Yes.
		Scene.Press(true);
		Assert.Equal(("Ann", false, "Disappear"), (answer.value, MessageSystem.showing, first.GetComponent<Animator>().state));

		var second = MessageSystem.Create();
		// The second message shows the prefab's texts and no input, so the first message's
		// settings were not carried over.
		Assert.Equal(("Title", "Yes", false), (second.title.text, second.acceptButtonText.text, second.inputBackground.activeSelf));
		Host.Frame();
		Input.keysDown.Add(KeyCode.Escape);
		Host.Frame();
		Assert.Equal((false, "Disappear"), (MessageSystem.showing, second.GetComponent<Animator>().state));
	}

	[Fact]
	public void RatingIsAskedOnEveryThirdLaunchUntilAnsweredThenOpensTheStorePage() {
		// Deleting the prefs file makes the launch count start at zero; the console is captured to
		// read the address that OpenURL prints.
		File.Delete(prefsFile);
		var output = new StringWriter();
		Console.SetOut(output);
		for (int launch = 1; launch <= 9; launch++) {
			Launch();
			Scene.Messages();
			Scene.Make("Rating").AddComponent<ControlRating>();
			// Wait(1.4f) is 84 frames and Wait(0.2f) is 12 more, so the rating message must first
			// show between those two points.
			Host.Wait(1.4f);
			Assert.Null(Scene.Shown());
			Host.Wait(0.2f);
			// Launches 3 and 6 ask. After launch 6 is accepted, launch 9 does not ask.
			Assert.Equal(launch == 3 || launch == 6, Scene.Shown()?.title.text == "Rating");
			if (launch == 3) {
				Scene.Press(false);
			} else if (launch == 6) {
				Scene.Press(true);
				Assert.Contains("https://play.google.com/store/apps/details?id=" + Application.bundleIdentifier, output.ToString());
			}
		}
	}

	[Fact]
	public void FpsLabelShowsTheSmoothedFrameTime() {
		Launch();
		Scene.Make("FPS").AddComponent<FPSDisplay>();
		// Frames alternate 10 ms and 30 ms, a mean of 20 ms. GUI.drawn holds only the last frame's
		// labels, since Frame clears it before OnGUI.
		for (int i = 0; i < 300; i++) {
			Host.Frame(i % 2 == 0 ? 0.01f : 0.03f);
		}
		Assert.Equal(new[] { "20.5 ms (49 fps)" }, GUI.drawn);
	}

	/// <summary>
	/// Runs seconds times 60 frames, truncated, and returns the smallest x seen; a value under -130
	/// shows the idle hint moved the panel.
	/// </summary>
	static float LowestX(PullOptions panel, float seconds) {
		float lowest = float.MaxValue;
		for (int i = (int)(seconds * 60f); i > 0; i--) {
			Host.Frame();
			lowest = Math.Min(lowest, panel.transform.localPosition.x);
		}
		return lowest;
	}

	[Fact]
	public void PanelDragsOpensWithABounceClosesWithTheAnimationAndHintsWhenIdle() {
		Launch();
		var panel = Scene.Panel();
		// The panel holds still for 2.9 s, then the hint moves it during the next 0.5 s.
		Assert.Equal(-130f, LowestX(panel, 2.9f));
		Assert.True(LowestX(panel, 0.5f) < -130f);
		Host.Wait(1f);
		// x 10 lies inside the closed panel's collider: its centre is at -130 and its half width
		// is 150.
		Scene.Touch(10f, 480f, TouchPhase.Began);
		Scene.Touch(320f, 480f, TouchPhase.Moved);
		Assert.Equal(10f, panel.transform.localPosition.x);
		Scene.Touch(320f, 480f, TouchPhase.Ended);
		Host.Wait(1f);
		Assert.Equal((150f, false), (panel.transform.localPosition.x, panel.closedLast));
		// An open panel gives no hint.
		Assert.Equal(150f, LowestX(panel, 4f));

		// A tap on the open panel closes it and plays the select-theme animation.
		Tap(150f, 480f);
		Host.Wait(1f);
		Assert.Equal((-130f, true, true), (panel.transform.localPosition.x, panel.closedLast, panel.selectTheme.anim.isPlaying));
		Assert.True(LowestX(panel, 3.5f) < -130f);

		Host.Wait(1f);
		// A 30 px drag over 0.2 s falls back closed; a tap on the closed panel opens it.
		Scene.Touch(10f, 480f, TouchPhase.Began);
		Host.Wait(0.2f);
		Scene.Touch(40f, 480f, TouchPhase.Ended);
		Host.Wait(1f);
		Assert.Equal(-130f, panel.transform.localPosition.x);
		Tap(10f, 480f);
		Host.Wait(1f);
		Assert.Equal(150f, panel.transform.localPosition.x);
	}

	/// <summary>
	/// Purchase answers are shown as messages, so the message system is built with the shop.
	/// </summary>
	static Purchaser Shop() {
		Launch();
		Scene.Messages();
		return Scene.Shop();
	}

	[Fact]
	public void RemoveAdsAsksToConfirmAndShowsWhyAnUnpaidPurchaseFailed() {
		var shop = Shop();
		Scene.TouchButton("RemoveAds", 100f, 100f, shop.BuyRemoveAds);
		// The store answers Initialize on a later frame, so frames pass before the tap.
		Host.Wait(0.3f);
		Tap(100f, 100f);
		Assert.Equal("Remove Ads", Scene.Shown().title.text);
		Assert.Contains("once-off payment.", Scene.Shown().bodyText.text);
		Scene.Press(true);
		// The store answers a purchase on the next frame. Without a receipt, that answer is
		// PaymentDeclined.
		Host.Frame();
		Assert.Equal("Whoops", Scene.Shown().title.text);
		Assert.Contains("PaymentDeclined", Scene.Shown().bodyText.text);
		Assert.True(shop.scaleWorld.adBanner.activeSelf);
	}

	[Fact]
	public void OwnedPurchaseWithAPriceThanksAndRemovesTheAds() {
		var shop = Shop();
		Scene.TouchButton("RemoveAds", 100f, 100f, shop.BuyRemoveAds);
		UnityPurchasing.prices[removeAdsId] = "$0.99";
		Host.Wait(0.3f);
		Assert.True(shop.scaleWorld.adBanner.activeSelf);
		// Owned only after launch, so the banner was shown first; the purchase then gets a
		// receipt.
		UnityPurchasing.owned.Add(removeAdsId);
		Tap(100f, 100f);
		Assert.Contains("once-off payment of:\n$0.99\n", Scene.Shown().bodyText.text);
		Scene.Press(true);
		Host.Frame();
		Assert.Equal(("Thank you", false), (Scene.Shown().title.text, shop.scaleWorld.adBanner.activeSelf));
	}

	[Fact]
	public void AtLaunchAnOwnedReceiptKeepsAdsOffAndNoInternetTriesAgainIn5Seconds() {
		var shop = Shop();
		UnityPurchasing.owned.Add(removeAdsId);
		Host.Wait(2f);
		Assert.False(shop.scaleWorld.adBanner.activeSelf);

		shop = Shop();
		// No internet during the first second. The banner is still hidden at 5 s and shown by 5.5
		// s.
		Application.internetReachability = NetworkReachability.NotReachable;
		Host.Wait(1f);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Host.Wait(4f);
		Assert.False(shop.scaleWorld.adBanner.activeSelf);
		Host.Wait(0.5f);
		Assert.True(shop.scaleWorld.adBanner.activeSelf);
	}

	[Fact]
	public void RestoreReachesTheStoreOnlyOnApplePlatforms() {
		var shop = Shop();
		Scene.TouchButton("Restore", 100f, 100f, shop.RestorePurchases);
		UnityPurchasing.owned.Add(removeAdsId);
		// On Linux the tap brings no message. On iPhone the store restores the owned product and a
		// thank-you message opens.
		Application.platform = RuntimePlatform.LinuxPlayer;
		Host.Wait(0.3f);
		Tap(100f, 100f);
		Host.Frame();
		Assert.Null(Scene.Shown());
		Application.platform = RuntimePlatform.IPhonePlayer;
		Host.Wait(1f);
		Tap(100f, 100f);
		Host.Frame();
		Assert.Equal("Thank you", Scene.Shown().title.text);
	}
}
