using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using com.adjust.sdk;
using Garnodor.Analytics;
using Garnodor.Editor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays Unity's part for the tests: each test begins a new run of the game, with its own
/// collector that the settings point both endpoints at.
/// </summary>
static class Host
{
    public static Collector Collector;

    public static GarnodorSettings NewRun(MaxSdkBase.ConsentDialogState consent = MaxSdkBase.ConsentDialogState.DoesNotApply, bool keepPlayerPrefs = false)
    {
        Engine.Reset();
        if (!keepPlayerPrefs) PlayerPrefs.DeleteAll();
        MaxSdk.Reset();
        MaxSdk.ConsentState = consent;
        Adjust.trackedEvents.Clear();
        Application.openedURLs.Clear();
        Queue<BigqueryEndpoint>().Clear();
        Queue<DeltaDNAEndpoint>().Clear();
        Engine.RegisterScene("Bootstrap3", Bootstrap3.Build);
        new GameObject("SelterioCanvas", typeof(RectTransform));
        Collector?.Dispose();
        Collector = new Collector();
        GarnodorSettings settings = GarnodorSettings.Load();
        settings.BigqueryAPIURL = $"http://127.0.0.1:{Collector.Port}/eventv";
        settings.DeltaDNAAPIURL = $"http://127.0.0.1:{Collector.Port}/collect/api";
        return settings;
    }

    /// <summary>The game starts: the start-up methods, then the first frames.</summary>
    public static void Start()
    {
        Engine.RunInitializeOnLoadMethods();
        Steps(2);
    }

    public static void Steps(int frames, float seconds = 0.1f)
    {
        for (int i = 0; i < frames; i++) Engine.Step(seconds);
    }

    public static void StepUntil(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            Engine.Step(1f);
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    /// <summary>The endpoint's queue of events, shared by its instances as in a running game.</summary>
    public static List<string> Queue<T>() => (List<string>)typeof(T).GetField("eventLog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    /// <summary>Waits for the collector to get the event from that endpoint ("bigquery" or "deltadna").</summary>
    public static JsonObject Received(string endpoint, string name)
    {
        JsonObject Find() => Collector.Events.LastOrDefault(e => e.endpoint == endpoint && (string)(e.body["event_type"] ?? e.body["eventName"]) == name).body;
        StepUntil(() => Find() != null);
        return Find();
    }

    public static bool Has(string endpoint, string name) => Collector.Events.Any(e => e.endpoint == endpoint && (string)(e.body["event_type"] ?? e.body["eventName"]) == name);
}
