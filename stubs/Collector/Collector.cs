// Stand-in for the two analytics servers: a small HTTP server on 127.0.0.1 that takes the batch
// posts of both endpoints ({"events": [...]} and deltaDNA's {"eventList": [...]}) and keeps their
// events. A deltaDNA batch with events that lack eventName or eventTimestamp is refused whole: it
// keeps none of it and answers 400 with a per-event "responses" list, the refused events coded
// "400". Run it with a port, or start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public class Collector : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly List<(string endpoint, string path, JsonObject body)> events = new List<(string, string, JsonObject)>();
    public readonly int Port;
    public Action<string> Log = _ => { };

    public Collector(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>The accepted events so far: which endpoint sent each ("bigquery" or "deltadna"), the request path and the event.</summary>
    public List<(string endpoint, string path, JsonObject body)> Events
    {
        get { lock (events) return events.ToList(); }
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            // A request cut off by Dispose ends the loop instead of the process.
            try
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                (int status, string answer) = Handle(context.Request.Url.AbsolutePath, body);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { return; }
        }
    }

    private (int, string) Handle(string path, string body)
    {
        JsonObject batch;
        try { batch = JsonNode.Parse(body) as JsonObject; }
        catch (Exception) { batch = null; }
        if (batch?["eventList"] is JsonArray eventList)
        {
            var responses = new JsonArray();
            foreach (JsonObject item in eventList.OfType<JsonObject>())
            {
                bool valid = item["eventName"] != null && item["eventTimestamp"] != null;
                responses.Add(new JsonObject { ["code"] = valid ? "200" : "400" });
            }
            if (responses.Any(r => (string)r["code"] == "400"))
                return (400, new JsonObject { ["responses"] = responses }.ToJsonString());
            foreach (JsonObject item in eventList.OfType<JsonObject>()) Keep("deltadna", path, item);
            return (200, "{}");
        }
        if (batch?["events"] is JsonArray bigqueryEvents)
        {
            foreach (JsonObject item in bigqueryEvents.OfType<JsonObject>()) Keep("bigquery", path, item);
            return (200, "{}");
        }
        return (400, "{\"error\":\"no events\"}");
    }

    private void Keep(string endpoint, string path, JsonObject item)
    {
        JsonObject copy = (JsonObject)item.DeepClone();
        lock (events) events.Add((endpoint, path, copy));
        Log($"{endpoint} {path}: {copy.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })}");
    }

    public void Dispose() => listener.Close();

    public static void Main(string[] args)
    {
        var collector = new Collector(args.Length > 0 ? int.Parse(args[0]) : 5080) { Log = Console.WriteLine };
        Console.WriteLine($"Analytics collector listening on http://127.0.0.1:{collector.Port}/");
        Thread.Sleep(Timeout.Infinite);
    }
}
