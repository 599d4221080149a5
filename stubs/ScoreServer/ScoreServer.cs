// Stand-in for the game's score server, not the server itself: HTTP on 127.0.0.1 with the three calls
// the game makes. Players are kept in a plain file in the data folder, a line each:
// mark, name, score and email, separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

public class ScoreServer
{
    class Player
    {
        public string Mark, Name, Email;
        public int Score;
    }

    readonly HttpListener listener = new HttpListener();
    readonly string file;
    readonly List<Player> players;

    public ScoreServer(int port, string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        file = Path.Combine(dataFolder, "players.txt");
        players = File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('\t')).Where(f => f.Length == 4)
                .Select(f => new Player { Mark = f[0], Name = f[1], Score = int.Parse(f[2]), Email = f[3] }).ToList()
            : new List<Player>();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Close();

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            string body;
            lock (players)
                body = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
            context.Response.StatusCode = body == null ? 404 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    string Answer(string path, System.Collections.Specialized.NameValueCollection query)
    {
        switch (path)
        {
            case "/sc/score.jsp":
                // Keeps the player's best score so far, with the latest name and email.
                Player player = players.FirstOrDefault(p => p.Mark == query["mark"]);
                if (player == null)
                    players.Add(player = new Player { Mark = query["mark"], Score = int.MinValue });
                player.Name = query["name"] ?? "";
                player.Email = query["email"] ?? "";
                player.Score = Math.Max(player.Score, int.TryParse(query["score"], out int score) ? score : 0);
                File.WriteAllLines(file, players.Select(p => string.Join("\t", Clean(p.Mark), Clean(p.Name), p.Score, Clean(p.Email))));
                return "OK";
            case "/sc/GetDC":
                int page = int.TryParse(query["page"], out int n) ? n : 1;
                List<Player> ranked = players.OrderByDescending(p => p.Score).ToList();
                return new XElement("results", new XAttribute("count", ranked.Count),
                    ranked.Select((p, i) => new XElement("items",
                        new XElement("id", players.IndexOf(p) + 1), new XElement("name", p.Name), new XElement("score", p.Score),
                        new XElement("email", p.Email), new XElement("mark", p.Mark), new XElement("pos", i + 1)))
                    .Skip((page - 1) * 30).Take(30)).ToString();
            case "/sc/getDiem":
                return "" + (players.FirstOrDefault(p => p.Mark == query["mark"])?.Score ?? 0);
        }
        return null;
    }

    static string Clean(string s) => s.Replace('\t', ' ').Replace('\n', ' ');
}
