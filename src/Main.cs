/*
 * Runs the game as one scene-wide singleton: it holds inspector references, keeps scores, credits
 * and the premium flag in the settings store and per-launch flags in the session store, and
 * applies remote values from the config store. Start subscribes to store, purchase, achievement
 * and social notifications, applies all config and settings, then enters MenuState. Every frame
 * Update sends "Update" to the nested state machine, and Escape sends "Back". UI buttons call
 * UiTrigger, which runs app-wide actions and then forwards the trigger to the current state. The
 * "love" setting decides whether ads run, and purchase, coupon and consume results all set it.
 */
using OnePF;
using Fenvaria;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// RequireComponent ensures Awake's GetComponent finds an AudioSource, which PlayGhostHowl and the
/// play state use for one-shot sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Main : MonoBehaviour
{
    // #Refs #Refstart #Set references via the inspector here.
    public Player player;
    public MainCamera mainCamera;
    public Track track;

    [Header("Stores")]
    public Store settings;
    public Store session;
    public Store config;

    [Header("Managers")]
    public ProcedureManager procedureManager;
    public AdManager adManager;
    public IABManager iabManager;
    public CouponManager coupons;
    public SocialManager socialManager;
    public AchievementsManager achievementsManager;
    public ColorManager colorManager;

    [Header("Ui")]
    public RectTransform menuLayer;
    public PageSwitcher pageSwitcher;
    public RectTransform blankPage;
    public RectTransform titlePage;
    public RectTransform optionsPage;
    public RectTransform gameplayPage;
    public RectTransform gameoverPage;
    public RectTransform pauseLayer;
    public RectTransform quitLayer;
    public RectTransform rewardedVideoLayer;
    public Image hellometer;
    public AchievementMessage achievementMessage;
    public Sprite kingOfHellAchievementIcon;
    public GameObject gameplayPageControlsHelpLayer;
    /// <summary>
    /// Set to true only after the five-second help hider finishes, and reset nowhere in this class,
    /// so the controls help layer is shown at most once per launch.
    /// </summary>
    bool gameplayHelpShown = false;

    [Header("Ui / Coupons Page")]
    public RectTransform couponsPage;
    public Text couponsPageLabel;
    public InputField couponsPageInputField;
    public Button couponsPageRedeemButton;
    public Button couponsPageGetButton;

    [Header("Ui / Feedback Requester")]
    public FeedbackRequester feedbackRequester;

    [Header("Fx")]
    public GameObject ombraExplodes1;
    public GameObject ombraExplodes2;
    public GameObject gemCollect;
    public GameObject floatingText;
    public GameObject sparksFx1;
    public GameObject sparksFx2;

    [Header("Prefabs")]
    public GameObject continueMarker;

    [Header("Audio Clips")]
    public AudioClip ghostHowl;
    public AudioClip danger1;
    public AudioClip evilLaugh;

    /// <summary>
    /// Assigned in Awake; the nested state classes reach Main only through this property.
    /// </summary>
    public static Main instance { get; private set; }

    #region Public settings accessors

    /// <summary>
    /// Reads 0 when the key is missing. The private setter means only UpdateHighscore writes it,
    /// and only upward: with a stored 120, a score of 90 leaves it unchanged and 150 stores 150.
    /// </summary>
    public int highscore { get { return settings.Get<int>("highscore", 0); } private set { settings.Set<int>("highscore", value); } }
    public void UpdateHighscore(int score) { if (score > highscore) { highscore = score; } }
    public int longestrun { get { return settings.Get<int>("longestrun", 0); } private set { settings.Set<int>("longestrun", value); } }
    public void UpdateLongestRun(int meters) { if (meters > longestrun) { longestrun = meters; } }
    public int credits { get { return settings.Get<int>("credits", 0); } private set { settings.Set<int>("credits", value); } }
    /// <summary>
    /// Credits have no floor here; the only caller that takes credits is ContinueRunState, which
    /// GameoverState enters only after checking credits &gt; 0.
    /// </summary>
    public void GiveCredits(int n) { credits += n; UpdateCanContinueRun(); }
    public void TakeCredits(int n) { credits -= n; UpdateCanContinueRun(); }

    #endregion Public settings accessors

    #region Public session accessors

    public bool canContinueRun { get { return session.Get<bool>("canContinueRun", false); } private set { session.Set<bool>("canContinueRun", value); } }
    /// <summary>
    /// The result depends on the continue count and on config, not on credits. With
    /// MaxContinuesPerRun = 2: after 0 or 1 continues it is true, after 2 it is false. If the
    /// config key is missing, the default of 0 makes it always false.
    /// </summary>
    public void UpdateCanContinueRun() { canContinueRun = (continuesUsedDuringCurrentRun < config.Get<int>("MaxContinuesPerRun", 0)); }

    public bool canShowRewardedVideo { get { return session.Get<bool>("canShowRewardedVideo", false); } set { session.Set<bool>("canShowRewardedVideo", value); } }
    /// <summary>
    /// Caches the rewarded-video manager's answer in the session store; MenuState and GameoverState
    /// refresh it when they enter.
    /// </summary>
    public void UpdateCanShowRewardedVideo() { this.canShowRewardedVideo = rewardedVideoManager.CanRun(); }

    /// <summary>
    /// Flips the persistent recReplay flag and clears the session's hasRecReplay, so no recording
    /// is treated as available after the toggle.
    /// </summary>
    void ToggleRecReplay() { bool b = !settings.Get<bool>("recReplay", false); settings.Set<bool>("recReplay", b); session.Set<bool>("hasRecReplay", false); }

    #endregion Public session accessors

    #region Public temporary accessors (do not touch store)

    /// <summary>
    /// Filled by the recording callbacks below: OnReadyForRecording creates the texture once, and
    /// OnThumbnailReady replaces it.
    /// </summary>
    public Texture2D thumbnailTexture { get; private set; }
    public bool thumbnailIsPortrait { get; private set; }
    public AudioSource audioSource { get; private set; }
    public void PlayGhostHowl() { audioSource.PlayOneShot(ghostHowl); }

    #endregion Public temporary accessors (do not touch store)

    #region Everyplay

    [Header("Everyplay")]
    public RawImage thumbnailImage;

    #endregion Everyplay

    #region Google analytics

    [Header("Google Analytics")]
    public GoogleAnalyticsV4 googleAnalytics;

    #endregion Google analytics

    #region Rewarded Video

    [Header("Rewarded Video")]
    public RewardedVideoManager rewardedVideoManager;

    int Video_Ad_Hits = 0;
    /// <summary>
    /// Set to true by VideoAdState just before it shows a rewarded video.
    /// </summary>
    bool Video_Ad_Already_Showed = false;

    #endregion Rewarded Video

    /// <summary>
    /// Reset to 0 when a fresh run starts in PlayState and incremented by ContinueRunState;
    /// UpdateCanContinueRun compares it with the configured maximum.
    /// </summary>
    int continuesUsedDuringCurrentRun;

    /// <summary>
    /// Created in Awake and first entered in Start, so triggers sent before Start have no current
    /// state to reach.
    /// </summary>
    ObjectStateMachine<Main> machine;

    float _thumbnailTime;
    public float thumbnailInterval = 5.0f;

    public int thumbnailWidth; // set this manually in the inspector

    bool _paused;

    /// <summary>
    /// Assigns instance before anything else, so the nested states and other components that read
    /// Main.instance find it.
    /// </summary>
    void Awake()
    {
        instance = this;
        machine = new ObjectStateMachine<Main>(this);
        Tr.LoadFromTextAsset("translations");
        audioSource = GetComponent<AudioSource>();

        // Clear some flags in session store
        session.Set("readyForRecording", false);
        session.Set("hasRecReplay", false);
        session.Set("gpgConnected", false);

        SocialNetworksUtils.facebookName = "ElvezaStudios";
        SocialNetworksUtils.facebookPageId = "YOUR_FACEBOOK_PAGE_ID";
        SocialNetworksUtils.twitterName = "ElvezaStudios";

        // The player stays inactive until PlayState.DoActuallyPlay activates it after the track is
        // built.
        player.gameObject.SetActive(false);
    }

    void Start()
    {
        // Any stored version below 200, including the default 0 on a first launch, resets
        // controlsFullscreen to false and records 202. A stored 200 or 201 takes the else branch
        // and the stored version is not rewritten.
        int newAppVersion = 202;
        int currentAppVersion = settings.Get<int>("app.version", 0);
        if (currentAppVersion < 200)
        {
            Log.print("[u] Upgrading from version " + currentAppVersion + " to " + newAppVersion);

            settings.Set("controlsFullscreen", false);
            settings.Set("app.version", newAppVersion);
        }
        else
        {
            Log.print("[u] App has not been updated");
        }

        // Receive config changes
        config.changed += HandleConfigChanged;
        // Receive settings changes
        settings.changed += HandleSettingsChanged;
        // Logs one boot event, then a second one that marks the launch as premium or free.
        instance.googleAnalytics.LogEvent("App", "Boot", string.Empty, 0L);
        Log.print("[i] Starting AdManager");

        // Centrally handle ads
        CheckLove();
        // - Premium users
        if (settings.Get<bool>("love", false))
        {
            instance.googleAnalytics.LogEvent("App", "BootPremium", string.Empty, 0L);
        }
        else
        {
            instance.googleAnalytics.LogEvent("App", "BootFree", string.Empty, 0L);
        }

        // Listen to iabmanager notifications (purchases, etc)
        iabManager.notify += HandleIABManagerNotify;
        // Listen to achievementsmanager notifications (unlocked achievement, failures, etc)
        achievementsManager.notify += HandleAchievementsManagerNotify;

        socialManager.notify += HandleSocialManagerNotify;

        // Config
        ApplyConfig();

        // Settings
        ApplySettings();

        // Entered last, after listeners, config and settings are in place, because MenuState may
        // log in and the title page may hit ads right away.
        machine.Enter(new MenuState());
    }

    /// <summary>
    /// Each newly achieved achievement triggers a full re-report of scores and unlocked
    /// achievements; other messages are ignored.
    /// </summary>
    void HandleAchievementsManagerNotify(AchievementsManager.Message what, object[] args)
    {
        if (what == AchievementsManager.Message.Achieved)
        {
            ReportProgressesAndScoresToSocialManager();
        }
    }

    /// <summary>
    /// Connected stores gpgLoginAtStartup so MenuState logs in automatically on the next launch;
    /// Disconnected clears it, along with the session flag.
    /// </summary>
    void HandleSocialManagerNotify(SocialManager.Message what, object[] args)
    {
        if (what == SocialManager.Message.Connected)
        {
            settings.Set("gpgLoginAtStartup", true);
            session.Set("gpgConnected", true);
            ReportProgressesAndScoresToSocialManager();
        }
        else if (what == SocialManager.Message.Disconnected)
        {
            settings.Set("gpgLoginAtStartup", false);
            session.Set("gpgConnected", false);
        }
    }

    /// <summary>
    /// Reads the highscore straight from settings as a long. A score of 0 reports nothing; a
    /// positive score goes to the main leaderboard, and also to the second leaderboard when the
    /// player is king of hell. Every achieved achievement with a non-empty Google Play id is
    /// unlocked again on each call, which happens on connect, on each achievement and at every game
    /// over.
    /// </summary>
    void ReportProgressesAndScoresToSocialManager()
    {
        Log.print("[i] Reporting progresses and scores to social manager...");
        // Report scores
        long highscore = settings.Get<int>("highscore", 0);
        if (highscore > 0)
        {
            socialManager.ReportScore("YOUR_HIGHSCORE_LEADERBOARD_ID", highscore);
            if (instance.player.isKingOfHell)
            {
                socialManager.ReportScore("YOUR_KING_OF_HELL_LEADERBOARD_ID", highscore);
            }
        }

        // Report achievements
        foreach (Achievement a in achievementsManager.achievements)
        {
            if (!string.IsNullOrEmpty(a.googlePlayId) && a.hasBeenAchieved)
            {
                socialManager.UnlockAchievement(a.googlePlayId);
            }
        }
    }

    /// <summary>
    /// haveAds is always the inverse of the "love" setting, read with false as the default.
    /// </summary>
    void CheckLove()
    {
        bool premium = settings.Get<bool>("love", false);

        if (!premium)
        {
            adManager.haveAds = true;
        }
        else
        {
            adManager.haveAds = false;
        }
    }

    void HandleConfigChanged(string key)
    {
        ApplyConfig(key);
    }

    /// <summary>
    /// A null key applies every block; a named key runs only its matching block. For example,
    /// "ColorManager.offset" updates only colorManager.offset. Any other key only writes the log
    /// line. Each Get supplies the default used when the key is absent, such as 250 for
    /// changeDistance.
    /// </summary>
    void ApplyConfig(string key = null)
    {
        bool all = (key == null);
        if (all)
        {
            Log.print("[i] Applying remote configuration from Config store");
        }
        else
        {
            Log.print("[i] Config key " + key + " changed");
        }
        // SocialNetworksUtils
        if (all || key == "SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme")
        {
            SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme = config.Get<bool>("SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme", false);
        }
        // AdManager
        if (all || key == "admanager")
        {
            adManager.Configure(config.Get<XElement>("admanager", null));
        }
        // ColorManager
        if (all || key == "ColorManager.offset")
        {
            colorManager.offset = config.Get<int>("ColorManager.offset", 0);
        }
        if (all || key == "ColorManager.changeDaily")
        {
            colorManager.changeDaily = config.Get<bool>("ColorManager.changeDaily", true);
        }
        if (all || key == "ColorManager.changeDistance")
        {
            colorManager.changeDistance = config.Get<float>("ColorManager.changeDistance", 250f);
        }
    }

    void HandleSettingsChanged(string key)
    {
        ApplySettings(key);
    }

    /// <summary>
    /// A null key takes the "effects" branch, which sets AudioListener.volume to 1 when effects are
    /// on and 0 when off. Because "love" sits in the else branch, only a change to that single key
    /// reaches CheckLove; Start calls CheckLove on its own.
    /// </summary>
    void ApplySettings(string key = null)
    {
        bool all = (key == null);
        if (all || key == "effects")
        {
            AudioListener.volume = settings.Get<bool>("effects", false) ? 1f : 0f;
        }
        // React to key 'love'
        else if (all || key == "love")
        {
            CheckLove();
        }
    }

    /// <summary>
    /// Each purchase message that carries a sku has it as args[0]. An inventory refresh with a
    /// "premium" purchase, a successful "premium" purchase and a redeemed coupon all set "love" to
    /// true, while only a successful consume of "premium" sets it to false. The change then passes
    /// through settings.changed to ApplySettings and CheckLove, which turn ads on or off.
    /// </summary>
    void HandleIABManagerNotify(IABManager.Message what, object[] args)
    {
        if (what == IABManager.Message.InventoryRefreshed)
        {
            if (iabManager.inventory != null)
            {
                Purchase love = iabManager.inventory.GetPurchase("premium");
                if (love != null)
                {
                    settings.Set("love", true);
                }
                else
                {
                    // Missing premium key, don't do anything
                }
            }
            else
            {
                // Nil inventory, don't do anything
            }
        }
        else if (what == IABManager.Message.PurchaseSucceeded)
        {
            string sku = (string)args[0];
            Log.print("[i] Purchase succeeded, sku: " + sku);
            Log.print("[i] inventory now: " + iabManager.inventory.ToString());
            // Premium user
            if (sku == "premium")
            {
                settings.Set("love", true);
            }
            else
            {
                Log.print("[!] Purchased unhandled sku " + sku + ", ignoring");
            }
        }
        else if (what == IABManager.Message.PurchaseFailed)
        {
            string sku = (string)args[0];

            Log.print("[i] Purchase failed, sku: " + sku);
        }
        else if (what == IABManager.Message.ConsumeSucceeded)
        {
            string sku = (string)args[0];
            Log.print("[i] Consume succeeded, sku: " + sku);
            if (sku == "premium")
            {
                settings.Set("love", false);
            }
            else
            {
                Log.print("[!] Consumed unhandled sku " + sku + ", ignoring");
            }
        }
        else if (what == IABManager.Message.ConsumeFailed)
        {
            string sku = (string)args[0];

            Log.print("[i] Consume failed, sku: " + sku);
        }
        else
        {
            // Unhandled message, ignore
        }
    }

    /// <summary>
    /// Stores the recording-ready flag and builds the thumbnail texture only the first time. Its
    /// height is the inspector width scaled by the short side over the long side of the screen: on
    /// 1920x1080 with thumbnailWidth 400, the ratio is 0.5625 and the height is 225.
    /// </summary>
    void OnReadyForRecording(bool b)
    {
        Log.print("Everyplay ready for recording ->" + b);
        session.Set("readyForRecording", b);
        if (thumbnailTexture == null)
        {
            float sizeRatio = (float)Mathf.Min(Screen.width, Screen.height) / Mathf.Max(Screen.width, Screen.height);
            int thumbnailHeight = (int)(thumbnailWidth * sizeRatio);
            thumbnailTexture = new Texture2D(thumbnailWidth, thumbnailHeight, TextureFormat.ARGB32, false);
            thumbnailTexture.wrapMode = TextureWrapMode.Clamp;
            Log.print("[i] EveryplayHelper: thumbnail texture size: " + thumbnailWidth + "x" + thumbnailHeight);

            thumbnailImage.texture = thumbnailTexture;
        }
    }

    void OnRecordingStarted()
    {
    }

    /// <summary>
    /// Portrait thumbnails are rotated -90 degrees about the view axis and shrunk to 0.75;
    /// landscape ones get unit scale and no rotation. SetNativeSize then resizes the image to the
    /// texture.
    /// </summary>
    void OnRecordingStopped()
    {
        if (thumbnailIsPortrait)
        {
            thumbnailImage.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            thumbnailImage.transform.localRotation = Quaternion.AngleAxis(-90f, Vector3.forward);
        }
        else
        {
            thumbnailImage.transform.localScale = new Vector3(1.0f, 1.0f, 1f);
            thumbnailImage.transform.localRotation = Quaternion.identity;
        }
        thumbnailImage.texture = thumbnailTexture;
        thumbnailImage.SetNativeSize();
    }

    /// <summary>
    /// Only stores the texture and its orientation; the image shows them at the next
    /// OnRecordingStopped.
    /// </summary>
    void OnThumbnailReady(Texture2D texture, bool portrait)
    {
        thumbnailTexture = texture;
        thumbnailIsPortrait = portrait;
    }

    /// <summary>
    /// The per-frame "Update" trigger is the clock for ContinueRunState's countdown and for the ad
    /// timeout in WaitForAdUnitToClose.
    /// </summary>
    void Update()
    {
        machine.Trigger("Update");

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            machine.Trigger("Back");
        }
    }

    /// <summary>
    /// Entry point for UI buttons; it logs the current state's type name before handling the
    /// trigger.
    /// </summary>
    public void UiTrigger(string trigger)
    {
        Log.print("state:" + machine.currentState.GetType().Name + " uitrigger:" + trigger);
        Trigger(trigger);
    }

    /// <summary>
    /// App-wide actions (social UIs, store page, purchase, social links) run here whatever the
    /// state. Every trigger, handled here or not, is then forwarded to the state machine, so a
    /// state can react to the same name.
    /// </summary>
    public void Trigger(string trigger, params object[] args)
    {
        // Gui -> Specific Spectaculous calls
        if (trigger == "Achievements")
        {
            socialManager.ShowAchievementsUI();
        }
        else if (trigger == "Leaderboard")
        {
            socialManager.ShowLeaderboardUI();
        }
        else if (trigger == "SignOutFromGooglePlayGames")
        {
            socialManager.Logout();
        }
        else if (trigger == "RateApp")
        {
            Application.OpenURL("market://details?id=com.elvezastudios.ZigZagInHell");
        }
        else if (trigger == "RemoveAds")
        {
            Log.print("[i] Clicked RemoveAds button");
            // Starts a purchase only for non-premium users; the result comes back through
            // HandleIABManagerNotify.
            if (!settings.Get<bool>("love", false))
            {
                iabManager.Purchase("premium");
            }
        }
        else if (trigger == "facebook")
        {
            SocialNetworksUtils.OpenFacebook();
        }
        else if (trigger == "twitter")
        {
            SocialNetworksUtils.OpenTwitter();
        }
        else if (trigger == "googleplus")
        {
            Application.OpenURL("http://google.com/+ElvezaStudios");
        }
        else if (trigger == "ShowSite")
        {
            Application.OpenURL("http://www.elvezastudios.example");
        }
        else if (trigger == "DebugResetCoupons")
        {
            // Consumes every coupon and clears premium; through settings.changed this turns ads
            // back on.
            coupons.ConsumeAllCoupons();
            settings.Set("love", false);
        }

        machine.Trigger(trigger, args);
    }

    /// <summary>
    /// A fresh run rebuilds the track; a continue keeps the current track and only resets the
    /// player, passing the flag on.
    /// </summary>
    public void Reset(bool cont = false)
    {
        if (!cont)
        {
            track.Reset();
        }
        player.Reset(cont);
    }

    /// <summary>
    /// Spawns the text 5 units above the point at scale 0.01. Over 0.3 s it grows to 0.3, over 2 s
    /// it rises one more unit with ease-out, and over 2.3 s it fades to zero alpha.
    /// </summary>
    public void DoFloatingText(string text, Vector3 where)
    {
        GameObject textObject = Instantiate(instance.floatingText);
        textObject.transform.position = where + 5f * Vector3.up;
        textObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        // Make sure this is active for iOS, iPhone5 crashes otherwise
        textObject.SetActive(true);

        FloatingText ft = textObject.GetComponent<FloatingText>();
        ft.text = text;
        LeanTween.scale(textObject, new Vector3(0.3f, 0.3f, 1f), 0.3f);
        LeanTween.move(textObject, where + 6f * Vector3.up, 2f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.alpha(textObject, 0f, 2.3f);
    }

    /// <summary>
    /// Root menu state: it shows the menu layer, hides gameplay and pause, refreshes the
    /// rewarded-video flag, then enters the title page as a child state. It returns false for every
    /// trigger.
    /// </summary>
    class MenuState : ObjectState<Main>
    {
        public override void OnEnter(params object[] args)
        {
            instance.menuLayer.gameObject.SetActive(true);
            instance.gameplayPage.gameObject.SetActive(false);
            instance.pauseLayer.gameObject.SetActive(false);
            instance.UpdateCanShowRewardedVideo();
            Enter(new TitlePageState());

            if (instance.settings.Get<bool>("gpgLoginAtStartup", false))
            {
                // A failed automatic login clears gpgLoginAtStartup, so later launches stop trying
                // until the user connects again.
                instance.socialManager.Login(delegate(bool ok) {
                    if (!ok)
                    {
                        instance.settings.Set<bool>("gpgLoginAtStartup", false);
                    }
                });
            }
        }

        public override void OnResume(ObjectState<Main> prevState, object retval)
        {
            instance.menuLayer.gameObject.SetActive(true);
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (trigger == "WatchReplays")
            {
            }
            return false;
        }
    }

    /// <summary>
    /// _firstShow belongs to this state object, so the ghost howl plays only on the first OnEnter
    /// of each TitlePageState. Ads are hit only after the page transition finishes and are left on
    /// exit or suspend.
    /// </summary>
    class TitlePageState : ObjectState<Main>
    {
        bool _firstShow = true;
        public override void OnEnter(params object[] args)
        {
            instance.pageSwitcher.Show(instance.titlePage, true, delegate() {
                if (instance.adManager.haveAds)
                {
                    instance.adManager.Hit("titlescreen");
                }
                if (_firstShow)
                {
                    _firstShow = false;
                    instance.PlayGhostHowl();
                }
            });
        }

        public override void OnExit()
        {
            instance.adManager.Leave();
        }

        public override void OnSuspend(ObjectState<Main> nextState)
        {
            instance.adManager.Leave();
        }

        public override void OnResume(ObjectState<Main> prevState, object retval)
        {
            instance.pageSwitcher.Show(instance.titlePage, false, delegate() {
                if (instance.adManager.haveAds)
                {
                    instance.adManager.Hit("titlescreen");
                }
            });
        }

        /// <summary>
        /// While the page switcher is animating, every trigger is swallowed, so a quick double tap
        /// cannot enter two states. Options, Back and RedeemCoupon enter child states that come
        /// back here through Exit and OnResume.
        /// </summary>
        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (instance.pageSwitcher.isTransitioning)
            {
                return true;
            }
            if (trigger == "Play")
            {
                Enter(new PlayState());
            }
            else if (trigger == "Options")
            {
                Enter(new OptionsPageState());
                return true;
            }
            else if (trigger == "Back")
            {
                Enter(new ConfirmQuitState());
                return true;
            }
            else if (trigger == "RedeemCoupon")
            {
                Enter(new CouponsPageState());
                return true;
            }
            else if (trigger == "ShowRewardedVideo")
            {
                // Runs the rewarded video only if the manager allows it, but reports the trigger
                // as handled either way.
                if (instance.rewardedVideoManager.CanRun())
                {
                    instance.rewardedVideoManager.Run();
                }
                return true;
            }
            return false;
        }
    }

    class CouponsPageState : ObjectState<Main>
    {
        /// <summary>
        /// Resets the label to the call-to-action text and clears the input each time the page is
        /// entered, so results from an earlier attempt do not linger.
        /// </summary>
        public override void OnEnter(params object[] args)
        {
            instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.cta");
            instance.couponsPageInputField.text = string.Empty;

            instance.pageSwitcher.Show(instance.couponsPage, true, delegate() { });
        }

        public override void OnExit()
        {
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (instance.pageSwitcher.isTransitioning)
            {
                return true;
            }
            if (trigger == "GetCoupon")
            {
                // The URL comes from config; if the key is missing nothing opens.
                string url = instance.config.Get<string>("Coupons.GetCouponUrl", null);
                if (url != null)
                {
                    Log.print("[i] Get coupon, opening url " + url);
                    Application.OpenURL(url);
                }
                return true;
            }
            else if (trigger == "RedeemCoupon")
            {
                string code = instance.couponsPageInputField.text;
                Log.print("[i] Redeem coupon code: [" + code + "]");
                // Empty input is ignored. Otherwise RedeemState is entered on top of this page,
                // and its result stays shown in couponsPageLabel after it exits.
                if (!string.IsNullOrEmpty(code))
                {
                    Enter(new RedeemState(code));
                }
                return true;
            }
            else if (trigger == "Back")
            {
                Exit();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Checks the code locally with CanRedeem first. On a local error, the failure handler runs at
    /// once and no events are subscribed. Otherwise it subscribes and calls Redeem, and one of the
    /// handlers later sets the label and exits. OnExit unsubscribes both handlers; removing a
    /// handler that was never added does nothing in C#.
    /// </summary>
    class RedeemState : ObjectState<Main>
    {
        public readonly string code;
        public RedeemState(string code)
        {
            this.code = code;
        }
        public override void OnEnter(params object[] args)
        {
            instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.wait");
            CouponManager.Error e = instance.coupons.CanRedeem(code);
            if (e != CouponManager.Error.None)
            {
                HandleRedeemFailed(code, e);
                return;
            }
            else
            {
                instance.coupons.redeemSuccess += HandleRedeemSuccess;
                instance.coupons.redeemFailed += HandleRedeemFailed;
                instance.coupons.Redeem(code);
            }
        }

        public override void OnExit()
        {
            instance.coupons.redeemSuccess -= HandleRedeemSuccess;
            instance.coupons.redeemFailed -= HandleRedeemFailed;
        }

        void HandleRedeemSuccess(string code, string payload)
        {
            // Only the payload "remove-ads" grants anything: it sets "love", which turns ads off.
            // Any other payload only shows the no-payload message.
            if (payload == "remove-ads")
            {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.ads-removed");
                instance.settings.Set("love", true);
            }
            else
            {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.no-payload");
            }

            Exit();
        }

        void HandleRedeemFailed(string code, CouponManager.Error error)
        {
            switch (error)
            {
                case CouponManager.Error.AlreadyRedeemed:
                    instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.already-redeemed");
                    break;
                case CouponManager.Error.InvalidCode:
                    instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.invalid");
                    break;
                case CouponManager.Error.Unknown:
                    instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.unknown");
                    break;
                case CouponManager.Error.Expired:
                    instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.expired");
                    break;
                // Any error value not listed above, including a network or server failure, shows
                // the generic message.
                default:
                    instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.network-or-server-error");
                    break;
            }

            Exit();
        }
    }

    /// <summary>
    /// Overlays the quit layer without switching pages; Exit hides it again and returns to the
    /// state below. Only ConfirmQuit and CancelQuit are handled.
    /// </summary>
    class ConfirmQuitState : ObjectState<Main>
    {
        public override void OnEnter(params object[] args)
        {
            instance.quitLayer.gameObject.SetActive(true);
        }

        public override void OnExit()
        {
            instance.quitLayer.gameObject.SetActive(false);
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (instance.pageSwitcher.isTransitioning)
            {
                return true;
            }
            if (trigger == "ConfirmQuit")
            {
                Application.Quit();
                return true;
            }
            else if (trigger == "CancelQuit")
            {
                Exit();
                return true;
            }
            return false;
        }
    }

    class OptionsPageState : ObjectState<Main>
    {
        /// <summary>
        /// Shows the options page; Back exits and returns to the title page.
        /// </summary>
        public override void OnEnter(params object[] args)
        {
            instance.pageSwitcher.Show(instance.optionsPage, true, delegate() { });
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (instance.pageSwitcher.isTransitioning)
            {
                return true;
            }
            // Each toggle flips a boolean in settings and returns false. The "effects" toggle
            // reaches AudioListener.volume through settings.changed and ApplySettings.
            if (trigger == "Back")
            {
                Exit();
                return true;
            }
            else if (trigger == "ToggleMusic")
            {
                instance.settings.Set("music", ! instance.settings.Get<bool>("music", false));
            }
            else if (trigger == "ToggleEffects")
            {
                instance.settings.Set("effects", ! instance.settings.Get<bool>("effects", false));
            }
            else if (trigger == "ToggleControlsRighthanded")
            {
                instance.settings.Set("controlsRighthanded", ! instance.settings.Get<bool>("controlsRighthanded", false));
            }
            else if (trigger == "ToggleRecReplay")
            {
                instance.ToggleRecReplay();
            }
            else if (trigger == "ToggleControlsFullscreen")
            {
                instance.settings.Set("controlsFullscreen", !instance.settings.Get<bool>("controlsFullscreen", false));
            }
            return false;
        }
    }

    class PlayState : ObjectState<Main>
    {
        /// <summary>
        /// cont = true marks a continue after game over: the continue countdown runs first, and the
        /// track is not rebuilt.
        /// </summary>
        public PlayState(bool cont = false)
        {
            _continue = cont;
        }

        public override void OnEnter(params object[] args)
        {
            instance.colorManager.playGhostHowlOnThemeChange = true;

            // The hellometer is emptied on every entry, including continues.
            instance.hellometer.fillAmount = 0f;

            instance.pageSwitcher.Show(instance.gameplayPage, true, delegate() {
                // Runs only after the gameplay page transition. A continue enters ContinueRunState
                // on top of this state and waits for it to finish in OnResume. A fresh run resets
                // the continue count before canContinueRun is recomputed.
                if (_continue)
                {
                    Enter(new ContinueRunState());
                }
                else
                {
                    instance.continuesUsedDuringCurrentRun = 0;
                    instance.UpdateCanContinueRun();
                    DoActuallyPlay();
                }
            });
        }

        /// <summary>
        /// DoActuallyPlay runs only when the countdown state ends, so a continue starts only after
        /// its three seconds.
        /// </summary>
        public override void OnResume(ObjectState<Main> prevState, object retval)
        {
            if (prevState is ContinueRunState)
            {
                DoActuallyPlay();
            }
        }

        /// <summary>
        /// Order matters: Reset (which rebuilds the track only on a fresh run) runs before
        /// CreateNeededParts, and the player is activated last. The help overlay appears only with
        /// fullscreen controls and only until its first five-second display has finished.
        /// </summary>
        void DoActuallyPlay()
        {
            _startTime = Time.time;
            instance.Reset(_continue);
            instance.track.CreateNeededParts();
            instance.player.gameObject.SetActive(true);

            if (instance.settings.Get<bool>("controlsFullscreen", false) && !instance.gameplayHelpShown)
            {
                instance.gameplayPageControlsHelpLayer.SetActive(true);

                ProcedureSequence gameplayHelpHider = new ProcedureSequence(
                    new ProcedureWaitForSeconds(5.0f),
                    new ProcedureAction(delegate(){
                        instance.gameplayPageControlsHelpLayer.SetActive(false);
                        instance.gameplayHelpShown = true;
                    })
                );

                gameplayHelpHider.Start();
            }
        }

        public override void OnExit()
        {
            long ms = Mathf.RoundToInt((Time.time - _startTime) * 1000f);
        }

        /// <summary>
        /// Guarded against a repeated call. A timeScale of 0 stops scaled time for gameplay until
        /// Unpause restores it to 1.
        /// </summary>
        void Pause()
        {
            if (_paused) return;
            instance.pauseLayer.gameObject.SetActive(true);
            _paused = true;

            Time.timeScale = 0f;
        }

        void Unpause()
        {
            if (! _paused) return;
            instance.pauseLayer.gameObject.SetActive(false);
            _paused = false;

            Time.timeScale = 1f;
        }

        /// <summary>
        /// _aborting is set before the player dies, so a "Died" trigger arriving during the abort
        /// does not lead to GameoverState. Unpause runs first so time is running again, and Exit
        /// then returns to the menu state below.
        /// </summary>
        void Abort()
        {
            _aborting = true;
            Unpause();
            instance.player.Die(0);
            Exit();
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (instance.pageSwitcher.isTransitioning)
            {
                return true;
            }
            // A normal death switches to GameoverState with GoTo; during an abort the trigger
            // falls through and is reported as unhandled.
            if (trigger == "Died")
            {
                if (! _aborting)
                {
                    GoTo(new GameoverState());
                    return true;
                }
            }
            else if (trigger == "KingOfHell")
            {
                instance.audioSource.PlayOneShot(instance.evilLaugh);
                instance.audioSource.PlayOneShot(instance.danger1, .5f);
                instance.achievementMessage.Show(5f, Tr.anslate(".KING-OF-HELL"), instance.kingOfHellAchievementIcon);
            }
            else if (trigger == "Resume")
            {
                Unpause();
                return true;
            }
            else if (trigger == "Abort")
            {
                Abort();
                return true;
            }
            else if (trigger == "Back")
            {
                // Back, whether from Escape or the UI, toggles between paused and running.
                if (! _paused)
                {
                    Pause();
                }
                else
                {
                    Unpause();
                }
                return true;
            }
            return false;
        }

        float _startTime;
        bool _continue;
        bool _paused;
        bool _aborting;
    }

    /// <summary>
    /// A three-second pause before a continued run. The camera tracks the player's safe position,
    /// and a marker is placed there, parented to that track part. When the countdown ends, Exit
    /// lets PlayState resume and call DoActuallyPlay.
    /// </summary>
    class ContinueRunState : ObjectState<Main>
    {
        float _endTime;

        public override void OnEnter(params object[] args)
        {
            // The continue is counted and the credit is taken before the countdown starts.
            // GameoverState checks credits > 0 and canContinueRun before it enters this path.
            instance.continuesUsedDuringCurrentRun ++;
            instance.TakeCredits(1);
            // For example, entered at Time.time 40, the state exits on the first Update after 43.
            _endTime = Time.time + 3f;

            Player.SafePosition safePosition = instance.player.GetSafePosition();
            instance.mainCamera.cameraMode = MainCamera.Mode.TrackTarget;
            instance.mainCamera.target = safePosition.position;

            GameObject marker = Instantiate(instance.continueMarker);
            // The marker joins the track part's hierarchy, then is placed 0.05 above the safe
            // position in world space.
            marker.transform.SetParent(safePosition.trackPart.gameObject.transform, false);
            Vector3 pos = safePosition.position;
            pos.y += 0.05f;
            marker.transform.position = pos;
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (trigger == "Update")
            {
                if (Time.time > _endTime)
                {
                    Exit();
                    return true;
                }
                // Every "Update" is consumed during the countdown, whether or not it has ended.
                return true;
            }
            return false;
        }

        public override void OnExit()
        {
        }
    }

    /// <summary>
    /// Removes every object tagged ContinueMarker, records highscore and longest run (meters
    /// rounded), reports to the social manager, logs the run distance, refreshes the rewarded-video
    /// flag, then shows the game-over page.
    /// </summary>
    class GameoverState : ObjectState<Main>
    {
        public override void OnEnter(params object[] args)
        {
            GameObject[] continueMarkers = GameObject.FindGameObjectsWithTag("ContinueMarker");

            foreach (var marker in continueMarkers)
            {
                Destroy(marker);
            }

            instance.UpdateHighscore(instance.player.score);
            instance.UpdateLongestRun(Mathf.RoundToInt(instance.player.meters));
            instance.ReportProgressesAndScoresToSocialManager();

            long metersLastRun = Mathf.RoundToInt(instance.player.meters);
            instance.googleAnalytics.LogEvent("Game", "Run.Distance", string.Empty, metersLastRun);

            instance.UpdateCanShowRewardedVideo();

            instance.pageSwitcher.Show(instance.gameoverPage, true, null);
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (instance.pageSwitcher.isTransitioning)
            {
                return true;
            }
            // With ads on, a successful Hit on "gameover" waits for the ad to close before the
            // next run; a false result or no ads starts a fresh PlayState right away.
            if (trigger == "PlayAgain")
            {
                if (instance.adManager.haveAds)
                {
                    if (instance.adManager.Hit("gameover"))
                    {
                        GoTo(new WaitForAdUnitToClose());
                    }
                    else
                    {
                        GoTo(new PlayState());
                    }
                }
                else
                {
                    GoTo(new PlayState());
                }
            }
            else if (trigger == "ContinuePlaying")
            {
                // With no credits, or with this run's continues used up, "ContinuePlaying" does
                // nothing and the trigger is not reported as handled.
                if (instance.credits > 0 && instance.canContinueRun)
                {
                    GoTo(new PlayState(true));
                }
                else
                {
                    // No credits
                }
            }
            else if (trigger == "WatchReplay")
            {
            }
            else if (trigger == "ShareReplay")
            {
            }
            else if (trigger == "Back")
            {
                // Back exits to the state below, which is the menu state.
                Exit();
                return true;
            }
            else if (trigger == "ToggleRecReplay")
            {
                instance.ToggleRecReplay();
            }
            else if (trigger == "ShowRewardedVideo")
            {
                if (instance.rewardedVideoManager.CanRun())
                {
                    instance.rewardedVideoManager.Run();
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Shows a rewarded video when the ad manager allows it and starts a fresh run when it closes;
    /// if no video can be shown, it starts the run at once. OnExit clears the close callback so a
    /// later close does not reach this state.
    /// </summary>
    class VideoAdState : ObjectState<Main>
    {
        public override void OnEnter(params object[] args)
        {
            if (instance.adManager.CanShowRewardedVideo())
            {
                instance.Video_Ad_Already_Showed = true;
                instance.adManager.adClosed = OnVideoAdClosed;
                instance.adManager.ShowRewardedVideo();
            }
            else
            {
                Done();
            }
        }

        public override void OnExit()
        {
            instance.adManager.adClosed = null;
        }

        void OnVideoAdClosed()
        {
            Done();
        }

        void Done()
        {
            GoTo(new PlayState());
        }
    }

    /// <summary>
    /// Registers a close callback that starts a fresh run. As a fallback, once one second has
    /// passed and no ad is showing, it starts the run anyway: entered at 10.0, the first Update
    /// after 11.0 with isShowingAd false switches to PlayState. While an ad is showing, it waits
    /// for the callback. OnExit clears the callback.
    /// </summary>
    class WaitForAdUnitToClose : ObjectState<Main>
    {
        float abortTime;

        public override void OnEnter(params object[] args)
        {
            instance.adManager.adClosed = OnAdClosed;
            abortTime = Time.time + 1f;
        }

        public override void OnExit()
        {
            instance.adManager.adClosed = null;
        }

        void OnAdClosed()
        {
            GoTo(new PlayState());
        }

        public override bool OnTrigger(string trigger, params object[] args)
        {
            if (trigger == "Update")
            {
                if (!instance.adManager.isShowingAd && Time.time > abortTime)
                {
                    Log.print("[!] Ad show timed out");
                    GoTo(new PlayState());
                }
            }
            // Returns false for every trigger, including the Update it acted on.
            return false;
        }
    }
}
