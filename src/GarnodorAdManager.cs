using System;
using System.Collections;
using System.Collections.Generic;
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GarnodorAdManager : MonoBehaviour
{
    /// <summary>
    /// Static, so one manager is shared by every scene and by the static event accessors.
    /// </summary>
    private static GarnodorAdManager _instance;
    private GameObject dataPermissionPanel;
    
    private string interstitialSource;
    private string rewardedSource;
    
    private string loadedInterstitialNetwork;
    private string loadedRewardedNetwork;
   
    private Action<bool> curRewardedAdRewardedCallback;
    private Action curRewardedAdClosedCallback;
    private Action curInterstitialAdClosedCallback;
    public bool InterstitialEnabled;
    public bool DebugMode;
    
    /// <summary>
    /// This will invoke when a rewarded video is available 
    /// </summary>
    private static event Action<bool> OnRewardedVideoAvailableEvent;
    /// <summary>
    /// This will invoke when MAX sdk is Ready with this device and can start loading the ads.
    /// </summary>
    public static event Action OnMaxReady;
    /// <summary>
    /// Subscribing reads _instance, so it must be set before any handler is added, or the add
    /// throws NullReferenceException. The rewarded load status is checked before the new handler
    /// joins the event.
    /// </summary>
    public static event Action<bool> OnRewardedVideoAvailable
    {
        add
        {
            _instance.CheckCurrentRewardedLoadStatus();
            OnRewardedVideoAvailableEvent += value;
        }
        // Removing a handler does not touch _instance, so it works even when no instance exists.
        remove => OnRewardedVideoAvailableEvent -= value;
    }

    /// <summary>
    /// Check to ensure the instance persists when scenes change
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void InitializeAfterLoad()
    {
        // Static flags keep their value while the domain stays loaded, so this one is cleared
        // before the instance is created.
        isEventsSetup = false;
        CheckAndCreateInstance();
    }

    public static GarnodorAdManager Instance => _instance;

    private static bool isEventsSetup;

    public void ShowCrossPromo(RectTransform crossPromoImage) 
    {
    }

    public void ShowCrossPromo(float xPercentage, float yPercentage,float widthPercentage, float heightPercentage, float rotation) 
    {
    }

    public void HideCrossPromo()
    {
    }

    public static void SetHasUserConsent(bool isGranted)
    {
    }

    public bool DoesConsentApply { get; set; }

    private float oldTimeScale;
    private float oldVolume;
    
    /// <summary>
    /// Static, so the rewarded ready state is shared by all callers and outlives any one instance.
    /// </summary>
    private static bool isRewardedReady = false;

    private static void CheckAndCreateInstance()
    {
    }

    /// <summary>
    /// The banner sits at bottom center unless a position is given.
    /// </summary>
    public void InitializeBanner(Color bgColor, MaxSdkBase.BannerPosition bannerPos = MaxSdkBase.BannerPosition.BottomCenter)
    {
    }

    private void Init()
    {
    }

    private void CheckConsent()
    {
    }

    public void DisplayConsentScreen(bool activatePanel = true)
    {
    }

    private void Setup()
    {
    }

    private void OnInterstitialDisplayedEvent(string obj)
    {
    }

    private void CheckCurrentRewardedLoadStatus()
    {
    }

    private void OnInterstitialClickedEvent(string obj)
    {
    }

    private void IncrementAdjustEvent(string playerPrefsName, List<AdjustTokenInfo> list)
    {
    }

    private void OnRewardedAdLoadedEvent(string obj)
    {
    }

    private void OnInterstitialLoadedEvent(string obj)
    {
    }

    private void OnRewardedAdLoadFailedEvent(string arg1, int arg2)
    {
    }

    private void OnRewardedAdDisplayedEvent(string obj)
    {
    }

    private void OnRewardedAdClickedEvent(string obj)
    {
    }

    private void OnRewardedAdFailedToDisplayEvent(string adUnitId, int errorCode)
    {
    }

    private void OnRewardedAdReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward)
    {
    }

    private void OnRewardedAdHiddenEvent(string adUnitId)
    {
    }

    private void OnInterstitialLoadFailedEvent(string adUnitId, int errorCode)
    {
    }

    private void OnInterstitialAdFailedToDisplayEvent(string adUnitId, int errorCode)
    {
    }

    private void OnInterstitialHiddenEvent(string adUnitId)
    {
    }

    private void LoadInterstitial()
    {
    }

    private void LoadRewardedAd()
    {
    }

    public void ShowMediationDebugger()
    {
    }

    public void ShowRewardedAd(string source, Action<bool> rewardedCallback, Action closedCallback = null)
    {
    }

    public void ShowBanner(string levelId)
    {
    }

    public void HideBanner()
    {
    }

    public void ShowInterstitialAd(string source, Action closedCallback = null)
    {
    }

    [Obsolete]
    public bool IsAdAvailable()
    {
        return false;
    }

    public bool IsRewardedAdAvailable()
    {
        return false;
    }

    public bool IsInterstitialAvailable()
    {
        return false;
    }

    private IEnumerator OnRewardedVideoAdClosedDelayedRoutine()
    {
        yield break;
    }

    private void RewardedClosed()
    {
    }

    private string GetRewardedAdUnitId()
    {
        return null;
    }

    private string GetBannerAdUnitId()
    {
        return null;
    }

    private string GetInterstitialAdUnitId()
    {
        return null;
    }
}
