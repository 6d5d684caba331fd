// Stand-in for the AppLovin MAX ad SDK: keys, consent flags, ad loading and showing, banners,
// cross promo, the mediation debugger and the variable service. Callbacks arrive on a later
// frame, through a behaviour of its own, as the SDK's do. No ad network is behind it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaxSdkBase
{
    public enum BannerPosition { TopLeft, TopCenter, TopRight, Centered, CenterLeft, CenterRight, BottomLeft, BottomCenter, BottomRight }
    public enum ConsentDialogState { Unknown, Applies, DoesNotApply }

    public struct Reward
    {
        public string Label;
        public int Amount;
    }

    public class SdkConfiguration
    {
        public ConsentDialogState ConsentDialogState;
    }

    public class Banner
    {
        public BannerPosition position;
        public Color backgroundColor;
        public bool shown;
    }
}

public class MaxSdk : MaxSdkBase
{
    public const int ErrorCodeNoFill = 204;

    /// <summary>Set by the host: whether consent rules apply to this player.</summary>
    public static ConsentDialogState ConsentState = ConsentDialogState.Unknown;
    public static string SdkKey;
    public static bool Initialized, VerboseLogging, HasUserConsent, DoNotSell, MediationDebuggerShown;
    public static readonly HashSet<string> LoadedInterstitials = new HashSet<string>(), LoadedRewardedAds = new HashSet<string>();
    public static readonly Dictionary<string, Banner> Banners = new Dictionary<string, Banner>();
    /// <summary>x, y, width, height (screen percentages) and rotation of the cross promo shown, or null.</summary>
    public static float[] CrossPromo;

    private static readonly Queue<Action> pending = new Queue<Action>();
    private static Dispatcher dispatcher;

    private class Dispatcher : MonoBehaviour
    {
        private void Update()
        {
            for (int n = pending.Count; n > 0; n--) pending.Dequeue()();
        }
    }

    private static void Post(Action callback)
    {
        if (dispatcher == null)
        {
            var go = new GameObject("MaxSdkCallbacks");
            UnityEngine.Object.DontDestroyOnLoad(go);
            dispatcher = go.AddComponent<Dispatcher>();
        }
        pending.Enqueue(callback);
    }

    /// <summary>Forgets everything, as a new run of the app would; callback handlers included.</summary>
    public static void Reset()
    {
        pending.Clear();
        Initialized = HasUserConsent = DoNotSell = MediationDebuggerShown = false;
        LoadedInterstitials.Clear();
        LoadedRewardedAds.Clear();
        Banners.Clear();
        CrossPromo = null;
        VariableService.Values.Clear();
        MaxSdkCallbacks.Clear();
    }

    public static void SetSdkKey(string sdkKey) => SdkKey = sdkKey;
    public static void SetVerboseLogging(bool enabled) => VerboseLogging = enabled;
    public static void SetHasUserConsent(bool hasUserConsent) => HasUserConsent = hasUserConsent;
    public static void SetDoNotSell(bool doNotSell) => DoNotSell = doNotSell;
    public static void ShowMediationDebugger() => MediationDebuggerShown = true;

    public static void InitializeSdk()
    {
        Initialized = true;
        var configuration = new SdkConfiguration { ConsentDialogState = ConsentState };
        Post(() => MaxSdkCallbacks.OnSdkInitializedEvent?.Invoke(configuration));
    }

    public static void LoadInterstitial(string adUnitId) => Load(adUnitId, true);
    public static void LoadRewardedAd(string adUnitId) => Load(adUnitId, false);
    public static bool IsInterstitialReady(string adUnitId) => LoadedInterstitials.Contains(adUnitId ?? "");
    public static bool IsRewardedAdReady(string adUnitId) => LoadedRewardedAds.Contains(adUnitId ?? "");

    /// <summary>An ad unit id loads; an empty one fails with no fill.</summary>
    private static void Load(string adUnitId, bool interstitial)
    {
        Post(() =>
        {
            if (string.IsNullOrEmpty(adUnitId))
                (interstitial ? MaxSdkCallbacks.OnInterstitialLoadFailedEvent : MaxSdkCallbacks.OnRewardedAdLoadFailedEvent)?.Invoke(adUnitId, ErrorCodeNoFill);
            else
            {
                (interstitial ? LoadedInterstitials : LoadedRewardedAds).Add(adUnitId);
                (interstitial ? MaxSdkCallbacks.OnInterstitialLoadedEvent : MaxSdkCallbacks.OnRewardedAdLoadedEvent)?.Invoke(adUnitId);
            }
        });
    }

    public static void ShowInterstitial(string adUnitId)
    {
        Post(() =>
        {
            if (!LoadedInterstitials.Remove(adUnitId ?? "")) MaxSdkCallbacks.OnInterstitialAdFailedToDisplayEvent?.Invoke(adUnitId, -1);
            else
            {
                MaxSdkCallbacks.OnInterstitialDisplayedEvent?.Invoke(adUnitId);
                MaxSdkCallbacks.OnInterstitialHiddenEvent?.Invoke(adUnitId);
            }
        });
    }

    public static void ShowRewardedAd(string adUnitId)
    {
        Post(() =>
        {
            if (!LoadedRewardedAds.Remove(adUnitId ?? "")) MaxSdkCallbacks.OnRewardedAdFailedToDisplayEvent?.Invoke(adUnitId, -1);
            else
            {
                MaxSdkCallbacks.OnRewardedAdDisplayedEvent?.Invoke(adUnitId);
                MaxSdkCallbacks.OnRewardedAdReceivedRewardEvent?.Invoke(adUnitId, new Reward { Label = "reward", Amount = 1 });
                MaxSdkCallbacks.OnRewardedAdHiddenEvent?.Invoke(adUnitId);
            }
        });
    }

    public static void CreateBanner(string adUnitId, BannerPosition position) => Banners[adUnitId] = new Banner { position = position };
    public static void SetBannerBackgroundColor(string adUnitId, Color color) => Banners[adUnitId].backgroundColor = color;
    public static void ShowBanner(string adUnitId) => Banners[adUnitId].shown = true;
    public static void HideBanner(string adUnitId) => Banners[adUnitId].shown = false;

    public static void ShowCrossPromo(float xPercentage, float yPercentage, float widthPercentage, float heightPercentage, float rotation) =>
        CrossPromo = new[] { xPercentage, yPercentage, widthPercentage, heightPercentage, rotation };

    public static void HideCrossPromo() => CrossPromo = null;

    public static class VariableService
    {
        /// <summary>Set by the host: the values the dashboard would serve.</summary>
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string value) ? value : defaultValue;
    }
}

public static class MaxSdkCallbacks
{
    public static Action<MaxSdkBase.SdkConfiguration> OnSdkInitializedEvent;
    public static Action<string> OnInterstitialLoadedEvent, OnInterstitialDisplayedEvent, OnInterstitialClickedEvent, OnInterstitialHiddenEvent;
    public static Action<string, int> OnInterstitialLoadFailedEvent, OnInterstitialAdFailedToDisplayEvent;
    public static Action<string> OnRewardedAdLoadedEvent, OnRewardedAdDisplayedEvent, OnRewardedAdClickedEvent, OnRewardedAdHiddenEvent;
    public static Action<string, int> OnRewardedAdLoadFailedEvent, OnRewardedAdFailedToDisplayEvent;
    public static Action<string, MaxSdkBase.Reward> OnRewardedAdReceivedRewardEvent;

    internal static void Clear()
    {
        OnSdkInitializedEvent = null;
        OnInterstitialLoadedEvent = OnInterstitialDisplayedEvent = OnInterstitialClickedEvent = OnInterstitialHiddenEvent = null;
        OnInterstitialLoadFailedEvent = OnInterstitialAdFailedToDisplayEvent = null;
        OnRewardedAdLoadedEvent = OnRewardedAdDisplayedEvent = OnRewardedAdClickedEvent = OnRewardedAdHiddenEvent = null;
        OnRewardedAdLoadFailedEvent = OnRewardedAdFailedToDisplayEvent = null;
        OnRewardedAdReceivedRewardEvent = null;
    }
}
