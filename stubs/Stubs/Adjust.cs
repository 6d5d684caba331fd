// Stand-in for the Adjust attribution SDK and its purchase add-on: keeps what it is given where
// a caller can read it, and answers the attribution callback from the config it is started with.
// Also the device's app-tracking prompt (RequestClientTracking), which only counts its requests.
using System;
using System.Collections.Generic;
using com.adjust.sdk.purchase;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }
    public enum AdjustLogLevel { Verbose, Info, Error }

    public class AdjustEvent
    {
        public readonly string eventToken;
        public double? revenue;
        public string currency;

        public AdjustEvent(string eventToken) => this.eventToken = eventToken;

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }
    }

    public class AdjustAttribution
    {
        public string TrackerToken, TrackerName, Network, Campaign, Adgroup, Creative, ClickLabel, Adid, CostCurrency;
        public double? CostAmount;
    }

    public static class Adjust
    {
        public static bool enabled;
        public static bool eventBufferingEnabled;
        public static bool paused;
        public static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();
        public static ADJPConfig purchaseConfig;
        public static ADJPConfig config;
        public static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();

        /// <summary>
        /// Only stores the flag: trackEvent still records events while it is false, unlike a
        /// disabled Adjust SDK.
        /// </summary>
        public static void setEnabled(bool enabled) => Adjust.enabled = enabled;
        public static void setEventBufferingEnabled(bool enabled) => eventBufferingEnabled = enabled;
        public static void addSessionCallbackParameter(string key, string value) => sessionCallbackParameters[key] = value;
        public static void initSdkPurchase(ADJPConfig config) => purchaseConfig = config;
        /// <summary>
        /// Only appends the event to trackedEvents, where the Adjust SDK sends it to Adjust's
        /// servers.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent) => trackedEvents.Add(adjustEvent);
        public static void onPause() => paused = true;
        public static void onResume() => paused = false;

        /// <summary>Starts the SDK with the config; its attribution callback is answered once.</summary>
        public static void onCreate(ADJPConfig config)
        {
            Adjust.config = config;
            if (config.attributionCallback == null || config.attributionAnswered) return;
            config.attributionAnswered = true;
            // Answered at once, on the calling thread, with an organic attribution built from
            // DefaultTracker; the Adjust SDK calls back later, once attribution comes from its
            // servers.
            config.attributionCallback(new AdjustAttribution { TrackerToken = config.DefaultTracker, TrackerName = config.DefaultTracker, Network = "Organic" });
        }
    }
}

namespace com.adjust.sdk.purchase
{
    public class ADJPConfig
    {
        public readonly string AppToken;
        public readonly AdjustEnvironment Environment;
        internal Action<AdjustAttribution> attributionCallback;
        internal bool attributionAnswered;

        public AdjustLogLevel LogLevel { get; set; }
        public double DelayStart { get; set; }
        public bool SendInBackground { get; set; }
        public string DefaultTracker { get; set; }
        public string CustomEndpoint { get; set; }

        public ADJPConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public void PSubscribeAttributionCallback(Action<AdjustAttribution> callback) => attributionCallback = callback;
    }
}

/// <summary>Stand-in for the device's app-tracking prompt; it records that it was asked.</summary>
public static class RequestClientTracking
{
    public static int requests;
    public static void requestTrackingAuthorization() => requests++;
}
