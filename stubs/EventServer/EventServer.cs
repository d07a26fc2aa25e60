// Stand-in for the event server that receives scores and pets, HTTP on 127.0.0.1 only:
// PUT /events/coupe-crushrun/score keeps the JSON and answers a medal from the posted time;
// PUT /events/coupe-crushrun/pet keeps the JSON and answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace EventServerStandIn
{
    public sealed class EventServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly int[] medalLimits;
        readonly List<string> scores = new List<string>();
        readonly List<string> pets = new List<string>();

        /// <summary>
        /// medalLimits are times in hundredths, bronze first: each one the posted time is under
        /// raises the medal by one from 1.
        /// </summary>
        public EventServer(int port, params int[] medalLimits)
        {
            this.medalLimits = medalLimits;
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public string[] Scores { get { lock (scores) return scores.ToArray(); } }

        public string[] Pets { get { lock (pets) return pets.ToArray(); } }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = context.Request.Url.AbsolutePath, answer = "";
                context.Response.StatusCode = 200;
                try
                {
                    if (context.Request.HttpMethod != "PUT") context.Response.StatusCode = 405;
                    else if (path == "/events/coupe-crushrun/score") answer = Score(body);
                    else if (path == "/events/coupe-crushrun/pet") answer = Pet(body);
                    else context.Response.StatusCode = 404;
                }
                catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
                {
                    context.Response.StatusCode = 400;
                    answer = e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        string Score(string body)
        {
            int time;
            using (JsonDocument json = JsonDocument.Parse(body)) time = json.RootElement.GetProperty("time").GetInt32();
            lock (scores) scores.Add(body);
            return (1 + medalLimits.Count(limit => time < limit)).ToString();
        }

        string Pet(string body)
        {
            using (JsonDocument json = JsonDocument.Parse(body)) json.RootElement.GetProperty("externalId").GetString();
            lock (pets) pets.Add(body);
            return "pet received";
        }

        public void Dispose() { listener.Close(); }
    }
}
