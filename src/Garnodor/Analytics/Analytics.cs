using System;
using System.Collections.Generic;
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.UI;
using com.adjust.sdk;
using com.adjust.sdk.purchase;

namespace Garnodor.Analytics
{
    public class Analytics : MonoBehaviour
    {
        private static string lastPlayedLevel = "";

        private static float levelStartTime;

        internal static Analytics instance = null;
        
        private static List<GarnodorAnalytics> loggers;

        private static List<ABTest> ABTests;
        
        private static GameObject _abTestPanel;

        private static List<string> reservedKeywords;
        
        internal static GarnodorSettings settings;
        
        internal static readonly string SESSION_ID;

        public delegate void AdvertisingIDReceivedDelegate(string advertisingID);

        public static event AdvertisingIDReceivedDelegate AdvertisingIDReceived;
        
        private static int androidVersion = 0;
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            settings = Garnodor.Editor.GarnodorSettings.Load();

            if (instance == null)
            {
                GameObject analyticsObject = new GameObject("Analytics");
                DontDestroyOnLoad(analyticsObject);
                instance = analyticsObject.AddComponent<Analytics>();
            }

            SetLogStackTraceType();

#if UNITY_EDITOR

            if (settings.garnodorEnvironment == GarnodorEnvironment.Dashboard)
            {
                settings.garnodorEnvironment = GarnodorEnvironment.plugin;
                settings.Save();
            }
#endif
            
            CreateAbTests();

            loggers = new List<GarnodorAnalytics>();
            
            if (settings.networks.Contains(AnalyticsNetwork.garnodor))
            {
                loggers.Add(new GarnodorAnalytics(
                    settings, enableStartTime: true, SESSION_ID, ABTests
                ));
            }

            if (settings.networks.Contains(AnalyticsNetwork.adjust))
            {
                InitAdjust();
            }
        }

        private static void CreateAbTests()
        {
            // The settings give each test's share as a fraction; ABTest takes a percentage.
            ABTests = settings.ABTestElements.ConvertAll(element => new ABTest
            {
                Name = element.Name,
                Percent = element.Percent * 100f,
                GroupCount = element.GroupCount,
                Groups = element.ABTestGroupInfoList
            });

            (PlayerPrefs.HasKey("UserID") ? (Action)(() =>
            {
                GetABTests().ForEach(delegate(ABTest abTest)
                {
                    ABTestManager.Init(abTest);
                });
            }) : delegate
            {
                bool isConsentGranted = PlayerPrefs.GetInt("AnalyticsConsent") == 2;
                GetABTests().ForEach(delegate(ABTest abTest)
                {
                    abTest.SelectedGroup = abTest.Groups[
                        isConsentGranted ? 1 : 0
                    ].ABTestGroupID;
                    ABTestManager.Init(abTest);
                });
                PlayerPrefs.SetString("UserID", Guid.NewGuid().ToString());
            })();
        }

        private static void InitAdjust()
        {
            ADJPConfig adjpConfig = new ADJPConfig(settings.adjustSecrets.appToken, AdjustEnvironment.Production, false);
            adjpConfig.LogLevel = default(AdjustLogLevel);
            adjpConfig.DelayStart = settings.adjustStartDelay;
            adjpConfig.SendInBackground = true;
            adjpConfig.DefaultTracker = "unity";
            adjpConfig.CustomEndpoint = (settings.adjustSecrets.useCustomEndpoint ? settings.adjustSecrets.endpointUrl : null);
            Adjust.setEnabled(settings.adjustEnabled);
            Adjust.addSessionCallbackParameter("sessionId", ABTestManager.GetAbTestKeyValue("UserID"));
            string showAttConsentTime = ABTestManager.GetAbTestKeyValue("ShowAttConsentTime");
            if (!string.IsNullOrEmpty(showAttConsentTime)
                && showAttConsentTime == "beforeAdjustInit")
            {
                RequestClientTracking.requestTrackingAuthorization();
            }
            if (!string.IsNullOrEmpty(settings.adjustEventBufferingEnabled) && settings.adjustEventBufferingEnabled == "TRUE")
            {
                Adjust.setEventBufferingEnabled(true);
            }
            else
            {
                Adjust.setEventBufferingEnabled(false);
            }
            Adjust.initSdkPurchase(adjpConfig);

            adjpConfig.PSubscribeAttributionCallback(Analytics.attributionChangedDelegate);

            Adjust.onCreate(adjpConfig);

            Analytics.LogInstall();
            LogSessionStart();
        }

        private static void attributionChangedDelegate(AdjustAttribution adjustAttribution)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary["tracker_token"] = adjustAttribution.TrackerToken;
            dictionary["tracker_name"] = adjustAttribution.TrackerName;
            dictionary["network"] = adjustAttribution.Network;
            dictionary["campaign"] = adjustAttribution.Campaign;
            dictionary["adgroup"] = adjustAttribution.Adgroup;
            dictionary["creative"] = adjustAttribution.Creative;
            dictionary["click_label"] = adjustAttribution.ClickLabel;
            dictionary["adid"] = adjustAttribution.Adid;
            dictionary["cost_amount"] = adjustAttribution.CostAmount;
            dictionary["cost_currency"] = adjustAttribution.CostCurrency;

            LogEvent(AnalyticsConstants.EVENT_ATTRIBUTION_RECEIVED, dictionary);
        }

        public static void SetHasUserConsent(bool isGranted)
        {
            PlayerPrefs.SetInt("AnalyticsConsent", isGranted ? 2 : 1);

            // collect AAID for Android
            if (isGranted && settings.collectAdvertisingIdentifierAfterAnalyticsConsent) CollectAdvertisingIdentifier();
        }

        private static void CollectAdvertisingIdentifier()
        {
            UnityEngine.Application.AdvertisingIdentifierCallback callback =
                    (
                        (advertisingId, trackingEnabled, error) =>
                        {
                            // Callback may return a null ID. In this scenario just fallback and give control to analytics framework.
                            AdvertisingIDReceived?.Invoke(advertisingId);

                            foreach (GarnodorAnalytics logger in loggers)
                            {
                                logger.SetAdvertisingId(advertisingId);
                            }

                            switch (PlayerPrefs.GetInt("AnalyticsConsent"))
                            {
                                // Consent granted
                                case 2:
                                    settings.analyticsEnabled = true;
                                    break;
                                // Consent not granted
                                case 1:
                                    settings.analyticsEnabled = false;
                                    break;
                            }
                        }
                    );

            // Wait for the AdvertisingIdentifier to become available.
            if (string.IsNullOrEmpty(Application.advertisingIdentifier))
            {
                Application.RequestAdvertisingIdentifierAsync(callback);
            }
            else
            {
                callback(Application.advertisingIdentifier, true, null);
            }
        }

        private static void SetLogStackTraceType()
        {
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.Full);
        }

        public static int GetGroupForABTest(string abTestName)
        {
            return ABTests.Find(
                (abTest) => abTest.Name == abTestName
            )?.SelectedGroup ?? -1;
        }

        public static string GetMaxVariable(string key, string defaultValue)
        {
            return MaxSdk.VariableService.GetString(key, defaultValue);
        }

        public static List<ABTest> GetABTests()
        {
            return ABTests;
        }

        internal static Dictionary<string, object> GetABTestParameters()
        {
            return null;
        }

        private static int GetAndroidVersion()
        {
#if UNITY_EDITOR

            return 8;

#elif UNITY_ANDROID

            try
            {
                string[] array = SystemInfo.operatingSystem.Split("/"[0]);
                return Convert.ToInt32(array[3]);
            }
            catch (Exception message)
            {
                Debug.Log(message);
                return 0;
            }
#else

            return 0;

#endif
        }
        
        public static void LogAdDisplayed(AdType adType, string source)
        {
            var parameters = new Dictionary<string, object>();
            parameters[AnalyticsReservedFields.AD_TYPE] = adType.Stringify();
            parameters[AnalyticsReservedFields.AD_SOURCE] = source;

            LogStandardEvent(StandardEventType.AD_DISPLAYED, parameters);
        }

        public static void LogAdStarted(AdType adType, string source, string network = "applovin")
        {
            var parameters = new Dictionary<string, object>();
            parameters[AnalyticsReservedFields.AD_TYPE] = adType.Stringify();
            parameters[AnalyticsReservedFields.AD_NETWORK] = network;
            parameters[AnalyticsReservedFields.AD_SOURCE] = source;

            LogStandardEvent(StandardEventType.AD_STARTED, parameters);
        }

        public static void LogAdWillDisplay(AdType adType, string source, string network = "applovin")
        {
            var parameters = new Dictionary<string, object>();
            parameters[AnalyticsReservedFields.AD_TYPE] = adType.Stringify();
            parameters[AnalyticsReservedFields.AD_NETWORK] = network;
            parameters[AnalyticsReservedFields.AD_SOURCE] = source;

            LogStandardEvent(StandardEventType.AD_WILL_DISPLAY, parameters);
        }

        public static void LogLevelSucceeded(string levelID, int seconds = 0,  Dictionary<string, object> parameters = null)
        {
            int levelIDInt = Convert.ToInt32(levelID);
            if (levelIDInt > SaveManager.GetMaxUnlockedLevelId())
            {
                LogCustomLevelEvent(EndpointType.GARNODOR, levelID, seconds);
            }
            
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            parameters["source"] = lastPlayedLevel;
            parameters["seconds"] = seconds;
            parameters["firstTimePlay"] = (levelIDInt > SaveManager.GetMaxUnlockedLevelId()) ? 1 : 0;
            parameters["success"] = 1;
            parameters["maxUnlockedLevelId"] = SaveManager.GetMaxUnlockedLevelId();
            parameters["maxUnlockedStageId"] = SaveManager.GetMaxUnlockedStageId();

            lastPlayedLevel = "";

            if (settings.networks.Contains(AnalyticsNetwork.garnodor))
            {
                foreach (var logger in loggers)
                {
                    logger.SendTriggeredMissions(levelID);
                }
            }

            LogEvent("level_succeeded", parameters);
        }

        public static void LogLevelFailed(string levelID, int seconds = 0, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            
            var maxUnlockedLevel = SaveManager.GetMaxUnlockedLevelId();
            
            parameters["source"] = lastPlayedLevel;
            parameters["seconds"] = seconds;
            parameters["firstTimePlay"] = (Convert.ToInt32(levelID) > maxUnlockedLevel) ? 1 : 0;
            parameters["success"] = 0;
            parameters["maxUnlockedLevelId"] = maxUnlockedLevel;
            parameters["maxUnlockedStageId"] = SaveManager.GetMaxUnlockedStageId();

            lastPlayedLevel = "";

            if (settings.networks.Contains(AnalyticsNetwork.garnodor))
            {
                foreach (var logger in loggers)
                {
                    logger.SendTriggeredMissions(levelID);
                }
            }

            LogEvent("level_failed", parameters);
        }

        public static void LogLevelStarted(string levelID, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            levelStartTime = Time.realtimeSinceStartup;

            lastPlayedLevel = "level_" + levelID;

            parameters["source"] = lastPlayedLevel;
            parameters["firstTimePlay"] = (Convert.ToInt32(levelID) > SaveManager.data.maxUnlockedLevelId ? 1 : 0);

            LogEvent("level_started", parameters);
        }

        private static void LogCustomLevelEvent(EndpointType endpointType, string levelID, int seconds)
        {
            var parameters = new Dictionary<string, object>();
            parameters[AnalyticsReservedFields.LEVEL_ID] = levelID;
            parameters[AnalyticsReservedFields.LEVEL_DURATION] = seconds;

            LogCustomEvent(endpointType, "level_" + levelID, parameters);
        }

        private static void LogInstall()
        {
            bool isFirstLaunch = PlayerPrefs.GetInt("AnalyticsInstallLog", 0) == 0;

            if (isFirstLaunch && GarnodorSettings.Load().networks.Contains(AnalyticsNetwork.adjust))
            {
                // Fires install event if this is the first this user is using the app
                AdjustEvent adjustEvent = new AdjustEvent("YOUR_ADJUST_EVENT_TOKEN");
                Adjust.trackEvent(adjustEvent);
                adjustEvent = new AdjustEvent("FirstAppOpen");
                Adjust.trackEvent(adjustEvent);
            }
            PlayerPrefs.SetInt("AnalyticsInstallLog", 1);

            if (isFirstLaunch)
            {
                PlayerPrefs.SetString(AnalyticsConstants.InstallDate, DateTime.Now.ToString("yyyy-MM-dd"));
                PlayerPrefs.SetString(AnalyticsConstants.InstallTime, DateTime.Now.ToString("HH:mm:ss"));
            }
        }
        
        private static void LogSessionStart()
        {
            if (GarnodorSettings.Load().networks.Contains(AnalyticsNetwork.adjust))
            {
                AdjustEvent adjustEvent = new AdjustEvent(AnalyticsConstants.SESSION_START);
                Adjust.trackEvent(adjustEvent);
            }
        }
        
        private static void LogHardwareInfo()
        {
        }

        private static void LogAttribution(AdjustAttribution obj)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary["tracker_token"] = obj.TrackerToken;
            dictionary["tracker_name"] = obj.TrackerName;
            dictionary["network"] = obj.Network;
            dictionary["campaign"] = obj.Campaign;
            dictionary["adgroup"] = obj.Adgroup;
            dictionary["creative"] = obj.Creative;
            dictionary["click_label"] = obj.ClickLabel;
            dictionary["adid"] = obj.Adid;
            dictionary["cost_amount"] = obj.CostAmount;
            dictionary["cost_currency"] = obj.CostCurrency;
            LogEvent(AnalyticsConstants.EVENT_ATTRIBUTION_RECEIVED, dictionary);
        }

        private static void LogRetention()
        {
        }

        public static void LogPurchase(string sku, double price, string currency, string receipt, string source = "")
        {
            
#if UNITY_EDITOR

            Debug.Log($"[ANALYTICS][DEBUG] Purchase Event: {sku} {price} {currency} {source}");

            return;
#endif
            
            var parameters = new Dictionary<string, object>();
            parameters[AnalyticsConstants.MAX_UNLOCKED_STAGE_ID] = SaveManager.data.maxUnlockedStageId;
            parameters[AnalyticsConstants.MAX_UNLOCKING_STAGE_ID] = SaveManager.data.lastUnlockingStageId;
            parameters[AnalyticsConstants.MAX_UNLOCKED_LEVEL_ID] = SaveManager.data.maxUnlockedLevelId;
            parameters[AnalyticsConstants.PRODUCT_ID] = sku;
            parameters[AnalyticsConstants.PURCHASE_CURRENCY] = currency;
            parameters[AnalyticsConstants.PURCHASE_PRICE_REAL] = price;
            parameters["purchase_currency"] = currency;
            parameters["purchase_price_real"] = price.ToString("f2");
            parameters["receipt"] = receipt;
            parameters["packageName"] = "com.example.game";
            parameters["client_product_item_id"] = sku;
            parameters["productId"] = sku;
            parameters["price"] = price.ToString("f2");
            parameters["currency"] = currency;
            parameters["transactionId"] = "";

            PlayerPrefs.SetInt("powerCollectionSP", PlayerPrefs.GetInt("powerCollectionSP", 0) + 10);
            

            if (GarnodorSettings.Load().networks.Contains(AnalyticsNetwork.adjust))
            {
                LogCustomEvent(EndpointType.ADJUST, AnalyticsConstants.REVENUE, parameters);
            }

            if (!string.IsNullOrEmpty(source))
            {
                parameters[AnalyticsConstants.SOURCE] = source;

                LogCustomEvent(EndpointType.GARNODOR, AnalyticsConstants.REVENUE, parameters);
            }
        }

        public static void LogScreen(string screenName)
        {
            var parameters= new Dictionary<string, object>();
            parameters[AnalyticsConstants.SCREEN_NAME] = screenName;

            if (instance != null)
            {
                parameters[AnalyticsConstants.MAX_UNLOCKED_STAGE_ID] =
                    SaveManager.data.maxUnlockedStageId;
                parameters[AnalyticsConstants.MAX_UNLOCKING_STAGE_ID] =
                    SaveManager.data.lastUnlockingStageId;
                parameters[AnalyticsConstants.MAX_UNLOCKED_LEVEL_ID] =
                    SaveManager.data.maxUnlockedLevelId;
            }
            
            LogEvent("screen_viewed", parameters);
        }

        public static void LogButton(string screenName, string buttonName)
        {
            var parameters= new Dictionary<string, object>();
            parameters[AnalyticsConstants.SCREEN_NAME] = screenName;
            parameters[AnalyticsConstants.BUTTON_NAME] = buttonName;
            if (instance != null)
            {
                parameters[AnalyticsConstants.MAX_UNLOCKED_STAGE_ID] =
                    SaveManager.data.maxUnlockedStageId;
                parameters[AnalyticsConstants.MAX_UNLOCKING_STAGE_ID] =
                    SaveManager.data.lastUnlockingStageId;
                parameters[AnalyticsConstants.MAX_UNLOCKED_LEVEL_ID] =
                    SaveManager.data.maxUnlockedLevelId;
            }

            LogEvent("button_tapped", parameters);
        }
        
        private static void LogStandardEvent(StandardEventType eventType, Dictionary<string, object> parameters = null)
        {
            if (parameters == null) parameters = new Dictionary<string, object>();

            parameters = RemoveReservedKeys(parameters);

            if (settings.networks.Contains(AnalyticsNetwork.garnodor))
            {
                void SendEvent(GarnodorAnalytics logger) => logger.SendStandardEvent((EndpointType)settings.garnodorEnvironment, eventType, parameters);

                foreach (GarnodorAnalytics logger in loggers) SendEvent(logger);
            }
        }
        
        private static void LogCustomEvent(EndpointType endpointType, string eventName, Dictionary<string, object> parameters = null)
        {
            if (parameters == null) parameters = new Dictionary<string, object>();
            if (instance != null)
            {
                parameters[AnalyticsConstants.MAX_UNLOCKED_STAGE_ID] = SaveManager.data.maxUnlockedStageId;
                parameters[AnalyticsConstants.MAX_UNLOCKING_STAGE_ID] = SaveManager.data.lastUnlockingStageId;
                parameters[AnalyticsConstants.MAX_UNLOCKED_LEVEL_ID] = SaveManager.data.maxUnlockedLevelId;
            }

            parameters = RemoveReservedKeys(parameters);

            if (settings.networks.Contains(AnalyticsNetwork.garnodor))
            {
                void SendEvent(GarnodorAnalytics logger) => logger.SendCustomEvent(endpointType, eventName, parameters);

                foreach (var logger in loggers) SendEvent(logger);
            }
        }

        public static void LogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            LogCustomEvent((EndpointType)settings.garnodorEnvironment, eventName, parameters);
        }
        
        private static void SetReservedKeywords()
        {
            reservedKeywords = new List<string>()
            {
                AnalyticsConstants.SESSION,
                AnalyticsConstants.APP_TYPE,
                AnalyticsConstants.APP_VERSION,
                AnalyticsConstants.COUNTRY,
                AnalyticsConstants.LANGUAGE,
                AnalyticsConstants.USER_ID,
                AnalyticsConstants.EVENT,
                AnalyticsConstants.PAYLOAD_INDEX,
                AnalyticsConstants.PAYLOAD_IS_LAST,
                AnalyticsConstants.PAYLOAD_TOTAL_COUNT,
                AnalyticsConstants.USER_UUID,
            };
        }

        private static Dictionary<string, object> RemoveReservedKeys(Dictionary<string, object> parameters)
        {
            var newParams = new Dictionary<string, object>();

            foreach (var param in parameters)
            {
                if (isReservedKey(param.Key)) newParams.Add($"custom_{param.Key}", param.Value);
                else newParams[param.Key] = param.Value;
            }

            return newParams;
        }

        public static void LogAdjustEvent(string token)
        {
            if (settings.networks.Contains(AnalyticsNetwork.adjust))
            {
                AdjustEvent adjustEvent = new AdjustEvent(token);
                Adjust.trackEvent(adjustEvent);
            }
        }
        
        private static DateTime getInstallDate()
        {
            DateTime result;
            try
            {
                var installDate = PlayerPrefs.GetString(AnalyticsConstants.InstallDate, DateTime.Now.ToString("yyyy-MM-dd"));
                var installTime = PlayerPrefs.GetString(AnalyticsConstants.InstallTime, DateTime.Now.ToString("HH:mm:ss"));

                result = DateTime.Parse(installDate + " " + installTime);
            }
            catch (Exception ex)
            {
                result = DateTime.Now;
            }

            return result;
        }
        
        private static int getCohortDate()
        {
            var installDate = getInstallDate();
            var now = DateTime.Now;
            
            TimeSpan timeSpan = now - installDate;
            var cohortDate = timeSpan.TotalDays;
            
            // week cohort
            return (int)(cohortDate / 7);
        }
        
        private void Update()
        {
            if (GarnodorSettings.Load().networks.Contains(AnalyticsNetwork.garnodor))
            {
                foreach (GarnodorAnalytics logger in loggers)
                {
                    logger.Update();
                }
            }
        }
        
        private void OnApplicationPause(bool paused)
        {
            if (GarnodorSettings.Load().networks.Contains(AnalyticsNetwork.adjust))
            {
                if (paused)
                {
                    Adjust.onPause();
                }
                else
                {
                    Adjust.onResume();
                }
            }
            if (paused)
            {
                PlayerPrefs.Save();
            }
        }

        private void OnApplicationQuit()
        {
            if (GarnodorSettings.Load().networks.Contains(AnalyticsNetwork.adjust))
            {
                Adjust.onPause();
            }

            PlayerPrefs.Save();
        }

        private static bool isReservedKey(string key)
        {
            return reservedKeywords.Contains(key);
        }
        
        public static void ShowABTestPanel()
        {
            _abTestPanel = LogUtil.ShowDebugPanel("SelterioCanvas", "GarnodorABTestPanel", () =>
            {
                // nothing to do
            }, () =>
            {
                return ABTests.ConvertAll(
                    abTest => abTest as object
                );
            }, DebugPanelHelpers.ABTests);
        }
        
        public static void HideABTestPanel()
        {
            if (_abTestPanel != null)
            {
                Destroy(_abTestPanel);
            }
        }
        
        static Analytics()
        {
            // This ID is used for init session
            SESSION_ID = Guid.NewGuid().ToString();

            loggers = new List<GarnodorAnalytics>();
            ABTests = new List<ABTest>();
            
            SetReservedKeywords();

            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                androidVersion = 0;
            }
            else
            {
                androidVersion = GetAndroidVersion();
            }
        }
    }
}
