// Stands in for the game's HTTP server: answers /api/<path> from <data>/<path>.<user>.json (the X-SYMENIA-USER header) or <data>/<path>.json
// ({{server}} there reads as its own host:port, {{today}} as the date, {{now-N}} as its unix time in seconds N seconds before the answer,
// {{<field>}} as the request's field, then {{=<expression>}} as the expression's value (DataTable.Compute); a file holding "error_code" is answered as that failure) and serves download files from <data>.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace GameServer
{
    /// <summary>One request as the client sent it: method, path (without query) and the decoded query or form fields.</summary>
    public class RecordedRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Fields;
    }

    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<RecordedRequest> requests = new List<RecordedRequest>();
        private readonly Thread thread;

        // Seconds the server's clock runs ahead of this machine's (a test moves it to the next day).
        public long Clock;

        public string DataFolder { get; }
        public int Port { get; }

        /// <summary>"127.0.0.1:port", the value for the GAME_SERVER environment variable.</summary>
        public string Address => "127.0.0.1:" + Port;

        /// <summary>A copy of the requests received so far, in order.</summary>
        public List<RecordedRequest> Requests
        {
            get { lock (requests) return new List<RecordedRequest>(requests); }
        }

        /// <summary>Starts serving the data folder on 127.0.0.1, on the given port or a free one (port 0).</summary>
        public StandInServer(string dataFolder, int port = 0)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            SocketStandIn.Shared.Data = DataFolder;
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            SocketStandIn.Shared.Seed(Path.Combine(DataFolder, "socket", "rooms.json"));
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // stopped
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
                var fields = new Dictionary<string, string>();
                AddFields(fields, request.Url.Query);
                if (request.HasEntityBody)
                {
                    using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                    string body = reader.ReadToEnd();
                    if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                        AddFields(fields, body);
                }
                lock (requests) requests.Add(new RecordedRequest { Method = request.HttpMethod, Path = path, Fields = fields });

                if (path.StartsWith("api/", StringComparison.OrdinalIgnoreCase))
                    AnswerApi(context.Response, path.Substring(4), request.Headers["X-SYMENIA-USER"], fields);
                else
                    AnswerFile(context.Response, path);
            }
            catch (Exception)
            {
                try { context.Response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private static void AddFields(Dictionary<string, string> fields, string encoded)
        {
            var parsed = HttpUtility.ParseQueryString(encoded ?? "");
            foreach (string key in parsed.AllKeys)
                if (key != null) fields[key] = parsed[key];
        }

        // Always HTTP 200: the client reads success/error_code only from a 200 answer (an HTTP error makes it retry).
        private void AnswerApi(HttpListenerResponse response, string apiPath, string user, Dictionary<string, string> fields)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Clock;
            string file = (string.IsNullOrEmpty(user) ? null : FindFile(apiPath + "." + user + ".json")) ?? FindFile(apiPath + ".json");
            string answer = file != null ? File.ReadAllText(file).Replace("{{server}}", Address).Replace("{{today}}", DateTime.Now.ToString("yyyy-MM-dd")) : null;
            if (answer != null) answer = Regex.Replace(answer, @"\{\{now-(\d+)\}\}", m => (now - long.Parse(m.Groups[1].Value)).ToString());
            foreach (var field in fields)
                answer = answer?.Replace("{{" + field.Key + "}}", JsonSerializer.Serialize(field.Value)[1..^1]);
            if (answer != null) answer = Regex.Replace(answer, @"\{\{=(.+?)\}\}", m => Convert.ToString(new DataTable().Compute(m.Groups[1].Value, null), CultureInfo.InvariantCulture));
            string json = answer != null && JsonNode.Parse(answer) is JsonObject error && error.ContainsKey("error_code")
                ? "{\"success\":false,\"server_time\":" + now + "," + answer.Trim().Substring(1)
                : answer != null
                ? "{\"success\":true,\"response\":" + answer + ",\"server_time\":" + now + "}"
                : "{\"success\":false,\"error_code\":\"NOT_FOUND\",\"error_message\":" + JsonSerializer.Serialize(apiPath) + ",\"server_time\":" + now + "}";
            response.ContentType = "application/json";
            Write(response, Encoding.UTF8.GetBytes(json));
        }

        private void AnswerFile(HttpListenerResponse response, string path)
        {
            string file = FindFile(path);
            if (file == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentType = "application/octet-stream";
            Write(response, File.ReadAllBytes(file));
        }

        private static void Write(HttpListenerResponse response, byte[] bytes)
        {
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The file under the data folder at this relative path, matched case-insensitively, or null.</summary>
        private string FindFile(string relativePath)
        {
            string current = DataFolder;
            string[] parts = relativePath.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.Length == 0 || part == "." || part == ".." || !Directory.Exists(current)) return null;
                bool last = i == parts.Length - 1;
                string match = null;
                foreach (string entry in last ? Directory.GetFiles(current) : Directory.GetDirectories(current))
                {
                    string name = Path.GetFileName(entry);
                    if (name == part) { match = entry; break; }
                    if (match == null && string.Equals(name, part, StringComparison.OrdinalIgnoreCase)) match = entry;
                }
                if (match == null) return null;
                current = match;
            }
            return current;
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        public void Dispose() => Stop();
    }
}
