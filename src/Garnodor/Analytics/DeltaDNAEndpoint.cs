/*
 * Queues analytics events as JSON strings for a bulk-events HTTP endpoint, persists the queue
 * through GGSecurePrefs and uploads it in batches. Each event carries eventName, a UTC
 * eventTimestamp and an eventParams object. LogStandardEvent fills eventParams through a Setup
 * method chosen by event type, and LogCustomEvent copies the caller's parameters with
 * BigqueryEndpoint's converter. Update starts the APIRequest coroutine once the interval has
 * passed and events are queued, and isRequestRunning blocks another upload until a result handler
 * clears it. Init must run first, since it reads the endpoint and user id that the upload URL is
 * built from and reloads the saved queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.Networking;

namespace Garnodor.Analytics
{
	public class DeltaDNAEndpoint : Endpoint
	{
		private const string EVENT_LOG_FILE = "gg_an_dl";
		private static Dictionary<string, object> defaultParameters;

		/// <summary>
		/// Static, so every instance shares one queue; each entry is one serialized event, oldest
		/// first.
		/// </summary>
		private static List<string> eventLog = new List<string>();

		private readonly object syncLock = new object();

		private string apiEndpoint;

		private float initialPushInterval = 15f;

		private bool isRequestRunning = false;

		private float lastPush = 0f;

		/// <summary>
		/// Starts at zero, so until an upload succeeds any queued event starts an upload on the
		/// next Update; HandleRequestSuccess sets it to initialPushInterval.
		/// </summary>
		private float pushInterval;

		/// <summary>
		/// How many events, from the front of the queue, the running upload sends.
		/// </summary>
		private int sentCount;

		/// <summary>
		/// Read from PlayerPrefs in Init and used as the last segment of the upload URL. If nothing
		/// is stored it is empty, and the URL then ends in a slash.
		/// </summary>
		private string userId;

		/// <summary>
		/// Unlisted event types are dropped by LogStandardEvent. Listed types that have no case in
		/// its switch, such as APP_STOP or PURCHASE_REQUEST, are sent with an empty eventParams.
		/// </summary>
		private Dictionary<StandardEventType, string> standardEventMapping = new Dictionary<StandardEventType, string>
		{
			{
				StandardEventType.APP_START,
				"ggdev_session_start"
			},
			{
				StandardEventType.APP_STOP,
				"appStop"
			},
			{
				StandardEventType.UNKNOWN,
				"Unknown"
			},
			{
				StandardEventType.LevelStarted,
				"levelStartEvent"
			},
			{
				StandardEventType.LEVEL_STOP,
				"levelStopEvent"
			},
			{
				StandardEventType.GAME_STARTED,
				"gameStarted"
			},
			{
				StandardEventType.PURCHASE_REQUEST,
				"purchaseRequestEvent"
			},
			{
				StandardEventType.PURCHASE_RESPONSE,
				"purchaseResponseEvent"
			},
			{
				StandardEventType.ADVERTISING_REQUEST,
				"advertisingRequestEvent"
			},
			{
				StandardEventType.ADVERTISING_RESPONSE,
				"advertisingResponseEvent"
			},
			{
				StandardEventType.AD_VIDEO_STARTED,
				"adStarted"
			},
			{
				StandardEventType.AdCompleted,
				"adCompleted"
			},
			{
				StandardEventType.TUTORIAL_BEGIN,
				"tutorial_begin"
			},
			{
				StandardEventType.TUTORIAL_END,
				"tutorial_end"
			},
			{
				StandardEventType.ALL_TUTORIAL_END,
				"tutorial_all_end"
			},
			{
				StandardEventType.CUSTOM,
				"Custom"
			},
			{
				StandardEventType.Attribution,
				"attribution"
			},
			{
				StandardEventType.AD_DISPLAYED,
				"adDisplayed"
			},
			{
				StandardEventType.AD_STARTED,
				"adStart"
			},
			{
				StandardEventType.AD_WILL_DISPLAY,
				"adWillDisplay"
			}
		};

		public EndpointType GetLoggerType()
		{
			return EndpointType.DELTADNA;
		}

		public void Init()
		{
			apiEndpoint = GetAPIEndpoint();
			userId = PlayerPrefs.GetString("UserID", "");
			LoadEventLog();
		}

		public void Save()
		{
			SaveEventLog();
		}

		private string GetAPIEndpoint()
		{
			return GarnodorSettings.Load().DeltaDNAAPIURL;
		}

		public void LogStandardEvent(StandardEventType eventType, Dictionary<string, object> parameters)
		{
			if (!standardEventMapping.ContainsKey(eventType))
			{
				return;
			}
			string eventName = standardEventMapping[eventType];
			lock (syncLock)
			{
				JSONObject jsonEvent = new JSONObject();
				JSONObject jsonEventParams = new JSONObject();
				jsonEvent.AddField("eventName", eventName);
				// UTC time to the millisecond, in the same format LogCustomEvent uses.
				jsonEvent.AddField("eventTimestamp", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffZ+0000"));
				jsonEvent.AddField("eventParams", jsonEventParams);
				// Each case fills the eventParams object already attached above. The tutorial
				// cases and any type not listed add nothing. The event is serialized only after
				// the switch.
				switch (eventType)
				{
				case StandardEventType.TUTORIAL_BEGIN:
					break;
				case StandardEventType.TUTORIAL_END:
					break;
				case StandardEventType.ALL_TUTORIAL_END:
					break;
				// APP_START goes out under the session-start name from the mapping, with firstRun
				// true plus os and hardwareType; the caller's parameters are ignored.
				case StandardEventType.APP_START:
					SetupInstallEvent(jsonEventParams, parameters);
					break;
				case StandardEventType.Attribution:
					SetupAttributionEvent(jsonEvent, jsonEventParams, parameters);
					break;
				case StandardEventType.AD_VIDEO_STARTED:
				case StandardEventType.AD_DISPLAYED:
				case StandardEventType.AD_STARTED:
				case StandardEventType.AD_WILL_DISPLAY:
					SetupAdStartedEvent(jsonEvent, jsonEventParams, parameters);
					break;
				case StandardEventType.AdCompleted:
					SetupAdCompletedEvent(jsonEvent, jsonEventParams, parameters);
					break;
				case StandardEventType.LevelStarted:
				case StandardEventType.LEVEL_STOP:
					SetupLevelEvent(jsonEvent, jsonEventParams, parameters);
					break;
				// GAME_STARTED combines the session fields and the hardware fields in one
				// eventParams.
				case StandardEventType.GAME_STARTED:
					SetupSessionStartEvent(jsonEventParams, parameters);
					SetupHardwareInfoEvent(jsonEventParams, parameters);
					break;
				}
				eventLog.Add(jsonEvent.ToString());
			}
		}

		private void SetupInstallEvent(JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			jsonEventParams.AddField("firstRun", true);
			jsonEventParams.AddField("os", GetOperatingSystem());
			jsonEventParams.AddField("hardwareType", GetDeviceType());
		}

		/// <summary>
		/// "Provider" is required, since the indexer throws KeyNotFoundException without it. Every
		/// value read must be a string or null, or the cast throws, and the throw inside
		/// LogStandardEvent's lock means the event is never queued. The other keys are optional and
		/// are renamed; CreativeID is sent as adID.
		/// </summary>
		private void SetupAttributionEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			jsonEventParams.AddField("provider", (string)parameters["Provider"]);
			if (parameters.ContainsKey("SubPublisher"))
			{
				jsonEventParams.AddField("subPublisher", (string)parameters["SubPublisher"]);
			}
			if (parameters.ContainsKey("TrackerToken"))
			{
				jsonEventParams.AddField("trackerToken", (string)parameters["TrackerToken"]);
			}
			if (parameters.ContainsKey("CampaignName"))
			{
				jsonEventParams.AddField("campaignName", (string)parameters["CampaignName"]);
			}
			if (parameters.ContainsKey("CampaignID"))
			{
				jsonEventParams.AddField("campaignID", (string)parameters["CampaignID"]);
			}
			if (parameters.ContainsKey("AdGroup"))
			{
				jsonEventParams.AddField("adGroup", (string)parameters["AdGroup"]);
			}
			if (parameters.ContainsKey("AdGroupID"))
			{
				jsonEventParams.AddField("adGroupID", (string)parameters["AdGroupID"]);
			}
			if (parameters.ContainsKey("Creative"))
			{
				jsonEventParams.AddField("creative", (string)parameters["Creative"]);
			}
			if (parameters.ContainsKey("CreativeID"))
			{
				jsonEventParams.AddField("adID", (string)parameters["CreativeID"]);
			}
		}

		/// <summary>
		/// Copies every parameter under its own key. Each value must be a string or null, or the
		/// cast throws, and a null dictionary throws in the foreach.
		/// </summary>
		private void SetupAdStartedEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				jsonEventParams.AddField(parameter.Key, (string)parameter.Value);
			}
		}

		/// <summary>
		/// Same copy as SetupAdStartedEvent, with the same string-only rule.
		/// </summary>
		private void SetupAdCompletedEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				jsonEventParams.AddField(parameter.Key, (string)parameter.Value);
			}
		}

		/// <summary>
		/// Same copy as SetupAdStartedEvent, with the same string-only rule.
		/// </summary>
		private void SetupLevelEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				jsonEventParams.AddField(parameter.Key, (string)parameter.Value);
			}
		}

		/// <summary>
		/// Language, Country, Timezone and SessionID are required and may be of any type, since
		/// they are written with ToString. Timezone is sent as timezoneOffset, and the optional
		/// AdvertisingID must be a string.
		/// </summary>
		private void SetupSessionStartEvent(JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			jsonEventParams.AddField("language", parameters["Language"].ToString());
			jsonEventParams.AddField("country", parameters["Country"].ToString());
			jsonEventParams.AddField("timezoneOffset", parameters["Timezone"].ToString());
			jsonEventParams.AddField("sessionID", parameters["SessionID"].ToString());
			if (parameters.ContainsKey("AdvertisingID"))
			{
				jsonEventParams.AddField("advertisingID", (string)parameters["AdvertisingID"]);
			}
		}

		private void SetupHardwareInfoEvent(JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			jsonEventParams.AddField("os", GetOperatingSystem());
			jsonEventParams.AddField("hardwareType", GetDeviceType());
			jsonEventParams.AddField("appVersion", DeviceManager.GetInstance().GetBundleVersion());
			if (parameters.ContainsKey("RAM"))
			{
				jsonEventParams.AddField("ram", parameters["RAM"].ToString());
			}
			// The first quoted number in the Screen text, quotes included, is replaced by the
			// measured diagonal rounded to one decimal. Example: a 5.04 inch screen gives
			// Round(50.4) / 10 = 5, so a text containing "6.1" in quotes gets a bare 5 in its
			// place.
			if (parameters.ContainsKey("Screen"))
			{
				string screen = parameters["Screen"].ToString();
				string diagonal = (Mathf.Round(DeviceDiagonalSizeInInches() * 10f) / 10f).ToString();
				jsonEventParams.AddField("screen", Regex.Replace(screen, "\"(\\d*\\.\\d+|\\d+)\\\"", diagonal));
			}
		}

		/// <summary>
		/// Always returns "iOS" on iOS. On other platforms it keeps the part of
		/// SystemInfo.operatingSystem before the first " - ", so "A - B" gives "A"; a string with
		/// no separator is returned whole.
		/// </summary>
		private string GetOperatingSystem()
		{
			if (DeviceManager.GetInstance().GetPlatform() == "ios")
			{
				return "iOS";
			}
			string operatingSystem = SystemInfo.operatingSystem;
			int separatorIndex = operatingSystem.IndexOf(" - ");
			if (separatorIndex != -1)
			{
				operatingSystem = operatingSystem.Substring(0, separatorIndex);
			}
			return operatingSystem;
		}

		public void LogCustomEvent(string eventName, Dictionary<string, object> parameters)
		{
			lock (syncLock)
			{
				JSONObject jsonEvent = new JSONObject();
				jsonEvent.AddField("eventName", eventName);
				jsonEvent.AddField("eventTimestamp", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffZ+0000"));
				if (parameters != null)
				{
					// The parameters are added field by field as eventParams, since JsonUtility
					// writes no dictionary.
					JSONObject jsonEventParams = new JSONObject();
					BigqueryEndpoint.AddValuesFromDictionaryToJsonObject(jsonEventParams, parameters);
					jsonEvent.AddField("eventParams", jsonEventParams);
				}
				else
				{
					// An empty object keeps eventParams present on every event.
					jsonEvent.AddField("eventParams", new JSONObject());
				}
				eventLog.Add(jsonEvent.ToString());
			}
		}

		public string GetPlatform()
		{
			return DeviceManager.GetInstance().GetPlatform();
		}

		/// <summary>
		/// Returns "_" on platforms other than iOS and Android. On iOS the suffix follows the
		/// device generation's name, and a name with neither "iPhone" nor "iPad" leaves plain
		/// "iOS".
		/// </summary>
		public string GetDeviceType()
		{
			string deviceType = "_";
			switch (Application.platform)
			{
			case RuntimePlatform.IPhonePlayer:
				deviceType = "iOS";
				if (Device.generation.ToString().Contains("iPhone"))
				{
					deviceType += "_Phone";
				}
				else if (Device.generation.ToString().Contains("iPad"))
				{
					deviceType += "_Tablet";
				}
				break;
			case RuntimePlatform.Android:
				deviceType = "Android";
				// Over 7 inches counts as a tablet.
				if (DeviceDiagonalSizeInInches() > 7f)
				{
					deviceType += "_Tablet";
				}
				else
				{
					deviceType += "_Phone";
				}
				break;
			}
			return deviceType;
		}

		/// <summary>
		/// Pixel diagonal divided by dpi. Example: 1080×1920 at 440 dpi gives sqrt(4852800) ≈ 2203
		/// px, and 2203 / 440 ≈ 5.0 inches, so GetDeviceType returns Android_Phone.
		/// </summary>
		public static float DeviceDiagonalSizeInInches()
		{
			return Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height) / Screen.dpi;
		}

		/// <summary>
		/// Same pacing as BigqueryEndpoint.Update: time accumulates only while no upload runs, and
		/// lastPush resets when an upload starts.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (isRequestRunning)
			{
				return;
			}
			lock (syncLock)
			{
				lastPush = lastPush + deltaTime;
				if (lastPush >= pushInterval && eventLog.Count > 0)
				{
					isRequestRunning = true;
					lastPush = 0f;
					CoroutineManager.GetInstance().StartCoroutine(APIRequest());
				}
			}
		}

		/// <summary>
		/// Writes the whole queue as one JSON array under EVENT_LOG_FILE, replacing what was stored
		/// before.
		/// </summary>
		private void SaveEventLog()
		{
			lock (syncLock)
			{
				JSONObject jsonEvents = new JSONObject();
				foreach (string item in eventLog)
				{
					jsonEvents.Add(new JSONObject(item));
				}
				GGSecurePrefs.SetString(EVENT_LOG_FILE, jsonEvents.ToString());
			}
		}

		/// <summary>
		/// Appends the stored events to the queue; a missing or empty entry leaves the queue
		/// unchanged.
		/// </summary>
		private void LoadEventLog()
		{
			lock (syncLock)
			{
				string storedLog = GGSecurePrefs.GetString(EVENT_LOG_FILE, "");
				if (!string.IsNullOrEmpty(storedLog))
				{
					JSONObject jsonEvents = new JSONObject(storedLog);
					foreach (JSONObject item in jsonEvents.list)
					{
						eventLog.Add(item.ToString());
					}
				}
			}
		}

		private IEnumerator APIRequest()
		{
			JSONObject jsonEvents;
			lock (syncLock)
			{
				jsonEvents = new JSONObject();
				foreach (string item in eventLog)
				{
					jsonEvents.Add(new JSONObject(item));
				}
				// The queue only grows at its end during the upload, so HandleRequestSuccess can
				// remove exactly these first sentCount events.
				sentCount = eventLog.Count;
			}
			byte[] bytes = new byte[0];
			if (jsonEvents != null)
			{
				JSONObject jsonBatch = new JSONObject();
				jsonBatch.AddField("eventList", jsonEvents);
				bytes = Encoding.UTF8.GetBytes(jsonBatch.ToString());
			}
			GarnodorSettings settings = GarnodorSettings.Load();
			// Debug builds send with the dev key and release builds with the live key.
			string domainKey = Debug.isDebugBuild ? settings.DeltaDNADevKey : settings.DeltaDNALiveKey;
			string version = "15";
			// Bulk URL pattern: apiEndpoint/version/15/bulkevents/domainKey/userId.
			string url = string.Concat(apiEndpoint, "/version/", version, "/bulkevents/", domainKey, "/", userId);
			using (UnityWebRequest req = UnityWebRequest.Post(url, "application/json"))
			{
				req.uploadHandler = new UploadHandlerRaw(bytes);
				req.downloadHandler = new DownloadHandlerBuffer();
				yield return req.SendWebRequest();
				// Connection errors pass code 0 and an empty response, and protocol errors pass
				// the HTTP code and body; any other result counts as success.
				if (req.result == UnityWebRequest.Result.ConnectionError)
				{
					HandleRequestFailure(0L, "");
				}
				else if (req.result == UnityWebRequest.Result.ProtocolError)
				{
					string response = req.downloadHandler.text;
					long responseCode = req.responseCode;
					if (responseCode == 401)
					{
						HandleRequestFailure(responseCode, response);
					}
					else if (responseCode >= 400 && responseCode < 500)
					{
						Debug.Log("DNA 4xx Error: " + response);
						HandleRequestFailure(responseCode, response);
					}
					else if (responseCode >= 500)
					{
						HandleRequestFailure(responseCode, response);
					}
				}
				else
				{
					HandleRequestSuccess();
				}
			}
		}

		/// <summary>
		/// Drops only the sent front of the queue and saves the rest. lock is reentrant, so
		/// SaveEventLog can take syncLock again here.
		/// </summary>
		private void HandleRequestSuccess()
		{
			isRequestRunning = false;
			lock (syncLock)
			{
				pushInterval = initialPushInterval;
				eventLog.RemoveRange(0, sentCount);
				SaveEventLog();
			}
		}

		/// <summary>
		/// Reads the per-event "responses" array from the error body and treats responses[i] as the
		/// result for eventLog[i], which holds while the batch is the front of the queue. Events
		/// answered with code "400" are removed; all others stay queued for the next attempt.
		/// </summary>
		private void HandleRequestFailure(long httpCode, string response)
		{
			isRequestRunning = false;
			lock (syncLock)
			{
				JSONObject responses = new JSONObject(response)["responses"];
				if (responses != null)
				{
					// Counting down keeps removals from shifting indexes not yet checked. Example:
					// with rejections at 1 and 3, index 3 goes first, then 1.
					for (int i = responses.Count - 1; i >= 0; i--)
					{
						if (responses[i]["code"].str == "400")
						{
							eventLog.RemoveAt(i);
						}
					}
				}
				// A queue of more than 200000 events is dropped, and the empty queue is saved.
				if (eventLog.Count > 200000)
				{
					eventLog.Clear();
					SaveEventLog();
				}
			}
		}
	}
}
