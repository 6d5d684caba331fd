using Garnodor.Analytics;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Garnodor.Editor
{
    public class GarnodorSettings : ScriptableObject
    {
        public bool CrossPromoEnabled;
        public bool ManualAdManagerInit = false;
        public float InterstitialReloadAttemptInterval = 30f;

        public string AdmobAppAndroidID;
        public string AdmobAppIOSID;

        public Sprite GameLogo;
        public float GDPRBannerPosY;
        public float GDPRBannerAnchorY;

        public string CustomBundleID;

        public float PushInterval;
        public LogLevel LogLevel;

        public List<ABTestElement> ABTestElements;

        public string ApplovinSDKKey;

        public string ApplovinInterstitialAdUnitIOSId;
        public string ApplovinRewardedAdUnitIOSId;
        public string ApplovinBannerAdUnitIOSId;

        public string ApplovinInterstitialAdUnitAndroidId;
        public string ApplovinRewardedAdUnitAndroidId;
        public string ApplovinBannerAdUnitAndroidId;

        public string AdjustAndroidToken;
        public string AdjustIOSToken;
        public string AdjustIOSPurchaseEventToken;
        public string AdjustAndroidPurchaseEventToken;

        public string DeltaDNADevKey;
        public string DeltaDNALiveKey;
        public string DeltaDNAAPIURL;
        public string BigqueryAPIURL;

        public GarnodorEnvironment garnodorEnvironment;
        public List<AnalyticsNetwork> networks;
        public AdjustSecrets adjustSecrets;
        public double adjustStartDelay;
        public bool adjustEnabled;
        public string adjustEventBufferingEnabled;
        public bool collectAdvertisingIdentifierAfterAnalyticsConsent;
        public bool analyticsEnabled;

        public List<AdjustTokenInfo> ClickInterstitialEventsiOS;
        public List<AdjustTokenInfo> WatchInterstitialEventsiOS;
        public List<AdjustTokenInfo> ClickRewardedEventsiOS;
        public List<AdjustTokenInfo> WatchRewardedEventsiOS;
        public List<AdjustTokenInfo> LevelAchievedEventsiOS;
        public List<AdjustTokenInfo> RetentionEventsiOS;

        public List<AdjustTokenInfo> ClickInterstitialEventsAndroid;
        public List<AdjustTokenInfo> WatchInterstitialEventsAndroid;
        public List<AdjustTokenInfo> ClickRewardedEventsAndroid;
        public List<AdjustTokenInfo> WatchRewardedEventsAndroid;
        public List<AdjustTokenInfo> LevelAchievedEventsAndroid;
        public List<AdjustTokenInfo> RetentionEventsAndroid;

        public const string GarnodorSettingsPath = "GarnodorSettings.asset";

        /// <summary>
        /// The settings asset "GarnodorSettings" from Resources; every caller gets the same object.
        /// </summary>
        public static GarnodorSettings Load()
        {
            return (GarnodorSettings)Resources.Load("GarnodorSettings");
        }

#if UNITY_EDITOR
        public void Save()
        {
            EditorUtility.SetDirty(this);
            AssetDatabase.SaveAssets();
        }
#endif

        #region Editor Logic
        void Reset()
        {
            ManualAdManagerInit = false;
            InterstitialReloadAttemptInterval = 30;

            CustomBundleID = "com.dalrito.rainbowmonsters";
            PushInterval = 4;
            LogLevel = LogLevel.DEBUG;
            AdmobAppAndroidID = null;
            AdmobAppIOSID = null;

            ABTestElements = new List<ABTestElement>();

            ApplovinSDKKey = null;
            ApplovinInterstitialAdUnitIOSId = null;
            ApplovinRewardedAdUnitIOSId = null;
            ApplovinBannerAdUnitIOSId = null;

            ApplovinInterstitialAdUnitAndroidId = null;
            ApplovinRewardedAdUnitAndroidId = null;
            ApplovinBannerAdUnitAndroidId = null;

            AdjustIOSToken = null;
            AdjustAndroidToken = null;

            DeltaDNADevKey = null;
            DeltaDNALiveKey = null;
            DeltaDNAAPIURL = null;
        }
        #endregion
    }
}
