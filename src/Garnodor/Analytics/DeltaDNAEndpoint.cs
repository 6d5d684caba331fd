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
	/// <summary>
	/// Queues events in the deltaDNA format, persists them under "gg_an_dl" and posts them as one
	/// bulk event list.
	/// </summary>
	public class DeltaDNAEndpoint : Endpoint
	{
		private const string EVENT_LOG_FILE = "gg_an_dl";
		private static Dictionary<string, object> defaultParameters;

		private static List<string> eventLog = new List<string>();

		private readonly object syncLock = new object();

		private string apiEndpoint;

		private float initialPushInterval = 15f;

		private bool isRequestRunning = false;

		private float lastPush = 0f;

		private float pushInterval;

		/// <summary>
		/// How many events, from the front of the queue, the running upload sends.
		/// </summary>
		private int sentCount;

		private string userId;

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
				JSONObject jSONObject = new JSONObject();
				JSONObject jSONObject2 = new JSONObject();
				jSONObject.AddField("eventName", eventName);
				// UTC timestamp with milliseconds, for example 2024-03-05T14:07:09.123Z+0000.
				jSONObject.AddField("eventTimestamp", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffZ+0000"));
				jSONObject.AddField("eventParams", jSONObject2);
				// The three tutorial cases send only the name and timestamp with empty
				// eventParams; unmapped types return before this point.
				switch (eventType)
				{
				case StandardEventType.TUTORIAL_BEGIN:
					break;
				case StandardEventType.TUTORIAL_END:
					break;
				case StandardEventType.ALL_TUTORIAL_END:
					break;
				case StandardEventType.APP_START:
					SetupInstallEvent(jSONObject2, parameters);
					break;
				case StandardEventType.Attribution:
					SetupAttributionEvent(jSONObject, jSONObject2, parameters);
					break;
				case StandardEventType.AD_VIDEO_STARTED:
				case StandardEventType.AD_DISPLAYED:
				case StandardEventType.AD_STARTED:
				case StandardEventType.AD_WILL_DISPLAY:
					SetupAdStartedEvent(jSONObject, jSONObject2, parameters);
					break;
				case StandardEventType.AdCompleted:
					SetupAdCompletedEvent(jSONObject, jSONObject2, parameters);
					break;
				case StandardEventType.LevelStarted:
				case StandardEventType.LEVEL_STOP:
					SetupLevelEvent(jSONObject, jSONObject2, parameters);
					break;
				case StandardEventType.GAME_STARTED:
					SetupSessionStartEvent(jSONObject2, parameters);
					SetupHardwareInfoEvent(jSONObject2, parameters);
					break;
				}
				eventLog.Add(jSONObject.ToString());
			}
		}

		private void SetupInstallEvent(JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			jsonEventParams.AddField("firstRun", true);
			jsonEventParams.AddField("os", GetOperatingSystem());
			jsonEventParams.AddField("hardwareType", GetDeviceType());
		}

		private void SetupAttributionEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			// Provider is required: a missing key throws and the event is not queued, while the
			// other keys are optional.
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

		private void SetupAdStartedEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				// Every value must be a string, or the cast throws before the event is queued.
				jsonEventParams.AddField(parameter.Key, (string)parameter.Value);
			}
		}

		private void SetupAdCompletedEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				jsonEventParams.AddField(parameter.Key, (string)parameter.Value);
			}
		}

		private void SetupLevelEvent(JSONObject jsonEvent, JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				jsonEventParams.AddField(parameter.Key, (string)parameter.Value);
			}
		}

		private void SetupSessionStartEvent(JSONObject jsonEventParams, Dictionary<string, object> parameters)
		{
			// Language, Country, Timezone and SessionID are required; any other type is stored
			// through ToString.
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
			if (parameters.ContainsKey("Screen"))
			{
				string input = parameters["Screen"].ToString();
				// The diagonal rounded to one decimal, for example 5.46 becomes 5.5.
				string newValue = (Mathf.Round(DeviceDiagonalSizeInInches() * 10f) / 10f).ToString();
				// Replaces every quoted decimal or integer in the Screen text, quotes included,
				// with that rounded diagonal.
				string text = Regex.Replace(input, "\"(\\d*\\.\\d+|\\d+)\\\"", newValue);
				jsonEventParams.AddField("screen", text);
			}
		}

		private string GetOperatingSystem()
		{
			if (DeviceManager.GetInstance().GetPlatform() == "ios")
			{
				return "iOS";
			}
			string text = SystemInfo.operatingSystem;
			// Android reports more after " - "; only the part before it is kept, and the whole
			// text if there is none.
			int num = text.IndexOf(" - ");
			if (num != -1)
			{
				text = text.Substring(0, num);
			}
			return text;
		}

		public void LogCustomEvent(string eventName, Dictionary<string, object> parameters)
		{
			lock (syncLock)
			{
				JSONObject jSONObject = new JSONObject();
				JSONObject json = new JSONObject();
				jSONObject.AddField("eventName", eventName);
				jSONObject.AddField("eventTimestamp", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffZ+0000"));
				if (parameters != null)
				{
					// The parameters are added field by field as eventParams, since JsonUtility
					// writes no dictionary.
					JSONObject json2 = new JSONObject();
					BigqueryEndpoint.AddValuesFromDictionaryToJsonObject(json2, parameters);
					jSONObject.AddField("eventParams", json2);
				}
				else
				{
					jSONObject.AddField("eventParams", json);
				}
				eventLog.Add(jSONObject.ToString());
			}
		}

		public string GetPlatform()
		{
			return DeviceManager.GetInstance().GetPlatform();
		}

		public string GetDeviceType()
		{
			// "_" is kept on platforms other than iOS and Android; an iOS device that is neither
			// iPhone nor iPad is just "iOS".
			string text = "_";
			switch (Application.platform)
			{
			case RuntimePlatform.IPhonePlayer:
				text = "iOS";
				if (Device.generation.ToString().Contains("iPhone"))
				{
					text += "_Phone";
				}
				else if (Device.generation.ToString().Contains("iPad"))
				{
					text += "_Tablet";
				}
				break;
			case RuntimePlatform.Android:
				text = "Android";
				// Over 7 inches counts as a tablet.
				if (DeviceDiagonalSizeInInches() > 7f)
				{
					text += "_Tablet";
				}
				else
				{
					text += "_Phone";
				}
				break;
			}
			return text;
		}

		public static float DeviceDiagonalSizeInInches()
		{
			return Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height) / Screen.dpi;
		}

		public void Update(float deltaTime)
		{
			// Read outside the lock; it is cleared only in HandleRequestSuccess or
			// HandleRequestFailure, so one upload runs at a time.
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

		private void SaveEventLog()
		{
			lock (syncLock)
			{
				JSONObject jSONObject = new JSONObject();
				foreach (string item in eventLog)
				{
					jSONObject.Add(new JSONObject(item));
				}
				GGSecurePrefs.SetString("gg_an_dl", jSONObject.ToString());
			}
		}

		private void LoadEventLog()
		{
			lock (syncLock)
			{
				string @string = GGSecurePrefs.GetString("gg_an_dl", "");
				if (!string.IsNullOrEmpty(@string))
				{
					JSONObject jSONObject = new JSONObject(@string);
					foreach (JSONObject item in jSONObject.list)
					{
						eventLog.Add(item.ToString());
					}
				}
			}
		}

		private IEnumerator APIRequest()
		{
			JSONObject jsonEvents;
			// Events are copied under the lock and the lock is released before the request is
			// sent.
			lock (syncLock)
			{
				jsonEvents = new JSONObject();
				foreach (string item in eventLog)
				{
					JSONObject json = new JSONObject(item);
					jsonEvents.Add(json);
				}
				sentCount = eventLog.Count;
			}
			byte[] bytes = new byte[0];
			if (jsonEvents != null)
			{
				JSONObject jSONObject = new JSONObject();
				jSONObject.AddField("eventList", jsonEvents);
				bytes = Encoding.UTF8.GetBytes(jSONObject.ToString());
			}
			GarnodorSettings settings = GarnodorSettings.Load();
			string domainKey = Debug.isDebugBuild ? settings.DeltaDNADevKey : settings.DeltaDNALiveKey;
			string userID = userId;
			string url = apiEndpoint;
			string version = "15";
			// Bulk URL pattern: url/version/15/bulkevents/domainKey/userID.
			string url2 = string.Concat(url, "/version/", version, "/bulkevents/", domainKey, "/", userID);
			using (UnityWebRequest req = UnityWebRequest.Post(url2, "application/json"))
			{
				req.uploadHandler = new UploadHandlerRaw(bytes);
				req.downloadHandler = new DownloadHandlerBuffer();
				yield return req.SendWebRequest();
				if (req.result == UnityWebRequest.Result.ConnectionError)
				{
					HandleRequestFailure(0L, "");
				}
				else if (req.result == UnityWebRequest.Result.ProtocolError)
				{
					string text = req.downloadHandler.text;
					long responseCode = req.responseCode;
					if (responseCode == 401)
					{
						HandleRequestFailure(responseCode, text);
					}
					else if (responseCode >= 400 && responseCode < 500)
					{
						Debug.Log("DNA 4xx Error: " + text);
						HandleRequestFailure(responseCode, text);
					}
					else if (responseCode >= 500)
					{
						HandleRequestFailure(responseCode, text);
					}
				}
				else
				{
					HandleRequestSuccess();
				}
			}
		}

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

		private void HandleRequestFailure(long httpCode, string response)
		{
			isRequestRunning = false;
			lock (syncLock)
			{
				JSONObject jSONObject = new JSONObject(response);
				JSONObject jSONObject2 = jSONObject["responses"];
				if (jSONObject2 != null)
				{
					// Goes from the end so that RemoveAt does not shift indexes not yet visited;
					// only entries with code "400" are removed.
					for (int num = jSONObject2.Count - 1; num >= 0; num--)
					{
						string text = jSONObject2[num]["code"].str;
						if (text == "400")
						{
							eventLog.RemoveAt(num);
						}
					}
				}
				// Even a large backlog is kept for retry; past 200000 events it is discarded and
				// the empty queue saved.
				if (eventLog.Count > 200000)
				{
					eventLog.Clear();
					SaveEventLog();
				}
			}
		}
	}
}
