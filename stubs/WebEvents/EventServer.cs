// Stand-in for the event collection web service that the Variable web client (004) talks to: an
// HttpListener on 127.0.0.1 at a free port. GET at the base address answers 200 "{}"; POST
// v1/collection_event stores the JSON body and answers {"ids":["evt-N"]} with a new id. Every request
// must carry the x-api-key header with the server's key, else 401 {"error":"..."}. Read-only: POSTs
// answer 200 {"message":...} with no id and nothing is stored. BareArrayIds: the id comes back as a
// bare array ["evt-N"].
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.WebEvents
{
    public sealed class EventServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        public EventServer(string apiKey)
        {
            ApiKey = apiKey;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = new Uri($"http://127.0.0.1:{port}/api/");
            _listener.Prefixes.Add(BaseAddress.ToString());
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "event server stand-in" }.Start();
        }

        public Uri BaseAddress { get; }
        public string ApiKey { get; }
        public bool ReadOnly { get; set; }
        public bool BareArrayIds { get; set; }

        /// <summary>Stored events by id, in the order they came.</summary>
        public List<KeyValuePair<string, string>> Events { get; } = new List<KeyValuePair<string, string>>();

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var (status, body) = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string) Answer(HttpListenerRequest request)
        {
            if (request.Headers["x-api-key"] != ApiKey)
                return (401, "{\"error\":\"missing or unknown API key\"}");
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path == BaseAddress.AbsolutePath)
                return (200, "{}");
            if (request.HttpMethod != "POST" || path != BaseAddress.AbsolutePath + "v1/collection_event")
                return (404, "{\"error\":\"no such resource\"}");
            if (ReadOnly)
                return (200, "{\"message\":\"read-only: event not stored\"}");

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string id;
            lock (_lock)
            {
                id = "evt-" + (Events.Count + 1);
                Events.Add(new KeyValuePair<string, string>(id, body));
            }
            return (200, BareArrayIds ? $"[\"{id}\"]" : $"{{\"ids\":[\"{id}\"]}}");
        }
    }
}
