// The game's scene, built in code as the engine would load it, with each component's inspector
// fields set as the scene would. Art and sound are blank placeholders.
using System;
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs the scene's root object with its Main component, the two things Program needs after Build.
/// </summary>
public class Scene
{
    public GameObject root;
    public Main main;

    /// <summary>
    /// Searches every descendant, including inactive ones because of the true argument, and returns
    /// the first Button whose object name matches exactly, or null when none does. The buttons
    /// built below all have distinct names, so a name picks out one button.
    /// </summary>
    public Button FindButton(string name)
    {
        return Array.Find(root.GetComponentsInChildren<Button>(true), b => b.name == name);
    }
}

public static class SceneBuilder
{
    /// <summary>
    /// Shared parent for all track parts and prefabs, set at the start of Build. Part and Prefab
    /// read it, so they must only be called after that.
    /// </summary>
    static Transform _prefabs;

    /// <summary>
    /// worldPositionStays is false, so the new object's local position, rotation and scale stay as
    /// given relative to parent. Components are added in the listed order.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent, false);
        foreach (Type type in components)
        {
            g.AddComponent(type);
        }
        return g;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// The cast assumes that adding RectTransform makes it the object's transform. Passing active
    /// false builds the element hidden.
    /// </summary>
    static RectTransform Ui(string name, Transform parent, bool active = true)
    {
        GameObject g = Make(name, parent, typeof(RectTransform));
        g.SetActive(active);
        return (RectTransform)g.transform;
    }

    static Text Label(string name, Transform parent)
    {
        return Ui(name, parent).gameObject.AddComponent<Text>();
    }

    /// <summary>
    /// The listener is wired here once. Program's click command reaches the button by its object
    /// name through Scene.FindButton.
    /// </summary>
    static Button MakeButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Ui(name, parent).gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// A 1x1 texture used whole, with its pivot at the centre and 100 pixels per unit, for slots
    /// that need a sprite but have no art.
    /// </summary>
    static Sprite BlankSprite()
    {
        return Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// The size goes into localScale, so the box collider added afterwards is scaled with the
    /// object. Passing trigger true makes it a trigger volume instead of a solid.
    /// </summary>
    static GameObject Box(string name, Transform parent, Vector3 center, Vector3 size, bool trigger = false)
    {
        GameObject g = Make(name, parent, typeof(MeshRenderer));
        g.transform.localPosition = center;
        g.transform.localScale = size;
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.isTrigger = trigger;
        return g;
    }

    /// <summary>
    /// A track part 4 wide and 10 long along its local +Z, with its floor rising by rise over its
    /// second half (stairs), its in point at the origin and its exits front, left and right.
    /// </summary>
    static TrackPart Part(string name, float rise = 0f, bool allowDirectionChange = true, bool safePoint = true)
    {
        // Parts are made under the inactive _prefabs root, so each one is a dormant template
        // rather than live track.
        GameObject g = Make(name, _prefabs);
        Make("P_IN", g.transform);
        // The front exit sits at the far end, lifted by rise: with rise 0.5 it is at (0, 0.5, 10),
        // and with -0.5 it is at (0, -0.5, 10).
        Make("P_OUT_F", g.transform).transform.localPosition = new Vector3(0f, rise, 10f);
        Make("P_OUT_L", g.transform).transform.localPosition = new Vector3(-2f, rise, 8f);
        Make("P_OUT_R", g.transform).transform.localPosition = new Vector3(2f, rise, 8f);
        // Each floor slab is 1 thick with its top at its step height. This one covers z 0 to 5
        // with its top at 0; the next covers z 5 to 10 with its top at rise.
        Box("Floor", g.transform, new Vector3(0f, -0.5f, 2.5f), new Vector3(4f, 1f, 5f));
        Box("Floor2", g.transform, new Vector3(0f, rise - 0.5f, 7.5f), new Vector3(4f, 1f, 5f));
        // The trap part passes safePoint false. Every other part gets a SafePoint in its middle,
        // at z 5.
        if (safePoint)
        {
            Add<SafePoint>("SafePoint", g.transform).transform.localPosition = new Vector3(0f, 0f, 5f);
        }
        TrackPart part = g.AddComponent<TrackPart>();
        // Lead-in and lead-out parts are built with this false; all other parts keep the default
        // true.
        part.allowDirectionChange = allowDirectionChange;
        return part;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject g = Make(name, _prefabs, typeof(MeshRenderer));
        foreach (Type type in components)
        {
            g.AddComponent(type);
        }
        return g;
    }

    static TrackPreset.Entry Entry(TrackPart part, int weight, TrackPreset.Entry.EntryType type = TrackPreset.Entry.EntryType.Generic)
    {
        // weightMin and weightMax get the same number, so each entry's weight is fixed. Name
        // copies the part object's name.
        return new TrackPreset.Entry { Name = part.name, part = part, enabled = true, entryType = type, weightMin = weight, weightMax = weight };
    }

    static TrackPreset Preset(string name, Transform parent, int minParts, int maxParts, params TrackPreset.Entry[] entries)
    {
        // Each preset gets its own lead-in, lead-out and grace parts, named after it, e.g.
        // Preset1LeadIn. The lead parts have direction change off, while the grace part keeps the
        // defaults.
        TrackPreset preset = Add<TrackPreset>(name, parent);
        preset.leadIn = Part(name + "LeadIn", 0f, false);
        preset.leadOut = Part(name + "LeadOut", 0f, false);
        preset.graceBlock = Part(name + "Grace");
        preset.entries = entries;
        preset.minParts = minParts;
        preset.maxParts = maxParts;
        return preset;
    }

    public static Scene Build()
    {
        GameObject root = new GameObject("Scene");
        // The root stays inactive while objects and fields are set up and is only activated at the
        // end. In Unity terms, this means the components' Awake and OnEnable see a fully wired
        // scene.
        root.SetActive(false);
        Transform r = root.transform;
        _prefabs = Make("Prefabs", r).transform;
        // Deactivated separately as well, so the templates under it stay inactive after the root
        // is activated.
        _prefabs.gameObject.SetActive(false);

        Store settings = Add<Store>("settings", r);
        // Only settings is persistent. It is also the store shared by coupons, social and
        // achievements, so redeemed codes are kept there.
        settings.persistent = true;
        Store session = Add<Store>("session", r);
        Store config = Add<Store>("config", r);
        // The config store's defaults come from the text resource named config. CouponManager
        // reads its redeem URL from this store.
        config.defaultsXml = Resources.Load<TextAsset>("config");

        // Procedure.Start adds itself to ProcedureManager.instance, which is set in the manager's
        // Awake. So this must be active before anything starts a procedure, such as a coupon
        // redeem.
        ProcedureManager procedureManager = Add<ProcedureManager>("ProcedureManager", r);

        RectTransform canvas = Ui("Canvas", r);
        canvas.gameObject.AddComponent<Canvas>();
        // Sized to the screen, which is 1080 by 1920 after Program.Start sets the resolution.
        canvas.sizeDelta = new Vector2(Screen.width, Screen.height);

        AdManager adManager = Add<AdManager>("AdManager", r);
        // The nag screen starts hidden. Its close button reports false to ButtonClicked and its
        // action button reports true.
        NagScreen nag = Ui("NagScreen", canvas, false).gameObject.AddComponent<NagScreen>();
        nag.closeButtonTimeout = 3f;
        nag.actionButtonTimeout = 1f;
        nag.closeButton = MakeButton("NagClose", nag.transform, () => nag.ButtonClicked(false));
        nag.actionButton = MakeButton("NagAction", nag.transform, () => nag.ButtonClicked(true));
        nag.countdownText = Label("Countdown", nag.transform);
        adManager.nagScreens = new NagScreen[] { nag };

        IABManager iabManager = Add<IABManager>("IABManager", r);
        iabManager.skuList = new string[] { "premium" };
        CouponManager coupons = Add<CouponManager>("CouponManager", r);
        coupons.settings = settings;
        coupons.config = config;
        SocialManager socialManager = Add<SocialManager>("SocialManager", r);
        socialManager.store = settings;
        AchievementsManager achievementsManager = Add<AchievementsManager>("AchievementsManager", r);
        achievementsManager.store = settings;
        // Google Play ids for the run achievements, in order from 1000 to 5000 meters, so index i
        // matches the i-th run trigger built below.
        string[] runIds = { GPG_FA_SCHIFO_Constants.achievement_run_for_1000_meters, GPG_FA_SCHIFO_Constants.achievement_run_for_2000_meters,
            GPG_FA_SCHIFO_Constants.achievement_run_for_3000_meters, GPG_FA_SCHIFO_Constants.achievement_run_for_4000_meters,
            GPG_FA_SCHIFO_Constants.achievement_run_for_5000_meters };
        // Six slots: indexes 0 to 4 hold the running achievements and index 5 holds King of Hell.
        achievementsManager.achievements = new Achievement[6];
        for (int i = 0; i < 5; i++)
        {
            // i + 1 gives run-1k up to run-5k. For example, i = 2 gives run-3k, which serves as
            // name, id and trigger alike.
            string trigger = "run-" + (i + 1) + "k";
            achievementsManager.achievements[i] = new Achievement { name = trigger, id = trigger, trigger = trigger, maxTimesAchieved = 1, googlePlayId = runIds[i] };
        }
        achievementsManager.achievements[5] = new Achievement { name = "King of Hell", id = "king_of_hell", trigger = "king_of_hell", maxTimesAchieved = 1, googlePlayId = GPG_FA_SCHIFO_Constants.achievement_become_king_of_hell };
        ColorManager colorManager = Add<ColorManager>("ColorManager", r);
        colorManager.colors = new Color[] { Color.red, new Color(1f, 0.5f, 0f), Color.yellow, Color.gray };
        GoogleAnalyticsV4 googleAnalytics = Add<GoogleAnalyticsV4>("GoogleAnalytics", r);

        RewardedVideoManager video = Add<RewardedVideoManager>("RewardedVideoManager", r);
        video.layer = Ui("RewardedVideoLayer", canvas);
        video.prePopup = Ui("PrePopup", video.layer);
        video.prePopupText = Label("Text", video.prePopup);
        MakeButton("PrePopupOk", video.prePopup, video.PrePopupOkButtonClicked);
        MakeButton("PrePopupCancel", video.prePopup, video.PrePopupCancelButtonClicked);
        video.postPopup = Ui("PostPopup", video.layer);
        video.postPopupText = Label("Text", video.postPopup);
        MakeButton("PostPopupOk", video.postPopup, video.PostPopupOkButtonClicked);
        video.failPopup = Ui("FailPopup", video.layer, false);
        video.failPopupText = Label("Text", video.failPopup);
        MakeButton("FailPopupOk", video.failPopup, video.FailPopupOkButtonClicked);
        FeedbackRequester feedbackRequester = Add<FeedbackRequester>("FeedbackRequester", r);

        Camera camera = Make("Main Camera", r, typeof(Camera), typeof(CameraOrientationObserver), typeof(MainCamera)).GetComponent<Camera>();
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(-20f, 20f, -20f);
        camera.transform.LookAt(Vector3.zero);

        GameObject playerObject = Make("Player", r, typeof(Rigidbody), typeof(BoxCollider), typeof(Animator), typeof(AudioSource));
        BoxCollider playerBox = playerObject.GetComponent<BoxCollider>();
        // A 1 by 2 by 1 box centred 1 unit up, so its bottom sits at the player's origin.
        playerBox.center = new Vector3(0f, 1f, 0f);
        playerBox.size = new Vector3(1f, 2f, 1f);
        Player player = playerObject.AddComponent<Player>();
        player.animator = playerObject.GetComponent<Animator>();
        player.ombra = Make("Ombra", playerObject.transform, typeof(MeshRenderer));
        player.trail = Add<ParticleSystem>("Trail", playerObject.transform);
        player.armor = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            player.armor[i] = Make("Armor" + i, playerObject.transform, typeof(MeshRenderer));
        }
        player.scream = AudioClip.Create("scream");
        player.he = AudioClip.Create("he");
        player.mh = AudioClip.Create("mh");

        Track track = Add<Track>("Track", r);
        TrackPart plain = Part("Plain");
        TrackPart gems = Part("Gems");
        // Three gems at local z 2, 5 and 8 (2 + 3i), 1 unit above the floor, each worth 5 with a
        // trigger distance of 3.
        for (int i = 0; i < 3; i++)
        {
            Powerup gem = Add<Powerup>("Gem", gems.transform);
            gem.transform.localPosition = new Vector3(0f, 1f, 2f + 3f * i);
            gem.value = 5f;
            gem.triggerDistance = 3f;
        }
        TrackPart soul = Part("Soul");
        Powerup soulPowerup = Add<Powerup>("ImmortalSoul", soul.transform);
        soulPowerup.powerupType = Powerup.PowerupType.ImmortalSoul;
        soulPowerup.transform.localPosition = new Vector3(0f, 1f, 5f);
        soulPowerup.triggerDistance = 3f;
        TrackPart obstacle = Part("Obstacle");
        // A unit trigger cube at x 1.5 resting on the floor. It lies inside the track's x range of
        // -2 to 2, leaving the other side clear. Its Obstacle bonus is 2.
        Box("Rock", obstacle.transform, new Vector3(1.5f, 0.5f, 5f), Vector3.one, true).AddComponent<Obstacle>().bonus = 2;
        TrackPart trap = Part("Trap", 0f, true, false);
        Box("Trap", trap.transform, new Vector3(0f, 0.5f, 5f), new Vector3(4f, 1f, 1f), true).AddComponent<Trap>();
        TrackPart spikes = Part("Spikes");
        // At y -1.5 the spike cube spans y -2 to -1, below the floor top at 0.
        GameObject spike = Box("Spike", spikes.transform, new Vector3(-1.5f, -1.5f, 5f), Vector3.one, true);
        spike.AddComponent<Penetrator>().tweenType = LeanTweenType.easeOutQuad;
        spike.GetComponent<Penetrator>().audioClip = AudioClip.Create("spikes");
        TrackPart mob = Part("Mob");
        GameObject mobObject = Make("Mob", mob.transform, typeof(Animator), typeof(MeshRenderer), typeof(Mob));
        mobObject.transform.localPosition = new Vector3(1.5f, 0f, 5f);
        // Preset1 weights are plain 3, gems 3, obstacle 1, soul 1, stairs up 1 and stairs down 1,
        // ten in all. Its stairs parts are built here with rise 0.5 and -0.5.
        track.preset1 = Preset("Preset1", track.transform, 3, 8,
            Entry(plain, 3), Entry(gems, 3), Entry(obstacle, 1), Entry(soul, 1),
            Entry(Part("StairsUp", 0.5f), 1, TrackPreset.Entry.EntryType.StairsUp), Entry(Part("StairsDown", -0.5f), 1, TrackPreset.Entry.EntryType.StairsDown));
        // Preset2 reuses the same plain and gems parts as Preset1, at weight 2 each, with trap,
        // spikes and mob at 1. Both presets take 3 to 8 parts.
        track.preset2 = Preset("Preset2", track.transform, 3, 8, Entry(plain, 2), Entry(trap, 1), Entry(spikes, 1), Entry(mob, 1), Entry(gems, 2));

        GameObject ombraExplodes = Prefab("OmbraExplodes", typeof(SelfDestruct));
        GameObject gemCollect = Prefab("GemCollect", typeof(SelfDestruct));
        GameObject floatingText = Prefab("FloatingText", typeof(SelfDestruct), typeof(FloatingText));
        // Only the floating text sets a lifetime; the other SelfDestruct prefabs keep the
        // component's default.
        floatingText.GetComponent<SelfDestruct>().lifetime = 2.5f;
        floatingText.GetComponent<FloatingText>().label = Label("Label", floatingText.transform);
        GameObject sparksFx = Prefab("SparksFx", typeof(Follow), typeof(Fenvaria.LookAt));
        GameObject continueMarker = Prefab("ContinueMarker");
        continueMarker.tag = "ContinueMarker";

        RectTransform menuLayer = Ui("MenuLayer", canvas);
        // The pages are the direct children of Pages, and only BlankPage starts active. Program's
        // status line reports the active direct child by name.
        PageSwitcher pageSwitcher = Ui("Pages", menuLayer).gameObject.AddComponent<PageSwitcher>();
        RectTransform blankPage = Ui("BlankPage", pageSwitcher.transform);
        RectTransform titlePage = Ui("TitlePage", pageSwitcher.transform, false);
        RectTransform optionsPage = Ui("OptionsPage", pageSwitcher.transform, false);
        RectTransform gameplayPage = Ui("GameplayPage", pageSwitcher.transform, false);
        RectTransform gameoverPage = Ui("GameoverPage", pageSwitcher.transform, false);
        RectTransform couponsPage = Ui("CouponsPage", pageSwitcher.transform, false);
        Image hellometer = Ui("Hellometer", gameplayPage).gameObject.AddComponent<Image>();
        GameObject controlsHelp = Ui("ControlsHelp", gameplayPage, false).gameObject;
        AchievementMessage achievementMessage = Add<AchievementMessage>("AchievementMessage", canvas);
        achievementMessage.panel = Ui("Panel", achievementMessage.transform, false).gameObject;
        achievementMessage.label = Label("Label", achievementMessage.panel.transform);
        achievementMessage.icon = Ui("Icon", achievementMessage.panel.transform).gameObject.AddComponent<Image>();

        Main main = Make("Main", r).AddComponent<Main>();
        main.player = player;
        main.mainCamera = camera.GetComponent<MainCamera>();
        main.track = track;
        main.settings = settings;
        main.session = session;
        main.config = config;
        main.procedureManager = procedureManager;
        main.adManager = adManager;
        main.iabManager = iabManager;
        main.coupons = coupons;
        main.socialManager = socialManager;
        main.achievementsManager = achievementsManager;
        main.colorManager = colorManager;
        main.menuLayer = menuLayer;
        main.pageSwitcher = pageSwitcher;
        main.blankPage = blankPage;
        main.titlePage = titlePage;
        main.optionsPage = optionsPage;
        main.gameplayPage = gameplayPage;
        main.gameoverPage = gameoverPage;
        main.pauseLayer = Ui("PauseLayer", canvas, false);
        main.quitLayer = Ui("QuitLayer", canvas, false);
        main.rewardedVideoLayer = video.layer;
        main.hellometer = hellometer;
        main.achievementMessage = achievementMessage;
        main.kingOfHellAchievementIcon = BlankSprite();
        main.gameplayPageControlsHelpLayer = controlsHelp;
        main.couponsPage = couponsPage;
        main.couponsPageLabel = Label("CouponsLabel", couponsPage);
        // Program's type command writes straight into this field's text.
        main.couponsPageInputField = Ui("CouponsInput", couponsPage).gameObject.AddComponent<InputField>();
        // Both coupon buttons go through main.UiTrigger, the same path a typed trigger word takes
        // in Program.Execute.
        main.couponsPageRedeemButton = MakeButton("CouponsRedeem", couponsPage, () => main.UiTrigger("RedeemCoupon"));
        main.couponsPageGetButton = MakeButton("CouponsGet", couponsPage, () => main.UiTrigger("GetCoupon"));
        main.feedbackRequester = feedbackRequester;
        main.ombraExplodes1 = ombraExplodes;
        main.ombraExplodes2 = ombraExplodes;
        main.gemCollect = gemCollect;
        main.floatingText = floatingText;
        main.sparksFx1 = sparksFx;
        main.sparksFx2 = sparksFx;
        main.continueMarker = continueMarker;
        main.ghostHowl = AudioClip.Create("ghostHowl");
        main.danger1 = AudioClip.Create("danger1");
        main.evilLaugh = AudioClip.Create("evilLaugh");
        main.googleAnalytics = googleAnalytics;
        main.rewardedVideoManager = video;

        root.SetActive(true);
        return new Scene { root = root, main = main };
    }
}
