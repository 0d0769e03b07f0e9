// STAND-IN: not the game's real online high-score server, which isn't here. A small HTTP server
// on this machine that keeps the submitted scores in memory, for OnlineHighScores to talk to.
// POST /scores with the form fields name, score, seconds and fate adds a score; GET /scores
// answers one "name TAB score" line per score, best first.
// Start: dotnet run --project stubs/HighScoreServer [prefix, by default http://localhost:8642/]
namespace HighScoreServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    public class ScoreServer
    {
        private HttpListener listener = new HttpListener();
        private List<(string name, int score, int seconds, string fate)> scores = new List<(string, int, int, string)>();

        public ScoreServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body = "";
            if (context.Request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                if (int.TryParse(form["score"], out int score) && int.TryParse(form["seconds"], out int seconds))
                    scores.Add((form["name"] ?? "", score, seconds, form["fate"] ?? ""));
                else
                    context.Response.StatusCode = 400;
            }
            else
            {
                body = string.Join("\n", scores.OrderByDescending(s => s.score).Select(s => s.name + "\t" + s.score));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8642/";
            new ScoreServer(prefix).Start();
            Console.WriteLine("High-score stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
