/*
 * Decides, from XML-configured rules, when an ad should appear at a named game location, then
 * takes it through to closing, using Appodeal for interstitials and rewarded videos and in-scene
 * NagScreen objects for nag screens. Configure loads the configs and makes the first one active.
 * Hit then filters a location and its ads by enabled flag, skip, period, max count, minimum
 * interval and probability, and queues the first ad that passes and can be shown. Queuing only
 * records a provider and argument and moves State from Idle to WaitingForAdToLoad; Update polls
 * each frame and starts the ad. The Appodeal callbacks or the nag close handler then advance the
 * state and finally call Leave, which returns everything to Idle.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using Fenvaria;

namespace Fenvaria {

// AdManager tries to place interstitial ads and present rewarded videos to the user.

public class AdManager : MonoBehaviour, AppodealAds.Unity.Common.IInterstitialAdListener, AppodealAds.Unity.Common.IRewardedVideoAdListener
{
    /// <summary>
    /// Idle means nothing is queued. Show moves to WaitingForAdToLoad. Update moves Appodeal ads to
    /// WaitingForAdToShow when it calls show, and nag screens straight to ShowingAd. The shown
    /// callbacks set ShowingAd, and Leave returns to Idle.
    /// </summary>
    public enum State { Idle, WaitingForAdToLoad, WaitingForAdToShow, ShowingAd }

    // Appodeal ad type flags
    private const int InterstitialAdType = 1;
    /// <summary>
    /// Each flag is passed on its own to isLoaded and show, so for Appodeal ads adToShowArg holds
    /// exactly one of them.
    /// </summary>
    private const int RewardedVideoAdType = 128;

    // App key for third party ads (i.e. Appodeal)
    [Header("App Key")]
    public string appKey = string.Empty;
    
    // The list of configs
    private List<Config> configs = new List<Config>();

    // ad providers are identified with strings ("Appodeal", "Nag")

    // When an impression happens, the current location and ad are remembered.
    // The order of the ads in a location determines which one will be shown when more than one is available

    [Header("Nag screens")]
    public NagScreen[] nagScreens;

    /// <summary>
    /// Set together with currentAd only when Hit picks an ad, and read by onInterstitialClicked to
    /// label the click; Leave nulls both.
    /// </summary>
    private Location currentLocation; 
    private Ad currentAd;

    /// <summary>
    /// While false, Hit refuses every location and Update proceeds only for a queued Appodeal
    /// rewarded video; nothing in this class sets it, so the owner decides when ads are allowed.
    /// </summary>
    public bool haveAds { get; set; }

    public AdManager.State state { get; private set; }
    public bool isIdle { get { return state == State.Idle; } }
    public bool isWaitingForAdToLoad { get { return state == State.WaitingForAdToLoad; } }
    public bool isWaitingForAdToShow { get { return state == State.WaitingForAdToShow; } }
    public bool isShowingAd { get { return state == State.ShowingAd; } }

    /// <summary>
    /// Provider ("Appodeal" or "Nag") and argument of the queued ad: an Appodeal ad-type flag or an
    /// index into nagScreens. Leave sets the argument to -1, which Update treats as nothing queued.
    /// </summary>
    private string adToShowProvider; 
    private int adToShowArg;

    /// <summary>
    /// Invoked once per finished ad, from onInterstitialClosed, onRewardedVideoClosed or the nag
    /// close handler, always just before Leave clears the state and the reward.
    /// </summary>
    public Action adClosed;

    // set to the first config in the configuration list
    private Config currentConfig;

    /// <summary>
    /// Only queues the request; a request made while not Idle is dropped without notice, and the ad
    /// itself starts later in Update.
    /// </summary>
    private void Show(string provider, int arg) {
        if (!isIdle) {
            return;
        }

        adToShowProvider = provider;
        adToShowArg = arg;
        state = State.WaitingForAdToLoad;
    }

    /// <summary>
    /// Resets the bookkeeping and clears the reward; it only changes fields here and does not
    /// itself close an ad already on screen.
    /// </summary>
    public void Leave() {
        currentLocation = null;
        currentAd = null;

        adToShowProvider = null;
        adToShowArg = -1;
        state = State.Idle;

        ClearReward();
    }

    private void Start()
    {
        // Listeners are registered before initialize, so this component receives the load, show,
        // finish and close callbacks below.
        AppodealAds.Unity.Api.Appodeal.setLogging(true);
        AppodealAds.Unity.Api.Appodeal.setInterstitialCallbacks(this);
        AppodealAds.Unity.Api.Appodeal.setRewardedVideoCallbacks(this);

        // 1 | 128 gives 129, asking Appodeal to prepare both interstitials and rewarded videos.
        int adTypes = InterstitialAdType | RewardedVideoAdType;
        AppodealAds.Unity.Api.Appodeal.initialize(appKey, adTypes);
    }

    private void Update() {
        // Without ads only the rewarded video that the player asked for still plays.
        if (!haveAds && (adToShowProvider != "Appodeal" || adToShowArg != RewardedVideoAdType)) {
            return;
        }

        // -1 comes from Leave. A fresh component has 0 here but is Idle, so the next check stops
        // it.
        if (adToShowArg == -1) {
            return;
        }
        if(isIdle) {
            return;
        }
        
            // wait for the ad to load 
        if(isWaitingForAdToLoad) {
            if(adToShowProvider == "Appodeal") {
                // Polled every frame until the ad is ready. State moves to WaitingForAdToShow
                // before show is called, and onInterstitialShown or onRewardedVideoShown later
                // sets ShowingAd.
                if(AppodealAds.Unity.Api.Appodeal.isLoaded(adToShowArg)) {
                    state = State.WaitingForAdToShow;
                    AppodealAds.Unity.Api.Appodeal.show(adToShowArg);
                }
            }
            else if(adToShowProvider == "Nag") {
                // The nag handler is set when the screen shows, and Leave runs inside it, so the
                // state returns to Idle once the screen is closed.
                nagScreens[adToShowArg].closed = delegate(bool ok) {
                    if(adClosed != null) {
                        adClosed();
                    }
                    this.Leave();
                };

                // The index is the ad's nag attribute, so nagScreens must hold that entry.
                nagScreens[adToShowArg].gameObject.SetActive(true);
                // The nag screen is visible at once, so it skips WaitingForAdToShow. Because the
                // state is no longer WaitingForAdToLoad, the close handler is not reassigned on
                // later frames.
                state = State.ShowingAd;
            }
        }
        else if(isShowingAd) {
            // wait for the ad to close
            return;
        } 
    }

    /// <summary>
    /// Sends an event in category AdManager through the game's analytics object; label and value
    /// default to empty and 0.
    /// </summary>
    private void Analytics(string msg, string label = "", long value = 0) {
        Main.instance.googleAnalytics.LogEvent("AdManager", msg, label, value);
    }


    // --------------------------------------------------------------------------------------
    // CONFIGURE
    // --------------------------------------------------------------------------------------

    public void Configure(XElement xe) {
        // Old configs are dropped, and every hit, impression and time counter restarts because all
        // Location and Ad objects are rebuilt.
        this.configs.Clear();

        foreach(var xconfig in xe.Elements("config")) {
            var config = LoadConfigElement(xconfig);
            this.configs.Add(config);
        }

        // The first config element becomes active. With no config elements the index throws
        // ArgumentOutOfRangeException.
        currentConfig = configs[0];
    }

    private Config LoadConfigElement(XElement xe) {
        var config = new Config();
        config.id = XmlUtils.GetStringAttrib(xe, "id", "default");

        foreach(var xlocation in xe.Elements("location")) {
            var location = LoadLocationElement(xlocation);
            config.locations.Add(location);
        }
        return config;
    }

    private Location LoadLocationElement(XElement xe) {
        var location = new Location();
        // Missing attributes take these defaults: enabled, probability 100, and 0 for period,
        // phase, skip, interval and max; a 0 turns off that check in Hit.
        location.id = XmlUtils.GetStringAttrib(xe, "id", "default");
        location.enabled = XmlUtils.GetBoolAttrib(xe, "enabled", true);
        location.probability = XmlUtils.GetFloatAttrib(xe, "probability", 100);
        location.period = XmlUtils.GetIntAttrib(xe, "period", 0);
        location.phase = XmlUtils.GetIntAttrib(xe, "phase", 0);
        location.skip = XmlUtils.GetIntAttrib(xe, "skip", 0);
        location.interval = XmlUtils.GetFloatAttrib(xe, "interval", 0);
        location.max = XmlUtils.GetIntAttrib(xe, "max", 0);

        foreach(var xad in xe.Elements("ad")) {
            var ad = LoadAdElement(xad);
            location.ads.Add(ad);
        }
        
        return location;
    }

    private Ad LoadAdElement(XElement xe) {
        var ad = new Ad();
        ad.id = XmlUtils.GetStringAttrib(xe, "id", "ad");
        // Missing type means interstitial. A type other than interstitial, video or nag is never
        // chosen by Hit, and a missing nag attribute selects nagScreens[0].
        ad.type = XmlUtils.GetStringAttrib(xe, "type", "interstitial");
        ad.enabled = XmlUtils.GetBoolAttrib(xe, "enabled", true);
        ad.probability = XmlUtils.GetFloatAttrib(xe, "probability", 100);
        ad.period = XmlUtils.GetIntAttrib(xe, "period", 0);
        ad.phase = XmlUtils.GetIntAttrib(xe, "phase", 0);
        ad.interval = XmlUtils.GetFloatAttrib(xe, "interval", 0);
        ad.max = XmlUtils.GetIntAttrib(xe, "max", 0);
        ad.placement = XmlUtils.GetStringAttrib(xe, "placement", "bottom");
        ad.nag = XmlUtils.GetIntAttrib(xe, "nag", 0);
        return ad;
    }

    // --------------------------------------------------------------------------------------
    // LOGIC
    // --------------------------------------------------------------------------------------
    public bool Hit(string locationId) {
        // AdManager may not be initialized yet
        if(haveAds == false) {
            return false;
        }

        // A new hit abandons whatever was queued or tracked and clears any unclaimed reward, so
        // the Show call below finds the manager Idle.
        if(isIdle == false) {
            Leave();
        }

        // Configure must have run first, since currentConfig is null until then.
        var location = currentConfig.GetLocation(locationId);

        if(location == null) {
            Debug.LogError("AdManager: can't find location " + locationId + " in current config " + currentConfig.id);
            return false;
        }
        
        if(location.enabled == false) {
            return false;
        }

        // hits counts every call that reaches an enabled location, including those refused below,
        // so skip and period count calls rather than impressions.
        location.hits++;

        if(location.skip > 0) {
            if(location.hits <= location.skip) {
                return false;
            }
        }

        if(location.period > 0) {
            // Take skip 2, period 3, phase 0: hits 1 and 2 are skipped, hit 3 gives 1 and hit 4
            // gives 2, and hit 5 gives 0, so ads appear on hits 5, 8, 11. With phase 2 instead,
            // they appear on hits 3, 6, 9.
            int rem = (location.hits - location.skip + location.phase) % location.period;
            if(rem != 0) {
                return false;
            }
        }

        if(location.max > 0) {
            // max 0 means no limit; otherwise the location stops once its impressions reach max.
            if(location.impressions >= location.max) {
                return false;
            }
        }

        // lastImpressionTime starts at 0, so with interval 30 no impression happens in the first
        // 30 seconds of play either.
        if((Time.time - location.lastImpressionTime) < location.interval) {
            return false;
        }

        // The float Range can return 100 itself, so probability 100 always passes and 25 passes
        // about a quarter of the time; each ad repeats this draw with its own probability.
        if (UnityEngine.Random.Range(0f, 100f) > location.probability)
        {
            return false;
        }

        Ad ad = null; 

        // Ads are tried in list order and the first one that passes every check is taken. Its
        // counters are updated at once, while rejected ads keep theirs.
        foreach(var _ad in location.ads)
        {
             if(_ad.enabled == false)
            {
                continue;
            }

            if(_ad.period > 0)
            {
                // Ad periods count from the location's hits after skip, offset by the ad's own
                // phase. With no location period, two ads with period 2 and phases 0 and 1
                // alternate, the phase-1 ad first.
                int rem = (location.hits - location.skip + _ad.phase) % _ad.period;
                if(rem != 0)
                {
                    continue;
                }
            }

            if(_ad.max > 0)
            {
                if(_ad.impressions >= _ad.max)
                {
                    continue;
                }
            }

            if((Time.time - _ad.lastImpressionTime) < _ad.interval)
            {
                continue;
            }

            if (UnityEngine.Random.Range(0f, 100f) > _ad.probability)
            {
                continue;
            }

            // hasImpression stays false for unknown types. Appodeal types need an ad already
            // loaded, while nag screens are always available.
            bool hasImpression = false;
            switch(_ad.type) {
                case "interstitial": 
                hasImpression = this.CanShowInterstitial();
                break;
                
                case "video": 
                hasImpression = this.CanShowRewardedVideo();
                break;

                case "nag": 
                hasImpression = true;
                break;
            }

            if(hasImpression == false) {
                continue;
            }

            ad = _ad;
            ad.impressions++;
            ad.lastImpressionTime = Time.time;
            break;
        }

        if(ad == null) {
            return false;
        }

        // Hit location
        currentLocation = location;
        currentAd = ad;
        location.impressions++;
        location.lastImpressionTime = Time.time;

        // A location "menu" showing an interstitial ad "ad" logs action
        // impression:menu.interstitial with label ad.
        Analytics(@"impression:" + location.id +"."+ad.type, ad.id);

        // ShowRewardedVideo also clears any previous reward before queuing.
        switch(ad.type) {
            case "interstitial":
            ShowInterstitial(); 
            break;

            case "video":
            ShowRewardedVideo(); 
            break;

            case "nag":
            // The ad's nag attribute names the screen.
            Show("Nag", ad.nag);
            break;
        }
        // true means an ad was queued, not that it has appeared; completion is reported through
        // adClosed.
        return true;
    }

    // --------------------------------------------------------------------------------------
    // PUBLIC FUNCTIONS
    // --------------------------------------------------------------------------------------

    public bool CanShowInterstitial() {
        return AppodealAds.Unity.Api.Appodeal.isLoaded(InterstitialAdType);
    }

    public void ShowInterstitial() {
        // Queues without checking isLoaded; if the ad never loads, the state stays
        // WaitingForAdToLoad until Leave or the next Hit.
        Show("Appodeal", InterstitialAdType);
    }

    // --------------------------------------------------------------------------------------
    // APPODEAL LISTENERS FOR INTERSTITIALS
    // --------------------------------------------------------------------------------------
    public void onInterstitialLoaded()
    {
        Log.print("-> Interstitial loaded");
    }

    public void onInterstitialFailedToLoad()
    {
        Log.print("-> Interstitial failed to load");
    }

    public void onInterstitialShown()
    {
        Log.print("-> Interstitial shown");
        // Moves from WaitingForAdToShow to ShowingAd; Update then does nothing until the close
        // callback.
        state = AdManager.State.ShowingAd;
    }

    public void onInterstitialClosed()
    {
        Log.print("-> Interstitial closed");
        if(adClosed != null) { adClosed(); }
        this.Leave();
    }

    public void onInterstitialClicked()
    {
        Log.print("-> Interstitial clicked");
        // A click with no Hit-driven impression recorded, such as after a direct ShowInterstitial
        // call, is logged under default.interstitial.
        if(currentLocation != null && currentAd != null) {
            Analytics(@"click:" + currentLocation.id +"."+currentAd.type, currentAd.id);
        }
        else {
            Analytics(@"click:default.interstitial");
        }
    }
    
    // --------------------------------------------------------------------------------------
    // PUBLIC FUNCTIONS FOR REWARDED VIDEOS
    // --------------------------------------------------------------------------------------

    public bool hasReward { get; private set; }
    /// <summary>
    /// hasReward, rewardCurrency and rewardAmount are filled by onRewardedVideoFinished and reset
    /// by ClearReward, which Leave calls. Read them inside adClosed, which runs before Leave.
    /// </summary>
    public string rewardCurrency { get; private set; }
    public int rewardAmount { get; private set; }

    public bool CanShowRewardedVideo() {
        return AppodealAds.Unity.Api.Appodeal.isLoaded(RewardedVideoAdType);
    }

    public void ShowRewardedVideo() {
        // Clearing first keeps an earlier reward from being reported for this video.
        ClearReward();
        Show("Appodeal", RewardedVideoAdType);
    }

    public void ClearReward() {
        hasReward = false;
        rewardAmount = 0;
        // The cleared state is 0 coins with hasReward false.
        rewardCurrency = "coins";
    }

    // --------------------------------------------------------------------------------------
    // APPODEAL CALLBACKS FOR REWARDED VIDEOS
    // --------------------------------------------------------------------------------------

    public void onRewardedVideoLoaded()
    {
        Log.print("-> Rewarded video loaded");
    }

    public void onRewardedVideoFailedToLoad()
    {
        Log.print("-> Rewarded video failed to load");
    }

    public void onRewardedVideoShown()
    {
        Log.print("-> Rewarded video shown");
        state = AdManager.State.ShowingAd;
    }

    public void onRewardedVideoFinished(int amount, string name)
    {
        Log.print("-> Rewarded video finished, amount=" + amount + " name=" + name);
        hasReward = true;

        // A callback with amount 0 or no currency name grants 3 coins; amount 25 with name gems is
        // kept as given.
        if(amount == 0 || string.IsNullOrEmpty(name)) {
            rewardAmount = 3;
            rewardCurrency = "coins";
        }
        else {
            rewardAmount = amount;
            rewardCurrency = name;
        }
    }

    public void onRewardedVideoClosed()
    {
        Log.print("-> Rewarded video closed");
        if(adClosed != null) { adClosed(); }
        this.Leave();
    }

    // --------------------------------------------------------------------------------------
    // DATA
    // --------------------------------------------------------------------------------------
    private class Config {
        public string id;
        public List<Location> locations = new List<Location>();

        // get the location by its location id
        public Location GetLocation(string locationId) {
            // Linear search: it returns null when no location has the id, and the first match when
            // ids repeat.
            return locations.Find(delegate(Location location) {
                return location.id == locationId;
            });
        }
    }

    private class Location {
        public string id;
        public bool enabled = true;
        public List<Ad> ads = new List<Ad>();
        public float probability = 100;

        /// <summary>
        /// hits counts Hit calls on an enabled location, and impressions only those that showed an
        /// ad. lastImpressionTime is the Time.time of the latest impression, and 0 before any.
        /// </summary>
        public int hits;
        public int impressions;
        public float lastImpressionTime;

        public int period;   // period
        public int phase;    // where to start the period
        public int skip;     // how many to skip before period
        public int max;      // max impressions
        public float interval; // need at least this much time between impressions
    }

    private class Ad {
        public string id = "ad";
        public string type; // video, interstitial, nag
        public bool enabled = true;
        public string placement;
        public float probability = 100;

        /// <summary>
        /// Per-ad counters kept by Hit, separate from the location's, and reset only when Configure
        /// rebuilds the objects.
        /// </summary>
        public int impressions;
        public float lastImpressionTime;

        public int period;   // period
        public int phase;    // where to start the period
        public int max;      // max impressions
        public float interval; // need at least this much time between impressions
        public int nag;      // nag code
    }
}

}
