using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.adjust.sdk;
using Garnodor;
using Garnodor.Analytics;
using Garnodor.Editor;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    [Fact]
    public void StartUp_EventsReachTheCollectorThroughTheEndpointsTheEnvironmentSelects()
    {
        Host.NewRun();
        Host.Start();

        var started = Host.Received("deltadna", "gameStarted");
        Assert.Equal("Android_Phone", (string)started["eventParams"]["hardwareType"]);
        Assert.Matches("^[+-][0-9]{4}$", (string)started["eventParams"]["timezoneOffset"]);
        var attribution = Host.Received("bigquery", AnalyticsConstants.EVENT_ATTRIBUTION_RECEIVED);
        Assert.Equal("unity", (string)attribution["tracker_token"]);
        Assert.Equal("com.dalrito.rainbowmonsters", (string)attribution[AnalyticsReservedFields.APP_IDENTIFIER]);
        Assert.True(Adjust.enabled);
        Assert.Equal(new[] { "YOUR_ADJUST_EVENT_TOKEN", "FirstAppOpen", AnalyticsConstants.SESSION_START }, Adjust.trackedEvents.Select(e => e.eventToken));

        Analytics.LogEvent("chest_opened", new Dictionary<string, object> { ["chest"] = "gold", ["coins"] = 120 });
        Analytics.LogScreen("shop");
        Analytics.LogButton("shop", "buy");
        Analytics.LogLevelStarted("3");
        Analytics.LogLevelFailed("3", 40);
        Analytics.LogAdDisplayed(AdType.BANNER, "level_3");

        var chest = Host.Received("bigquery", "chest_opened");
        Assert.Equal("gold", (string)chest["chest"]);
        Assert.Equal(120, (int)chest["coins"]);
        Assert.Equal("1", (string)chest["AdNetworks"]);
        Assert.False(string.IsNullOrEmpty((string)chest[AnalyticsReservedFields.SESSION_ID]));
        Assert.Equal("buy", (string)Host.Received("bigquery", "button_tapped")[AnalyticsReservedFields.BUTTON_NAME]);
        Assert.Equal("shop", (string)Host.Received("bigquery", "screen_viewed")[AnalyticsReservedFields.SCREEN_NAME]);
        Assert.Equal("level_3", (string)Host.Received("bigquery", "level_started")["source"]);
        Assert.Equal(40, (int)Host.Received("bigquery", "level_failed")["seconds"]);
        Assert.Equal("banner", (string)Host.Received("bigquery", "Ad_displayed_Event")[AnalyticsReservedFields.AD_TYPE]);
        Assert.False(Host.Has("deltadna", "chest_opened"));
    }

    [Fact]
    public void DashboardEnvironment_SendsToDeltaDnaInAPlayerBuildAndIsSwitchedBackInTheEditor()
    {
        GarnodorSettings settings = Host.NewRun();
        settings.garnodorEnvironment = GarnodorEnvironment.Dashboard;
        Host.Start();

        Analytics.LogAdStarted(AdType.REWARDED, "shop");
        Analytics.LogEvent("dashboard_event");
#if UNITY_EDITOR
        Assert.Equal(GarnodorEnvironment.plugin, settings.garnodorEnvironment);
        Assert.Contains("\"garnodorEnvironment\":0", System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "GarnodorSettings.json")));
        Assert.NotNull(Host.Received("bigquery", "dashboard_event"));
#else
        Assert.Equal("rewarded", (string)Host.Received("deltadna", "adStart")["eventParams"][AnalyticsReservedFields.AD_TYPE]);
        Assert.NotNull(Host.Received("deltadna", "dashboard_event"));
        Assert.False(Host.Has("bigquery", "dashboard_event"));
#endif
    }

    [Fact]
    public void LogLevelSucceeded_FirstTimePlayFollowsSaveManagerAndTheLevelEventGoesToBothEndpoints()
    {
        Host.NewRun();
        Host.Start();
        SaveManager.data.maxUnlockedLevelId = 4;

        Analytics.LogLevelSucceeded("4", 30);
        Analytics.LogLevelSucceeded("5", 25);

        Assert.Equal(25, (int)Host.Received("bigquery", "level_5")[AnalyticsReservedFields.LEVEL_DURATION]);
        var succeeded = Host.Collector.Events.Where(e => e.endpoint == "bigquery" && (string)e.body["event_type"] == "level_succeeded");
        Assert.Equal(new[] { 0, 1 }, succeeded.Select(e => (int)e.body["firstTimePlay"]));
        Assert.Equal("5", (string)Host.Received("deltadna", "level_5")["eventParams"][AnalyticsReservedFields.LEVEL_ID]);
        Assert.False(Host.Has("bigquery", "level_4"));
        SaveManager.data.maxUnlockedLevelId = 0;
    }

    [Fact]
    public void LogEvent_ReservedKeyComesOutAsCustomKey()
    {
        Host.NewRun();
        Host.Start();

        Analytics.LogEvent("profile", new Dictionary<string, object> { [AnalyticsConstants.COUNTRY] = "FR", ["name"] = "x" });

        var profile = Host.Received("bigquery", "profile");
        Assert.Equal("FR", (string)profile["custom_country"]);
        Assert.Null(profile["country"]);
        Assert.Equal("x", (string)profile["name"]);
    }

#if !UNITY_EDITOR
    [Fact]
    public void LogPurchase_TracksTheAdjustRevenueEventAndSendsTheRevenueEvent()
    {
        Host.NewRun();
        Host.Start();

        Analytics.LogPurchase("gems_100", 4.99, "EUR", "receipt-1", "shop");

        AdjustEvent revenue = Adjust.trackedEvents.Last();
        Assert.Equal("android-purchase", revenue.eventToken);
        Assert.Equal(4.99, revenue.revenue);
        Assert.Equal("EUR", revenue.currency);
        var sent = Host.Received("bigquery", AnalyticsConstants.REVENUE);
        Assert.Equal("gems_100", (string)sent[AnalyticsConstants.PRODUCT_ID]);
        Assert.Equal("shop", (string)sent[AnalyticsConstants.SOURCE]);
    }
#endif

    [Fact]
    public void LogAdjustEvent_TracksTheTokenOnlyWithTheAdjustNetwork()
    {
        GarnodorSettings settings = Host.NewRun();
        Host.Start();

        Analytics.LogAdjustEvent("level_10");
        settings.networks.Remove(AnalyticsNetwork.adjust);
        Analytics.LogAdjustEvent("level_20");

        Assert.Equal("level_10", Adjust.trackedEvents.Last().eventToken);
    }

    [Fact]
    public void SetHasUserConsent_StoresConsentAndTheAdvertisingIdReachesLaterEvents()
    {
        Host.NewRun();
        Host.Start();
        Application.advertisingIdentifier = "";

        Analytics.SetHasUserConsent(true);
        Analytics.LogEvent("after_consent");

        Assert.Equal(2, PlayerPrefs.GetInt("AnalyticsConsent"));
        Assert.Equal(Application.deviceAdvertisingIdentifier, (string)Host.Received("bigquery", "after_consent")[AnalyticsReservedFields.IDFA]);
        Analytics.SetHasUserConsent(false);
        Assert.Equal(1, PlayerPrefs.GetInt("AnalyticsConsent"));
    }

    [Fact]
    public void DeltaDna_A400AnswerRemovesOnlyTheRefusedEvents()
    {
        Host.NewRun();
        PlayerPrefs.SetString("gg_an_dl", "[{\"eventParams\":{}},{\"eventName\":\"kept\",\"eventTimestamp\":\"2026-01-01T00:00:00.000Z+0000\",\"eventParams\":{}}]");
        var endpoint = new DeltaDNAEndpoint();
        endpoint.Init();

        endpoint.Update(1f);
        Host.StepUntil(() => Host.Queue<DeltaDNAEndpoint>().Count == 1);

        Assert.Contains("kept", Host.Queue<DeltaDNAEndpoint>()[0]);
        Assert.Empty(Host.Collector.Events);

        endpoint.Update(1f);
        Host.StepUntil(() => Host.Queue<DeltaDNAEndpoint>().Count == 0);

        Assert.Equal("kept", (string)Host.Collector.Events.Single().body["eventName"]);
        Assert.Equal($"/collect/api/version/15/bulkevents/{(Debug.isDebugBuild ? "dev-key" : "live-key")}/", Host.Collector.Events[0].path);
    }

    [Fact]
    public void DeltaDna_AttributionEventIsQueuedWithItsProvider()
    {
        Host.NewRun();
        new DeltaDNAEndpoint().LogStandardEvent(StandardEventType.Attribution, new Dictionary<string, object> { ["Provider"] = "adjust" });

        Assert.Contains("\"provider\":\"adjust\"", Host.Queue<DeltaDNAEndpoint>().Single());
    }

    [Fact]
    public void EventsLoggedDuringAnUploadStayQueuedForTheNextOne()
    {
        Host.NewRun();
        var bigquery = new BigqueryEndpoint();
        var deltaDna = new DeltaDNAEndpoint();
        bigquery.Init();
        deltaDna.Init();
        bigquery.LogCustomEvent("sent", null);
        deltaDna.LogCustomEvent("sent", null);

        bigquery.Update(1f);
        deltaDna.Update(1f);
        bigquery.LogCustomEvent("later", null);
        deltaDna.LogCustomEvent("later", null);
        Host.StepUntil(() => Host.Queue<BigqueryEndpoint>().Count == 1 && Host.Queue<DeltaDNAEndpoint>().Count == 1);

        Assert.Contains("later", Host.Queue<BigqueryEndpoint>()[0]);
        Assert.Contains("later", Host.Queue<DeltaDNAEndpoint>()[0]);
        Assert.Equal(2, Host.Collector.Events.Count);
    }

    [Fact]
    public void ConnectionError_KeepsTheQueue()
    {
        Host.NewRun();
        Host.Collector.Dispose();
        var endpoint = new BigqueryEndpoint();
        endpoint.Init();
        endpoint.LogCustomEvent("offline", null);

        endpoint.Update(1f);
        var running = typeof(BigqueryEndpoint).GetField("isRequestRunning", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True((bool)running.GetValue(endpoint));
        Host.StepUntil(() => !(bool)running.GetValue(endpoint));

        Assert.Contains("offline", Host.Queue<BigqueryEndpoint>().Single());
    }

    [Fact]
    public void SavedQueue_IsLoadedByTheNextEndpointAndSent()
    {
        Host.NewRun();
        var first = new BigqueryEndpoint();
        first.Init();
        first.LogStandardEvent(StandardEventType.TUTORIAL_BEGIN, new Dictionary<string, object> { ["step"] = 1 });
        first.Save();
        Host.Queue<BigqueryEndpoint>().Clear();

        var next = new BigqueryEndpoint();
        next.Init();
        next.Update(1f);

        Assert.Equal(1, (int)Host.Received("bigquery", "Tutorial_Achievement")["step"]);
    }
}
