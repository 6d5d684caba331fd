/*
 * Queues analytics events as JSON strings in a static list, persists that queue through
 * GGSecurePrefs and uploads it in batches over HTTP. LogStandardEvent and LogCustomEvent build
 * each event from the shared default device fields plus the caller's parameters and append it
 * under syncLock. Update, called with the elapsed time, starts the APIRequest coroutine once the
 * interval has passed and events are waiting. isRequestRunning stops a second upload from starting
 * until HandleRequestSuccess or HandleRequestFailure clears it. Init must run before logging so
 * the default fields exist and the saved queue is reloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.Networking;

namespace Garnodor.Analytics
{
	public class BigqueryEndpoint : Endpoint
	{
		private const string API_ENDPOINT = "https://analytics.example/eventv";

		private const int API_VERSION = 5;

		/// <summary>
		/// Key under which SaveEventLog stores the whole queue, as one JSON array, in
		/// GGSecurePrefs.
		/// </summary>
		private const string EVENT_LOG_FILE = "gg_an_el";

		/// <summary>
		/// Device fields merged into every event. They are filled by Init; before that the
		/// dictionary is null and AddValuesFromDictionaryToJsonObject adds nothing for it.
		/// </summary>
		private static Dictionary<string, object> defaultParameters;

		private static int androidVersion = -1;

		private AndroidJavaClass analyticsClass;

		/// <summary>
		/// Static, so every instance shares one queue; each entry is one serialized event, oldest
		/// first.
		/// </summary>
		private static List<string> eventLog = new List<string>();

		private readonly object syncLock = new object();

		private float initialPushInterval = 15f;

		private bool isRequestRunning = false;

		private float lastPush = 0f;

		/// <summary>
		/// Starts at its default of zero, so until an upload succeeds any queued event starts an
		/// upload on the next Update. HandleRequestSuccess sets it to initialPushInterval.
		/// </summary>
		private float pushInterval;

		/// <summary>
		/// How many events, from the front of the queue, the running upload sends.
		/// </summary>
		private int sentCount;
		
		/// <summary>
		/// Event types missing here are dropped by LogStandardEvent. TUTORIAL_BEGIN and
		/// TUTORIAL_END share one name, so only their parameters tell them apart.
		/// </summary>
		private Dictionary<StandardEventType, string> standardEventMapping = new Dictionary<StandardEventType, string>
		{
			{
				StandardEventType.UNKNOWN,
				"Unknown"
			},
			{
				StandardEventType.TUTORIAL_BEGIN,
				"Tutorial_Achievement"
			},
			{
				StandardEventType.TUTORIAL_END,
				"Tutorial_Achievement"
			},
			{
				StandardEventType.ALL_TUTORIAL_END,
				"All_Tutorial_Achievement"
			},
			{
				StandardEventType.AD_NETWORK_REQUEST,
				"Ad_network_request_Event"
			},
			{
				StandardEventType.AD_NETWORK_RESPONSE,
				"Ad_network_response_Event"
			},
			{
				StandardEventType.CUSTOM,
				"Custom"
			},
			{
				StandardEventType.AD_DISPLAYED,
				"Ad_displayed_Event"
			},
			{
				StandardEventType.AD_STARTED,
				"Ad_started_Event"
			},
			{
				StandardEventType.AD_WILL_DISPLAY,
				"Ad_will_display_Event"
			}
		};

		public EndpointType GetLoggerType()
		{
			return EndpointType.BIGQUERY;
		}

		public void Init()
		{
			defaultParameters = GetDefaultParameters();
			LoadEventLog();
		}

		public void Save()
		{
			SaveEventLog();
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
				jsonEvent.AddField("event_type", eventName);
				// Default fields go in first, then the caller's parameters.
				AddValuesFromDictionaryToJsonObject(jsonEvent, defaultParameters);
				AddValuesFromDictionaryToJsonObject(jsonEvent, parameters);
				eventLog.Add(jsonEvent.ToString());
			}
		}

		public void LogCustomEvent(string eventName, Dictionary<string, object> parameters)
		{
			lock (syncLock)
			{
				JSONObject jsonEvent = new JSONObject();
				jsonEvent.AddField("event_type", eventName);
				AddValuesFromDictionaryToJsonObject(jsonEvent, defaultParameters);
				AddValuesFromDictionaryToJsonObject(jsonEvent, parameters);
				eventLog.Add(jsonEvent.ToString());
			}
		}

		/// <summary>
		/// isRequestRunning is read before taking the lock and is cleared by the request handlers,
		/// so time accumulates only while no upload runs. Example: with a 15 s interval and 0.02 s
		/// frames, an upload starts after 750 such frames, counted from when the last one began.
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

		private Dictionary<string, object> GetDefaultParameters()
		{
			return new Dictionary<string, object>
			{
				{ AnalyticsReservedFields.APP_IDENTIFIER, DeviceManager.GetInstance().GetBundleId() },
				{ AnalyticsReservedFields.OPERATING_SYSTEM, DeviceManager.GetInstance().GetPlatform() },
				{ AnalyticsReservedFields.APP_VERSION, DeviceManager.GetInstance().GetBundleVersion() },
				{ AnalyticsReservedFields.OS_VERSION, SystemInfo.operatingSystem },
				{ AnalyticsReservedFields.DEVICE_MODEL, SystemInfo.deviceModel },
				{ AnalyticsReservedFields.UDID, SystemInfo.deviceUniqueIdentifier }
			};
		}

		private static int GetAndroidVersion()
		{
			if (androidVersion == -1)
			{
				AndroidJavaClass androidJavaClass = new AndroidJavaClass("android.os.Build$VERSION");
				androidVersion = androidJavaClass.GetStatic<int>("SDK_INT");
			}
			return androidVersion;
		}

		internal static void AddValuesFromDictionaryToJsonObject(JSONObject jsonObject, Dictionary<string, object> parameters)
		{
			if (parameters == null)
			{
				return;
			}
			foreach (string key in parameters.Keys)
			{
				// Enum values are sent as their integer, strings and nulls as they are, numbers as
				// JSON numbers (JsonUtility writes no primitive) and other values as their JSON.
				object value = parameters[key];
				// Enums are detected by their base type. bool is tested before IsPrimitive because
				// bool is primitive, and Convert.ToString would give "True", which is not a JSON
				// literal.
				if (value != null && value.GetType().BaseType == typeof(Enum))
				{
					jsonObject.AddField(key, (int)value);
				}
				else if (value is bool boolValue)
				{
					jsonObject.AddField(key, boolValue);
				}
				else if (value == null || value is string)
				{
					jsonObject.AddField(key, (string)value);
				}
				else if (value.GetType().IsPrimitive)
				{
					// The invariant culture keeps decimals valid JSON: 1.5 is written as 1.5, not
					// as 1,5 as some cultures would write it.
					jsonObject.AddField(key, new JSONObject(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
				}
				else
				{
					jsonObject.AddField(key, new JSONObject(JsonUtility.ToJson(value)));
				}
			}
		}
		/// <summary>
		/// Re-parses each queued string and writes the whole queue as one JSON array, replacing
		/// what was stored before.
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
			// The batch is a snapshot; events logged during the upload stay queued for the next
			// batch, since HandleRequestSuccess removes only the events it sent.
			lock (syncLock)
			{
				jsonEvents = new JSONObject();
				foreach (string item in eventLog)
				{
					jsonEvents.Add(new JSONObject(item));
				}
				// Records the batch size. While the upload runs the queue only grows at its end,
				// so these events are still its first sentCount entries when HandleRequestSuccess
				// removes them.
				sentCount = eventLog.Count;
			}
			byte[] bytes = new byte[0];
			if (jsonEvents != null)
			{
				JSONObject jsonBatch = new JSONObject();
				// Envelope fields come first, then the batch under "events".
				jsonBatch.AddField("format", "json");
				jsonBatch.AddField("api_version", API_VERSION);
				jsonBatch.AddField("date", System.DateTime.UtcNow.ToString("yyyy-MM-dd"));
				jsonBatch.AddField("api_key", "YOUR_API_KEY");
				jsonBatch.AddField("game_key", DeviceManager.GetInstance().GetBundleId());
				jsonBatch.AddField("platform", DeviceManager.GetInstance().GetPlatform());
				jsonBatch.AddField("events", jsonEvents);
				bytes = System.Text.Encoding.UTF8.GetBytes(jsonBatch.ToString());
			}
			// Posts to the BigqueryAPIURL setting. The raw upload handler replaces the body, so
			// the bytes built above are sent as they are.
			using (UnityWebRequest req = UnityWebRequest.Post(GarnodorSettings.Load().BigqueryAPIURL, "application/json"))
			{
				req.uploadHandler = new UploadHandlerRaw(bytes);
				req.downloadHandler = new DownloadHandlerBuffer();
				yield return req.SendWebRequest();
				// Connection errors report code 0 and an empty response, and protocol errors pass
				// the HTTP code and body; any other result counts as success.
				if (req.result == UnityWebRequest.Result.ConnectionError)
				{
					Debug.Log("BQ Network Error: " + req.error);
					HandleRequestFailure(0L, "");
				}
				else if (req.result == UnityWebRequest.Result.ProtocolError)
				{
					string res = req.downloadHandler.text;
					long code = req.responseCode;
					if (code == 401)
					{
						Debug.Log("BQ 401 Error: " + res);
						HandleRequestFailure(code, res);
					}
					else if (code >= 400 && code < 500)
					{
						Debug.Log("BQ 4xx Error: " + res);
						HandleRequestFailure(code, res);
					}
					else if (code >= 500)
					{
						HandleRequestFailure(code, res);
					}
				}
				else
				{
					HandleRequestSuccess();
				}
			}
		}

		/// <summary>
		/// Removes only the sent front of the queue and saves what is left. lock is reentrant, so
		/// SaveEventLog can take syncLock again while it is held here.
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
		/// Failed events stay queued for the next attempt, and pushInterval is left unchanged. Only
		/// a queue of more than 400 events is dropped, and the now empty queue is saved.
		/// </summary>
		private void HandleRequestFailure(long httpCode, string response)
		{
			isRequestRunning = false;
			lock (syncLock)
			{
				if (eventLog.Count > 400)
				{
					eventLog.Clear();
					SaveEventLog();
				}
			}
		}
	}
}
