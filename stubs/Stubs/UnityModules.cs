// Stand-in for Unity's modules beside the engine core: UI, events, event systems, networking
// (posts for real through HttpClient), scene management, the iOS device info and the editor's
// asset saving.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => listeners.ToList().ForEach(l => l(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
        public Font font;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        private bool value = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Builds the content that the host registered for the scene.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            foreach (GameObject root in Engine.objects.Where(o => o.scene == sceneName && o.transform.parent == null).ToList())
                Object.Destroy(root);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.iOS
{
    public enum DeviceGeneration { Unknown, iPhone15, iPadPro }

    public static class Device
    {
        /// <summary>
        /// Here this is a writable field, whereas Unity's Device.generation is a read-only
        /// property.
        /// </summary>
        public static DeviceGeneration generation = DeviceGeneration.Unknown;
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;

        public override bool isDone => request.IsDone();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private Task<(HttpResponseMessage response, string body)> sending;

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        private UnityWebRequest(string url) => this.url = url;

        /// <summary>A POST of postData; the caller may swap the upload handler before sending.</summary>
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri) { uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData)) };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sending = Send();
            return new UnityWebRequestAsyncOperation { request = this };
        }

        private async Task<(HttpResponseMessage, string)> Send()
        {
            HttpResponseMessage response = await client.PostAsync(url, new ByteArrayContent(uploadHandler.data));
            return (response, await response.Content.ReadAsStringAsync());
        }

        /// <summary>Whether the post has finished; its outcome is taken over on the first call after it has.</summary>
        internal bool IsDone()
        {
            if (!sending.IsCompleted || result != Result.InProgress) return sending.IsCompleted;
            if (sending.IsFaulted)
            {
                result = Result.ConnectionError;
                error = sending.Exception.InnerException.Message;
                return true;
            }
            responseCode = (long)sending.Result.response.StatusCode;
            if (downloadHandler != null) downloadHandler.text = sending.Result.body;
            result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
            if (result == Result.ProtocolError) error = "HTTP/1.1 " + responseCode;
            return true;
        }

        public void Dispose() { }
    }
}

namespace UnityEditor
{
    public static class EditorUtility
    {
        internal static readonly HashSet<UnityEngine.Object> dirty = new HashSet<UnityEngine.Object>();
        public static void SetDirty(UnityEngine.Object target) => dirty.Add(target);
    }

    public static class AssetDatabase
    {
        /// <summary>Writes each changed asset back to its Resources file.</summary>
        public static void SaveAssets()
        {
            foreach (UnityEngine.Object asset in EditorUtility.dirty)
            {
                JsonNode node = JsonNode.Parse(UnityEngine.JsonUtility.ToJson(asset));
                node["m_Script"] = asset.GetType().FullName;
                File.WriteAllText(UnityEngine.Resources.PathOf(asset.name), node.ToJsonString());
            }
            EditorUtility.dirty.Clear();
        }
    }
}
