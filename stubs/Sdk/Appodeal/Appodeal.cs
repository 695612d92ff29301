// Stand-in for the Appodeal ads plug-in: initialized types are loaded and each ad plays through at once.
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int REWARDED_VIDEO = 128;

        // Only a test sets this to false, to make ads unavailable.
        public static bool available = true;

        static int types;
        static IInterstitialAdListener interstitialListener;
        static IRewardedVideoAdListener rewardedVideoListener;

        public static void setLogging(bool logging)
        {
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            interstitialListener = listener;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedVideoListener = listener;
        }

        public static void initialize(string appKey, int adTypes)
        {
            types = adTypes;
        }

        public static bool isLoaded(int adType)
        {
            return available && (types & adType) != 0;
        }

        /// <summary>
        /// Unlike the SDK, the ad plays inside this call, and every callback is raised before the
        /// call returns. A finished rewarded video reports an amount of 0 and no currency name.
        /// </summary>
        public static bool show(int adType)
        {
            if (!isLoaded(adType))
            {
                return false;
            }
            if (adType == REWARDED_VIDEO)
            {
                Debug.Log("[ad] a rewarded video plays");
                rewardedVideoListener?.onRewardedVideoShown();
                rewardedVideoListener?.onRewardedVideoFinished(0, null);
                rewardedVideoListener?.onRewardedVideoClosed();
            }
            else
            {
                Debug.Log("[ad] an interstitial plays");
                interstitialListener?.onInterstitialShown();
                interstitialListener?.onInterstitialClosed();
            }
            return true;
        }
    }
}
