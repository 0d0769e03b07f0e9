namespace CoinDiver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;

    /// <summary>
    /// Talks to the online high-score server over HTTP: POST /scores adds a score, and GET /scores
    /// answers one "name TAB score" line per score, best first.
    /// </summary>
    public static class OnlineHighScores
    {
        /// <summary>
        /// The server's address. By default, the stand-in score server on this machine.
        /// </summary>
        public static string serverAddress = "http://localhost:8642/";

        private static HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// Sends the score; when the server can't be reached the game goes on without it
        /// </summary>
        public static void SubmitScore(string name, int score, int seconds, Main.Fate fate)
        {
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "name", name },
                { "score", score.ToString() },
                { "seconds", seconds.ToString() },
                { "fate", fate.ToString() }
            });
            try
            {
                client.PostAsync(serverAddress + "scores", form).Result.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The top ten as lines of rank, name and score, or a notice when they can't be loaded
        /// </summary>
        public static string GetScores()
        {
            try
            {
                string[] lines = client.GetStringAsync(serverAddress + "scores").Result.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                return string.Join("\n", lines.Take(10).Select((line, i) => (i + 1) + ". " + line.Replace("\t", " - ")));
            }
            catch (Exception)
            {
                return "The online high scores could not be loaded.";
            }
        }
    }
}
