/*
 * Wraps the MAX ad SDK in one persistent component that loads, shows and tracks interstitial,
 * rewarded, banner and cross-promo ads. A static hook that runs after assemblies load creates the
 * instance on a DontDestroyOnLoad object and, unless settings ask for manual init, starts SDK
 * initialization. The SDK's initialized callback then subscribes the ad callbacks once, requests
 * the first interstitial and rewarded ads, raises OnMaxReady and may show the consent panel. Show
 * calls store the source and callbacks, pause time and audio, and hand off to the SDK; the hidden
 * or failed callbacks resume the game, report through the stored callbacks and load the next ad.
 * Display and click callbacks keep counts in PlayerPrefs and log Adjust tokens at configured
 * counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garnodor;
using Garnodor.Analytics;
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GarnodorAdManager : MonoBehaviour
{
    /// <summary>
    /// Set once by CheckAndCreateInstance; Instance and the OnRewardedVideoAvailable add accessor
    /// both read it.
    /// </summary>
    private static GarnodorAdManager _instance;
    /// <summary>
    /// Stays null until DisplayConsentScreen first loads the consent scene and caches the panel.
    /// </summary>
    private GameObject dataPermissionPanel;
    
    /// <summary>
    /// Remembered from the latest show call, because the SDK display callbacks only carry the ad
    /// unit id and analytics needs the source.
    /// </summary>
    private string interstitialSource;
    private string rewardedSource;
    
    private string loadedInterstitialNetwork;
    private string loadedRewardedNetwork;
   
    /// <summary>
    /// Belong to the latest show request and are replaced by each show call, so only the most
    /// recent caller hears the result.
    /// </summary>
    private Action<bool> curRewardedAdRewardedCallback;
    private Action curRewardedAdClosedCallback;
    private Action curInterstitialAdClosedCallback;
    /// <summary>
    /// When false, ShowInterstitialAd skips the ad and calls the closed callback at once.
    /// </summary>
    public bool InterstitialEnabled;
    /// <summary>
    /// Read by Init for verbose SDK logging and by the interstitial loaded callback.
    /// </summary>
    public bool DebugMode;
    
    /// <summary>
    /// This will invoke when a rewarded video is available 
    /// </summary>
    private static event Action<bool> OnRewardedVideoAvailableEvent;
    /// <summary>
    /// This will invoke when MAX sdk is Ready with this device and can start loading the ads.
    /// </summary>
    public static event Action OnMaxReady;
    public static event Action<bool> OnRewardedVideoAvailable
    {
        add
        {
            // Starts a rewarded load when none is marked ready, so a listener added now can hear a
            // later availability result.
            _instance.CheckCurrentRewardedLoadStatus();
            OnRewardedVideoAvailableEvent += value;
        }
        remove => OnRewardedVideoAvailableEvent -= value;
    }

    /// <summary>
    /// Check to ensure the instance persists when scenes change
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void InitializeAfterLoad()
    {
        // Clears the static flag so the next Setup subscribes the SDK callbacks.
        isEventsSetup = false;
        CheckAndCreateInstance();
    }

    public static GarnodorAdManager Instance => _instance;

    private static bool isEventsSetup;

    /// <summary>
    /// Shows the cross promo over the rect: its anchors are fractions of the screen, which the
    /// SDK takes as percentages from the top left.
    /// </summary>
    public void ShowCrossPromo(RectTransform crossPromoImage) 
    {
        // Unity anchors run from the bottom, so y is flipped: anchors min (0.1, 0.2) and max (0.5,
        // 0.6) give x 10, y (1 - 0.6) * 100 = 40, width 40, height 40.
        ShowCrossPromo(crossPromoImage.anchorMin.x * 100f, (1f - crossPromoImage.anchorMax.y) * 100f,
            (crossPromoImage.anchorMax.x - crossPromoImage.anchorMin.x) * 100f,
            (crossPromoImage.anchorMax.y - crossPromoImage.anchorMin.y) * 100f, crossPromoImage.localEulerAngles.z);
    }

    public void ShowCrossPromo(float xPercentage, float yPercentage,float widthPercentage, float heightPercentage, float rotation) 
    {
        // Nothing is shown when cross promo is disabled in settings.
        if (GarnodorSettings.Load().CrossPromoEnabled)
            MaxSdk.ShowCrossPromo(xPercentage, yPercentage, widthPercentage, heightPercentage, rotation);
    }

    public void HideCrossPromo()
    {
        if (GarnodorSettings.Load().CrossPromoEnabled)
            MaxSdk.HideCrossPromo();
    }

    public static void SetHasUserConsent(bool isGranted)
    {
        MaxSdk.SetHasUserConsent(isGranted);
    }

    public bool DoesConsentApply { get; set; }

    private float oldTimeScale;
    private float oldVolume;
    
    private static bool isRewardedReady = false;

    private bool isRewardGranted;

    /// <summary>
    /// Any platform other than "ios" takes the Android ad unit ids and token lists.
    /// </summary>
    private static bool IsIPhone => DeviceManager.GetInstance().GetPlatform() == "ios";

    private static void CheckAndCreateInstance()
    {
        // Makes repeated calls harmless: only the first creates the object.
        if (_instance != null)
            return;

        GameObject adManagerObject = new GameObject("GarnodorAdManager");
        DontDestroyOnLoad(adManagerObject);
        _instance = adManagerObject.AddComponent<GarnodorAdManager>();

        // With ManualAdManagerInit set, the SDK is not initialized here.
        if (!GarnodorSettings.Load().ManualAdManagerInit)
            _instance.Init();
    }

    public void InitializeBanner(Color bgColor, MaxSdkBase.BannerPosition bannerPos = MaxSdkBase.BannerPosition.BottomCenter)
    {
        // Only creates the banner; ShowBanner makes it visible.
        MaxSdk.CreateBanner(GetBannerAdUnitId(), bannerPos);
        MaxSdk.SetBannerBackgroundColor(GetBannerAdUnitId(), bgColor);
    }

    private void Init()
    {
        // Subscribed before InitializeSdk so the handler is in place when initialization
        // completes; it records whether the consent dialog applies, which CheckConsent reads
        // inside Setup.
        MaxSdkCallbacks.OnSdkInitializedEvent += configuration =>
        {
            DoesConsentApply = configuration.ConsentDialogState == MaxSdkBase.ConsentDialogState.Applies;
            Setup();
        };

        MaxSdk.SetSdkKey(GarnodorSettings.Load().ApplovinSDKKey);
        MaxSdk.SetVerboseLogging(DebugMode);
        MaxSdk.InitializeSdk();
    }

    private void CheckConsent()
    {
        // The panel appears only where consent applies and the user has not yet given GDPR
        // consent.
        if (DoesConsentApply && !PrivacyPoliciesConsent.Instance.HasUserGDPRConsent)
            DisplayConsentScreen();
    }

    /// <summary>
    /// Loads the consent scene Bootstrap3 additively, unless it is already loaded, and shows or
    /// hides its panel.
    /// </summary>
    public void DisplayConsentScreen(bool activatePanel = true)
    {
        if (dataPermissionPanel == null)
        {
            // Additive loading keeps the current scenes loaded alongside the consent scene.
            SceneManager.LoadScene("Bootstrap3", LoadSceneMode.Additive);
            dataPermissionPanel = FindObjectOfType<DataPermissionPanel>().gameObject;
        }

        dataPermissionPanel.SetActive(activatePanel);
    }

    private void Setup()
    {
        // Without this guard a second SDK init callback would subscribe each handler again and
        // every ad event would run twice.
        if (!isEventsSetup)
        {
            isEventsSetup = true;

            MaxSdkCallbacks.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
            MaxSdkCallbacks.OnInterstitialLoadFailedEvent += OnInterstitialLoadFailedEvent;
            MaxSdkCallbacks.OnInterstitialDisplayedEvent += OnInterstitialDisplayedEvent;
            MaxSdkCallbacks.OnInterstitialClickedEvent += OnInterstitialClickedEvent;
            MaxSdkCallbacks.OnInterstitialAdFailedToDisplayEvent += OnInterstitialAdFailedToDisplayEvent;
            MaxSdkCallbacks.OnInterstitialHiddenEvent += OnInterstitialHiddenEvent;

            MaxSdkCallbacks.OnRewardedAdLoadedEvent += OnRewardedAdLoadedEvent;
            MaxSdkCallbacks.OnRewardedAdLoadFailedEvent += OnRewardedAdLoadFailedEvent;
            MaxSdkCallbacks.OnRewardedAdDisplayedEvent += OnRewardedAdDisplayedEvent;
            MaxSdkCallbacks.OnRewardedAdClickedEvent += OnRewardedAdClickedEvent;
            MaxSdkCallbacks.OnRewardedAdFailedToDisplayEvent += OnRewardedAdFailedToDisplayEvent;
            MaxSdkCallbacks.OnRewardedAdReceivedRewardEvent += OnRewardedAdReceivedRewardEvent;
            MaxSdkCallbacks.OnRewardedAdHiddenEvent += OnRewardedAdHiddenEvent;
        }

        LoadInterstitial();
        LoadRewardedAd();

        // Raised after the first loads are requested, not once they finish.
        OnMaxReady?.Invoke();

        CheckConsent();
    }

    private void OnInterstitialDisplayedEvent(string adUnitId)
    {
        Analytics.LogAdDisplayed(AdType.INTERSTITIAL, interstitialSource);
        Analytics.LogAdStarted(AdType.INTERSTITIAL, interstitialSource);

        GarnodorSettings settings = GarnodorSettings.Load();
        // Each display bumps a persistent counter; the token list depends on the platform.
        IncrementAdjustEvent("WatchInterstitialEvents", IsIPhone ? settings.WatchInterstitialEventsiOS : settings.WatchInterstitialEventsAndroid);
    }

    private void CheckCurrentRewardedLoadStatus()
    {
        // The static flag is set by the loaded callback and cleared on failure or display.
        if (!isRewardedReady)
            LoadRewardedAd();
    }

    private void OnInterstitialClickedEvent(string adUnitId)
    {
        GarnodorSettings settings = GarnodorSettings.Load();
        IncrementAdjustEvent("ClickInterstitialEvents", IsIPhone ? settings.ClickInterstitialEventsiOS : settings.ClickInterstitialEventsAndroid);
    }

    /// <summary>
    /// Counts the event in PlayerPrefs and tracks each Adjust token whose count the new total
    /// reaches exactly.
    /// </summary>
    private void IncrementAdjustEvent(string playerPrefsName, List<AdjustTokenInfo> list)
    {
        // Worked case: a stored count of 2 becomes 3, so a token with count 3 is logged while
        // tokens with counts 1 or 5 are not; with exact matching each token fires once until
        // PlayerPrefs is cleared.
        int count = PlayerPrefs.GetInt(playerPrefsName, 0) + 1;
        PlayerPrefs.SetInt(playerPrefsName, count);

        foreach (AdjustTokenInfo tokenInfo in list)
        {
            if (tokenInfo.count == count)
                Analytics.LogAdjustEvent(tokenInfo.token);
        }
    }

    private void OnRewardedAdLoadedEvent(string adUnitId)
    {
        isRewardedReady = true;
        // Tells listeners a rewarded ad can be shown now.
        OnRewardedVideoAvailableEvent?.Invoke(true);
    }

    private void OnInterstitialLoadedEvent(string adUnitId)
    {
        if (DebugMode)
            Debug.Log("Interstitial loaded: " + adUnitId);
    }

    private void OnRewardedAdLoadFailedEvent(string adUnitId, int errorCode)
    {
        isRewardedReady = false;
        OnRewardedVideoAvailableEvent?.Invoke(false);
        // Retries at once, unlike interstitials, which wait a configured interval.
        LoadRewardedAd();
    }

    private void OnRewardedAdDisplayedEvent(string adUnitId)
    {
        // A displayed ad is used up, so it counts as not ready until the next load.
        isRewardedReady = false;
        Analytics.LogAdDisplayed(AdType.REWARDED, rewardedSource);
        Analytics.LogAdStarted(AdType.REWARDED, rewardedSource);

        GarnodorSettings settings = GarnodorSettings.Load();
        IncrementAdjustEvent("WatchRewardedEvents", IsIPhone ? settings.WatchRewardedEventsiOS : settings.WatchRewardedEventsAndroid);
    }

    private void OnRewardedAdClickedEvent(string adUnitId)
    {
        GarnodorSettings settings = GarnodorSettings.Load();
        IncrementAdjustEvent("ClickRewardedEvents", IsIPhone ? settings.ClickRewardedEventsiOS : settings.ClickRewardedEventsAndroid);
    }

    private void OnRewardedAdFailedToDisplayEvent(string adUnitId, int errorCode)
    {
        isRewardedReady = false;
        // A failed display reports no reward; the closed callback is not called on this path.
        curRewardedAdRewardedCallback?.Invoke(false);
        ResumeGame();
        LoadRewardedAd();
    }

    private void OnRewardedAdReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward)
    {
        // Read later by RewardedClosed and reset by ShowRewardedAd before each show.
        isRewardGranted = true;
    }

    private void OnRewardedAdHiddenEvent(string adUnitId)
    {
        // Defers RewardedClosed by one frame; isRewardGranted is read only then, so a reward event
        // in that frame still counts.
        StartCoroutine(OnRewardedVideoAdClosedDelayedRoutine());
    }

    private void OnInterstitialLoadFailedEvent(string adUnitId, int errorCode)
    {
        // Waits InterstitialReloadAttemptInterval seconds before the next load attempt.
        StartCoroutine(ReloadInterstitialRoutine());
    }

    private void OnInterstitialAdFailedToDisplayEvent(string adUnitId, int errorCode)
    {
        // Treated like a close: the game resumes, the closed callback runs and a new load starts.
        OnInterstitialHiddenEvent(adUnitId);
    }

    private void OnInterstitialHiddenEvent(string adUnitId)
    {
        ResumeGame();
        curInterstitialAdClosedCallback?.Invoke();
        LoadInterstitial();
    }

    private void LoadInterstitial()
    {
        MaxSdk.LoadInterstitial(GetInterstitialAdUnitId());
    }

    private void LoadRewardedAd()
    {
        MaxSdk.LoadRewardedAd(GetRewardedAdUnitId());
    }

    public void ShowMediationDebugger()
    {
        MaxSdk.ShowMediationDebugger();
    }

    public void ShowRewardedAd(string source, Action<bool> rewardedCallback, Action closedCallback = null)
    {
        // Stored before the availability check, so even a refused request replaces the previous
        // callbacks.
        rewardedSource = source;
        curRewardedAdRewardedCallback = rewardedCallback;
        curRewardedAdClosedCallback = closedCallback;

        if (!IsRewardedAdAvailable())
        {
            // When no ad is ready, only the rewarded callback hears false and the game is never
            // paused.
            rewardedCallback?.Invoke(false);
            return;
        }

        // Reset so a reward from an earlier ad cannot carry over into this one.
        isRewardGranted = false;
        Analytics.LogAdWillDisplay(AdType.REWARDED, source);
        PauseGame();
        MaxSdk.ShowRewardedAd(GetRewardedAdUnitId());
    }

    public void ShowBanner(string levelId)
    {
        MaxSdk.ShowBanner(GetBannerAdUnitId());
        Analytics.LogAdDisplayed(AdType.BANNER, levelId);
    }

    public void HideBanner()
    {
        MaxSdk.HideBanner(GetBannerAdUnitId());
    }

    public void ShowInterstitialAd(string source, Action closedCallback = null)
    {
        interstitialSource = source;
        curInterstitialAdClosedCallback = closedCallback;

        // Whether disabled or not ready, the closed callback runs at once so the caller's flow
        // continues.
        if (!InterstitialEnabled || !IsInterstitialAvailable())
        {
            closedCallback?.Invoke();
            return;
        }

        Analytics.LogAdWillDisplay(AdType.INTERSTITIAL, source);
        PauseGame();
        MaxSdk.ShowInterstitial(GetInterstitialAdUnitId());
    }

    [Obsolete]
    public bool IsAdAvailable()
    {
        return IsRewardedAdAvailable();
    }

    public bool IsRewardedAdAvailable()
    {
        // Asks the SDK directly instead of the isRewardedReady flag.
        return MaxSdk.IsRewardedAdReady(GetRewardedAdUnitId());
    }

    public bool IsInterstitialAvailable()
    {
        return MaxSdk.IsInterstitialReady(GetInterstitialAdUnitId());
    }

    private IEnumerator OnRewardedVideoAdClosedDelayedRoutine()
    {
        yield return null;

        RewardedClosed();
    }

    private IEnumerator ReloadInterstitialRoutine()
    {
        // The interval is read from settings when each retry starts.
        yield return new WaitForSeconds(GarnodorSettings.Load().InterstitialReloadAttemptInterval);

        LoadInterstitial();
    }

    private void RewardedClosed()
    {
        // Resumes before the callbacks run, so they see normal time scale and volume.
        ResumeGame();
        curRewardedAdRewardedCallback?.Invoke(isRewardGranted);
        curRewardedAdClosedCallback?.Invoke();
        LoadRewardedAd();
    }

    /// <summary>
    /// Stops game time and sound while an ad shows; ResumeGame puts them back.
    /// </summary>
    private void PauseGame()
    {
        // Saved so ResumeGame restores the exact earlier values rather than 1.
        oldTimeScale = Time.timeScale;
        oldVolume = AudioListener.volume;
        Time.timeScale = 0f;
        AudioListener.volume = 0f;
    }

    private void ResumeGame()
    {
        Time.timeScale = oldTimeScale;
        AudioListener.volume = oldVolume;
    }

    private string GetRewardedAdUnitId()
    {
        // Settings are loaded again on each call, so the id follows the current settings.
        GarnodorSettings settings = GarnodorSettings.Load();
        return IsIPhone ? settings.ApplovinRewardedAdUnitIOSId : settings.ApplovinRewardedAdUnitAndroidId;
    }

    private string GetBannerAdUnitId()
    {
        GarnodorSettings settings = GarnodorSettings.Load();
        return IsIPhone ? settings.ApplovinBannerAdUnitIOSId : settings.ApplovinBannerAdUnitAndroidId;
    }

    private string GetInterstitialAdUnitId()
    {
        GarnodorSettings settings = GarnodorSettings.Load();
        return IsIPhone ? settings.ApplovinInterstitialAdUnitIOSId : settings.ApplovinInterstitialAdUnitAndroidId;
    }
}
