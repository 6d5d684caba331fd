/*
 * Sends analytics events for the garnodor network. The constructor builds a BigqueryEndpoint and a
 * DeltaDNAEndpoint, initializes both and can log a GAME_STARTED event at once. Later events pass
 * through GetEndpoints to choose their targets and through AddSessionFields to gain the session
 * id, each A/B test's group and the advertising id. Update must be called each frame to hand the
 * frame time to the endpoints, and the ADJUST type skips them to send a revenue event to the
 * Adjust SDK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using com.adjust.sdk;
using Garnodor.Editor;
using UnityEngine;

namespace Garnodor.Analytics
{
    /// <summary>
    /// The garnodor network's logger: creates the two endpoints, adds the session fields to each
    /// event and hands it to the endpoints that its EndpointType names.
    /// </summary>
    public class GarnodorAnalytics
    {
        private readonly List<Endpoint> endpoints = new List<Endpoint>();

        private readonly GarnodorSettings settings;

        private readonly string sessionId;

        private readonly List<ABTest> abTests;

        private string advertisingId;

        public GarnodorAnalytics(GarnodorSettings settings, bool enableStartTime, string sessionId, List<ABTest> abTests)
        {
            this.settings = settings;
            this.sessionId = sessionId;
            this.abTests = abTests;

            endpoints.Add(new BigqueryEndpoint());
            endpoints.Add(new DeltaDNAEndpoint());
            endpoints.ForEach(endpoint => endpoint.Init());

            if (enableStartTime)
            {
                var parameters = new Dictionary<string, object>();
                parameters["Language"] = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                parameters["Country"] = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                // The UTC offset without its colon, e.g. +05:30 becomes +0530.
                parameters["Timezone"] = DateTimeOffset.Now.ToString("zzz").Replace(":", "");
                parameters["SessionID"] = sessionId;

                // GARNODOR selects every endpoint; SetAdvertisingId cannot have run yet, so this
                // event carries no advertising id.
                SendStandardEvent(EndpointType.GARNODOR, StandardEventType.GAME_STARTED, parameters);
            }
        }

        public void SendStandardEvent(EndpointType endpointType, StandardEventType eventType, Dictionary<string, object> parameters)
        {
            foreach (Endpoint endpoint in GetEndpoints(endpointType))
            {
                endpoint.LogStandardEvent(eventType, AddSessionFields(parameters));
            }
        }

        public void SendCustomEvent(EndpointType endpointType, string eventName, Dictionary<string, object> parameters)
        {
            if (endpointType == EndpointType.ADJUST)
            {
                // A revenue event; its token depends on the store.
                string token = DeviceManager.GetInstance().GetPlatform() == "ios" ? settings.AdjustIOSPurchaseEventToken : settings.AdjustAndroidPurchaseEventToken;
                AdjustEvent adjustEvent = new AdjustEvent(token);
                // The parameters must hold the price, convertible to double, and the currency as a
                // string; a missing key throws KeyNotFoundException.
                adjustEvent.setRevenue(Convert.ToDouble(parameters[AnalyticsReservedFields.PRICE]), (string)parameters[AnalyticsReservedFields.CURRENCY]);
                Adjust.trackEvent(adjustEvent);
                return;
            }

            foreach (Endpoint endpoint in GetEndpoints(endpointType))
            {
                endpoint.LogCustomEvent(eventName, AddSessionFields(parameters));
            }
        }

        public void Update()
        {
            foreach (Endpoint endpoint in endpoints)
            {
                // Each endpoint gets Unity's frame time, whatever its type.
                endpoint.Update(Time.deltaTime);
            }
        }

        public void SetAdvertisingId(string advertisingId)
        {
            this.advertisingId = advertisingId;
        }

        /// <summary>
        /// Saves each endpoint's queue, so that a level's events are kept when it ends.
        /// </summary>
        public void SendTriggeredMissions(string levelID)
        {
            foreach (Endpoint endpoint in endpoints)
            {
                endpoint.Save();
            }
        }

        private List<Endpoint> GetEndpoints(EndpointType endpointType)
        {
            // GARNODOR matches all endpoints; any other type matches only endpoints whose
            // GetLoggerType equals it.
            return endpoints.FindAll(endpoint => endpointType == EndpointType.GARNODOR || endpoint.GetLoggerType() == endpointType);
        }

        /// <summary>
        /// A copy of the parameters with the session id, each A/B test's group and the
        /// advertising id once known.
        /// </summary>
        private Dictionary<string, object> AddSessionFields(Dictionary<string, object> parameters)
        {
            // A fresh copy per call leaves the caller's dictionary unchanged for the next
            // endpoint.
            var fields = new Dictionary<string, object>(parameters);
            fields[AnalyticsReservedFields.SESSION_ID] = sessionId;
            foreach (ABTest abTest in abTests)
            {
                // A test's name becomes a key and overwrites any parameter of that name; group 3
                // is sent as the string "3".
                fields[abTest.Name] = abTest.SelectedGroup.ToString();
            }
            if (advertisingId != null)
            {
                fields[AnalyticsReservedFields.IDFA] = advertisingId;
            }
            return fields;
        }
    }
}
