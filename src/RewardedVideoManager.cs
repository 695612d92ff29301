/*
 * Runs the popup flow for a rewarded video ad. Run shows a fail popup when no video is available.
 * Otherwise it hooks OnVideoFinished to the ad manager's close callback and offers the video.
 * Accepting starts the ad. Update then waits up to one second for it to appear, and the close
 * callback shows a success or error popup. Every button ends in Finish, which unhooks the
 * callback, clears running and hides the layer.
 */
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;

public class RewardedVideoManager : MonoBehaviour {
	public enum State {
		Idle,
		PrePopup,
		Video,
		PostPopup,
		FailPopup,
	}

	/// <summary>
	/// Set from Run until Finish, so a second Run during a flow is ignored.
	/// </summary>
	public bool running {
		get;
		private set;
	}

	public RectTransform layer;

	[Header("Pre Popup")]
	public RectTransform prePopup;
	public Text prePopupText;

	[Header("Post Popup")]
	public RectTransform postPopup;
	public Text postPopupText;

	[Header("Fail Popup")]
	public RectTransform failPopup;
	public Text failPopupText;

	[Header("Messages")]
	public string offerMessage = "Watch a video and earn 3 credits";
	public string successMessage = "You earned 3 credits";
	public string noVideoMessage = "Sorry, no video ads to show at this time. Try again later!";
	public string videoErrorMessage = "Sorry, we've had a problem showing your video";

	private State _state;

	public State state {
		get {
			return _state;
		}
		private set {
			_state = value;
		}
	}

	/// <summary>
	/// The time by which the ad must have started showing, after which the flow shows an error.
	/// </summary>
	private float abortTime = 0;

	public bool CanRun() {
		return !running;
	}

	public bool HasRewardedVideoToShow() {
		return Main.instance.adManager.CanShowRewardedVideo();
	}

	public void Run() {
		if (!CanRun() ) {
			return;
		}

		layer.gameObject.SetActive(true);
		prePopup.gameObject.SetActive(false);
		postPopup.gameObject.SetActive(false);
		failPopup.gameObject.SetActive(false);

		running = true;

		if (!HasRewardedVideoToShow()) {
			Log.print("doing fail popup");
			DoFailPopup(noVideoMessage);
			return;
		} else {
			// Assigning the callback replaces any earlier listener on the ad manager.
			Main.instance.adManager.adClosed = OnVideoFinished;
			DoPrePopup(offerMessage);
		}
	}

	private void DoFailPopup(string text) {
		state = State.FailPopup;
		failPopupText.text = Tr.anslate(text);
		failPopup.gameObject.SetActive(true);
	}

	public void FailPopupOkButtonClicked() {
		Log.print("fail popup ok button clicked");
		Finish();
	}

	private void DoPrePopup(string text) {
		state = State.PrePopup;
		prePopupText.text = Tr.anslate(text);
		prePopup.gameObject.SetActive(true);
	}

	public void PrePopupOkButtonClicked() {
		Log.print("pre popup ok button clicked");
		DoShowVideo();
	}

	public void PrePopupCancelButtonClicked() {
		Log.print("pre popup cancel button clicked");
		Finish();
	}

	private void DoShowVideo() {
		prePopup.gameObject.SetActive(false);

		state = State.Video;
		// The ad gets one second to start showing before Update gives up.
		abortTime = Time.time + 1;

		Main.instance.adManager.ShowRewardedVideo();
	}

	private void OnVideoFinished() {
		Log.print("RewardedVideoManager OnVideoFinished -> " + Main.instance.adManager.hasReward + " amount:" + Main.instance.adManager.rewardAmount + " currency:" + Main.instance.adManager.rewardCurrency);
		if (Main.instance.adManager.hasReward) {
			DoPostPopup(successMessage);

			// The reward is cleared after crediting, so one video is counted only once.
			Main.instance.GiveCredits(Main.instance.adManager.rewardAmount);

			Main.instance.adManager.ClearReward();
		} else {
			DoFailPopup(videoErrorMessage);
		}
	}

	private void DoPostPopup(string text) {
		state = State.PostPopup;
		postPopupText.text = Tr.anslate(text);
		postPopup.gameObject.SetActive(true);
	}

	public void PostPopupOkButtonClicked() {
		Finish();
	}

	public void Finish() {
		// The close callback is dropped with the flow, so a later ad's close doesn't reach it.
		if (Main.instance.adManager.adClosed == (System.Action)OnVideoFinished) {
			Main.instance.adManager.adClosed = null;
		}
		running = false;
		state = State.Idle;
		layer.gameObject.SetActive(false);
	}

	private void Start() {
		layer.gameObject.SetActive(false);
		prePopup.gameObject.SetActive(false);
		postPopup.gameObject.SetActive(false);
	}

	private void Update() {
		if (state == State.Video) {
			// While the ad isn't showing, this logs every frame until the timeout. The fail popup
			// changes the state, so the check stops after it.
			if (!Main.instance.adManager.isShowingAd) {
				Log.print("[i] waiting for rewarded video to show");
				if (Time.time > abortTime) {
					Log.print("[i] rewarded video timeout");

					DoFailPopup(videoErrorMessage);
				}
			}
		}
	}
}
