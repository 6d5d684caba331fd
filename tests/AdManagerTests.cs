/*
 * Checks the ad manager after Host.Start through the state MaxSdk records: readiness and remote
 * variables, rewarded and interstitial shows that pause and restore the game, a failed load and
 * its retry, the rewarded-view milestone, and banner and cross-promo placement. Ad unit ids come
 * from the settings Host.NewRun returns, so blanking one makes its loads fail. Shown ads finish
 * over a few Host.Steps frames, and logged events are awaited at the collector with Host.Received.
 */
using System.Collections.Generic;
using System.Linq;
using com.adjust.sdk;
using Garnodor.Analytics;
using Garnodor.Editor;
using UnityEngine;
using Xunit;

public class AdManagerTests
{
    [Fact]
    public void StartUp_RaisesOnMaxReadyAndLoadsBothAds()
    {
        Host.NewRun();
        int ready = 0;
        void OnReady() => ready++;
        // It is subscribed before Start because the event is raised during start-up, and removed
        // afterwards because the event is static and outlives the run.
        GarnodorAdManager.OnMaxReady += OnReady;
        Host.Start();
        GarnodorAdManager.OnMaxReady -= OnReady;

        Assert.Equal(1, ready);
        Assert.Equal("example-sdk-key", MaxSdk.SdkKey);
        Assert.True(GarnodorAdManager.Instance.IsRewardedAdAvailable());
        Assert.True(GarnodorAdManager.Instance.IsInterstitialAvailable());
        // A value set in MaxSdk's variable service is returned; a name without a value gives the
        // default passed in.
        MaxSdk.VariableService.Values["coins"] = "200";
        Assert.Equal("200", Analytics.GetMaxVariable("coins", "100"));
        Assert.Equal("1", Analytics.GetMaxVariable("lives", "1"));
    }

    [Fact]
    public void RewardedAdShownToTheEnd_RewardsThenClosesRestoresTheGameLogsAndReloads()
    {
        Host.NewRun();
        Host.Start();
        // A non-default volume shows that the original value comes back after the ad.
        AudioListener.volume = 0.8f;
        var calls = new List<string>();

        GarnodorAdManager.Instance.ShowRewardedAd("shop", rewarded => calls.Add("rewarded " + rewarded), () => calls.Add("closed"));
        // Time stops as soon as the ad is shown and starts again after it closes.
        Assert.Equal(0f, Time.timeScale);
        Host.Steps(3);

        // The reward callback runs before the close callback.
        Assert.Equal(new[] { "rewarded True", "closed" }, calls);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.8f, AudioListener.volume);
        Assert.Equal("shop", (string)Host.Received("bigquery", "Ad_will_display_Event")[AnalyticsReservedFields.AD_SOURCE]);
        Assert.Equal("rewarded", (string)Host.Received("bigquery", "Ad_displayed_Event")[AnalyticsReservedFields.AD_TYPE]);
        Assert.NotNull(Host.Received("bigquery", "Ad_started_Event"));
        // The ad is loaded again after it closes.
        Assert.True(GarnodorAdManager.Instance.IsRewardedAdAvailable());
    }

    [Fact]
    public void RewardedAdWithNothingLoaded_AnswersFalseAndTellsSubscribersNoneIsAvailable()
    {
        // An empty rewarded ad unit id means no rewarded ad ever loads.
        Host.NewRun().ApplovinRewardedAdUnitAndroidId = "";
        Host.Start();
        var available = new List<bool>();
        GarnodorAdManager.OnRewardedVideoAvailable += available.Add;
        Host.Steps(2);
        GarnodorAdManager.OnRewardedVideoAvailable -= available.Add;
        bool? result = null;

        // With nothing loaded, the callback answers false at once, before any frame passes.
        GarnodorAdManager.Instance.ShowRewardedAd("shop", rewarded => result = rewarded);

        Assert.False(result);
        Assert.Contains(false, available);
    }

    [Fact]
    public void Interstitial_IsShownOnlyWhenEnabled()
    {
        Host.NewRun();
        Host.Start();
        int closed = 0;

        // Interstitials are off by default: the close callback runs straight away, though one was
        // still loaded at start.
        GarnodorAdManager.Instance.ShowInterstitialAd("level_2", () => closed++);
        Assert.Equal(1, closed);
        Assert.Contains("android-interstitial", MaxSdk.LoadedInterstitials);

        GarnodorAdManager.Instance.InterstitialEnabled = true;
        GarnodorAdManager.Instance.ShowInterstitialAd("level_2", () => closed++);
        Assert.Equal(0f, Time.timeScale);
        Host.Steps(2);

        Assert.Equal(2, closed);
        Assert.True(GarnodorAdManager.Instance.IsInterstitialAvailable());
        Assert.Equal("interstitial", (string)Host.Received("bigquery", "Ad_displayed_Event")[AnalyticsReservedFields.AD_TYPE]);
    }

    [Fact]
    public void FailedInterstitialLoad_RetriesAfterTheIntervalAndNotBefore()
    {
        GarnodorSettings settings = Host.NewRun();
        settings.ApplovinInterstitialAdUnitAndroidId = "";
        Host.Start();
        settings.ApplovinInterstitialAdUnitAndroidId = "android-interstitial";

        // The load failed at start with the empty id, and the id is put back so the retry can
        // succeed; 28 one-second frames are too soon for it, 31 are enough.
        Host.Steps(28, 1f);
        Assert.False(GarnodorAdManager.Instance.IsInterstitialAvailable());
        Host.Steps(3, 1f);

        Assert.True(GarnodorAdManager.Instance.IsInterstitialAvailable());
    }

    [Fact]
    public void SecondView_TracksTheWatchMilestoneOnce()
    {
        Host.NewRun();
        Host.Start();
        // The second view tracks the milestone token once and the third adds none, while the view
        // count in PlayerPrefs keeps rising.
        int Milestones() => Adjust.trackedEvents.Count(e => e.eventToken == "android-rewarded-2");

        for (int view = 1; view <= 3; view++)
        {
            GarnodorAdManager.Instance.ShowRewardedAd("shop", _ => { });
            Host.Steps(4);
            Assert.Equal(view >= 2 ? 1 : 0, Milestones());
        }
        Assert.Equal(3, PlayerPrefs.GetInt("WatchRewardedEvents"));
    }

    [Fact]
    public void BannerAndCrossPromo_FollowTheSettings()
    {
        GarnodorSettings settings = Host.NewRun();
        Host.Start();
        var rect = new GameObject("Promo", typeof(RectTransform)).GetComponent<RectTransform>();
        (rect.anchorMin, rect.anchorMax) = (new Vector2(0.1f, 0.5f), new Vector2(0.3f, 0.9f));

        // Showing, placing and hiding all act on the android banner unit, and showing logs an
        // ad-displayed event with the placement.
        GarnodorAdManager.Instance.InitializeBanner(Color.white, MaxSdkBase.BannerPosition.TopCenter);
        GarnodorAdManager.Instance.ShowBanner("level_7");
        Assert.True(MaxSdk.Banners["android-banner"].shown);
        Assert.Equal(MaxSdkBase.BannerPosition.TopCenter, MaxSdk.Banners["android-banner"].position);
        GarnodorAdManager.Instance.HideBanner();
        Assert.False(MaxSdk.Banners["android-banner"].shown);
        Assert.Equal("level_7", (string)Host.Received("bigquery", "Ad_displayed_Event")[AnalyticsReservedFields.AD_SOURCE]);

        // Nothing is shown while CrossPromoEnabled is off.
        GarnodorAdManager.Instance.ShowCrossPromo(rect);
        Assert.Null(MaxSdk.CrossPromo);
        settings.CrossPromoEnabled = true;
        GarnodorAdManager.Instance.ShowCrossPromo(rect);
        // The first four values match the anchors in percent: 0.1×100, (1−0.9)×100, width
        // (0.3−0.1)×100 and height (0.9−0.5)×100; rounding to three places absorbs float error.
        Assert.Equal(new[] { 10f, 10f, 20f, 40f, 0f }, MaxSdk.CrossPromo.Select(v => (float)System.Math.Round(v, 3)));
        GarnodorAdManager.Instance.HideCrossPromo();
        Assert.Null(MaxSdk.CrossPromo);
    }
}
