// Stand-in for TheSportsDB's v1 JSON API: a small working replacement on 127.0.0.1 that computes
// each answer from the query and a data file (data.json, or the file given as second argument).
// Image fields of the data hold paths; answers give them as URLs on this server, which serves each
// as a blank PNG placeholder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SportsDB
{
  public class Program
  {
    private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
    private readonly JObject data;

    public Program(JObject data)
    {
      this.data = data;
    }

    public static int Main(string[] args)
    {
      int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
      string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
      Program server = new Program(JObject.Parse(File.ReadAllText(file)));
      HttpListener listener = new HttpListener();
      listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      listener.Start();
      Console.WriteLine("SportsDB stand-in on http://127.0.0.1:" + port + "/api/v1/json/3/");
      while (true)
      {
        HttpListenerContext context = listener.GetContext();
        try
        {
          server.Serve(context);
        }
        catch (Exception e)
        {
          Console.WriteLine(e);
          context.Response.StatusCode = 500;
        }
        context.Response.Close();
      }
    }

    private void Serve(HttpListenerContext context)
    {
      string path = context.Request.Url.AbsolutePath;
      byte[] body;
      if (path.StartsWith("/images/"))
      {
        context.Response.ContentType = "image/png";
        // Every path under /images/ gets the same blank PNG here, even a path that no data names,
        // whereas TheSportsDB serves the stored picture for each image path.
        body = BlankPng;
      }
      else
      {
        var query = context.Request.QueryString;
        JObject answer = Answer(path.Substring(path.LastIndexOf('/') + 1), k => query[k] ?? "");
        string json = answer == null ? "{}" : answer.ToString(Newtonsoft.Json.Formatting.None);
        json = json.Replace("\"images/", "\"http://" + context.Request.Url.Authority + "/images/");
        context.Response.ContentType = "application/json";
        body = Encoding.UTF8.GetBytes(json);
        if (answer == null) context.Response.StatusCode = 404;
      }
      context.Response.OutputStream.Write(body, 0, body.Length);
    }

    /// <summary>
    /// The answer of one endpoint, with the service's JSON key; a key whose search matches nothing
    /// holds null.
    /// </summary>
    public JObject Answer(string endpoint, Func<string, string> q)
    {
      switch (endpoint)
      {
        case "all_sports.php": return Result("sports", Items("sports"));
        case "all_leagues.php": return Result("leagues", Items("leagues"));
        case "search_all_leagues.php": return Result("countrys", Items("leagues").Where(l => Same(l["strSport"], q("s"))));
        case "lookupleague.php": return Result("leagues", Items("leagues").Where(l => Same(l["idLeague"], q("id"))));
        case "lookup_all_teams.php": return Result("teams", Items("teams").Where(t => Same(t["idLeague"], q("id"))));
        case "lookupteam.php": return Result("teams", Items("teams").Where(t => Same(t["idTeam"], q("id"))));
        case "searchteams.php":
          return Result("teams", q("sname") != "" ? Items("teams").Where(t => Same(t["strTeamShort"], q("sname"))) : Items("teams").Where(t => Contains(t["strTeam"], q("t"))));
        case "lookup_all_players.php": return Result("player", Items("players").Where(p => Same(p["idTeam"], q("id"))));
        case "lookupplayer.php": return Result("players", Items("players").Where(p => Same(p["idPlayer"], q("id"))));
        case "searchplayers.php": return Result("player", Items("players").Where(p => Contains(p["strPlayer"], q("p"))));
        case "lookupevent.php": return Result("events", Items("events").Where(e => Same(e["idEvent"], q("id"))));
        case "searchevents.php": return Result("event", Items("events").Where(e => Contains(e["strEvent"], q("e"))));
        case "searchfilename.php": return Result("event", Items("events").Where(e => Same(FileName(e), q("e"))));
        case "eventsday.php":
          return Result("events", Items("events").Where(e => SameDay((string)e["dateEvent"], q("d"))
            && (q("s") == "" || Same(e["strSport"], q("s"))) && (q("l") == "" || Same(e["strLeague"], q("l")))));
        case "search_all_seasons.php":
          return Result("seasons", LeagueEvents(q("id")).Select(e => (string)e["strSeason"]).Distinct().OrderBy(s => s).Select(s => new JObject(new JProperty("strSeason", s))));
        case "eventsseason.php": return Result("events", LeagueEvents(q("id")).Where(e => Same(e["strSeason"], q("s"))).OrderBy(e => (string)e["dateEvent"]));
        case "eventspastleague.php": return Result("events", Past(LeagueEvents(q("id"))));
        case "eventsnextleague.php": return Result("events", Next(LeagueEvents(q("id"))));
        case "eventslast.php": return Result("results", Past(TeamEvents(q("id"))));
        case "eventsnext.php": return Result("events", Next(TeamEvents(q("id"))));
        case "lookuptable.php": return Result("table", Table(q("l"), q("s")));
        case "latestsoccer.php":
          JObject matches = Result("Match", Items("live").Select(Live));
          return new JObject(new JProperty("teams", matches["Match"].Type == JTokenType.Null ? null : matches));
        default: return null;
      }
    }

    private IEnumerable<JObject> Items(string key)
    {
      return data[key] == null ? Enumerable.Empty<JObject>() : data[key].Children<JObject>();
    }

    private static JObject Result(string key, IEnumerable<JObject> items)
    {
      JArray list = new JArray(items.Select(i => (JObject)i.DeepClone()));
      return new JObject(new JProperty(key, list.Count == 0 ? null : list));
    }

    private static string Norm(string text)
    {
      return (text ?? "").Replace('_', ' ').Trim().ToLowerInvariant();
    }

    private static bool Same(JToken value, string query)
    {
      return Norm(query) != "" && Norm((string)value) == Norm(query);
    }

    private static bool Contains(JToken value, string query)
    {
      return Norm(query) != "" && Norm((string)value).Contains(Norm(query));
    }

    /// <summary>
    /// "League yyyy-MM-dd Home vs Away", as recordings are named.
    /// </summary>
    private static string FileName(JObject e)
    {
      return e["strLeague"] + " " + e["dateEvent"] + " " + e["strHomeTeam"] + " vs " + e["strAwayTeam"];
    }

    /// <summary>
    /// The date of the query may be unpadded, as in 2015-3-14.
    /// </summary>
    private static bool SameDay(string eventDate, string query)
    {
      DateTime a, b;
      return DateTime.TryParseExact(eventDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out a)
        && DateTime.TryParseExact(query, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out b) && a == b;
    }

    private IEnumerable<JObject> LeagueEvents(string id)
    {
      return Items("events").Where(e => Same(e["idLeague"], id));
    }

    private IEnumerable<JObject> TeamEvents(string id)
    {
      return Items("events").Where(e => Same(e["idHomeTeam"], id) || Same(e["idAwayTeam"], id));
    }

    /// <summary>
    /// An event with a score (or a race result) is past.
    /// </summary>
    private static bool Played(JObject e)
    {
      return !string.IsNullOrEmpty((string)e["intHomeScore"]) || !string.IsNullOrEmpty((string)e["strResult"]);
    }

    private static IEnumerable<JObject> Past(IEnumerable<JObject> events)
    {
      return events.Where(Played).OrderByDescending(e => (string)e["dateEvent"]).Take(15);
    }

    private static IEnumerable<JObject> Next(IEnumerable<JObject> events)
    {
      return events.Where(e => !Played(e)).OrderBy(e => (string)e["dateEvent"]).Take(15);
    }

    /// <summary>
    /// Standings of a league's season from its scored events: three points a win, one a draw.
    /// </summary>
    private IEnumerable<JObject> Table(string league, string season)
    {
      var rows = new Dictionary<string, int[]>();
      var names = new Dictionary<string, string>();
      foreach (JObject e in LeagueEvents(league).Where(e => Same(e["strSeason"], season) && !string.IsNullOrEmpty((string)e["intHomeScore"])))
      {
        int home = (int)e["intHomeScore"], away = (int)e["intAwayScore"];
        Score(rows, names, (string)e["idHomeTeam"], (string)e["strHomeTeam"], home, away);
        Score(rows, names, (string)e["idAwayTeam"], (string)e["strAwayTeam"], away, home);
      }
      return rows.OrderByDescending(r => r.Value[7]).ThenByDescending(r => r.Value[6]).ThenByDescending(r => r.Value[4]).Select(r => new JObject(
        new JProperty("name", names[r.Key]), new JProperty("teamid", r.Key), new JProperty("played", r.Value[0]), new JProperty("win", r.Value[1]),
        new JProperty("draw", r.Value[2]), new JProperty("loss", r.Value[3]), new JProperty("goalsfor", r.Value[4]), new JProperty("goalsagainst", r.Value[5]),
        new JProperty("goalsdifference", r.Value[6]), new JProperty("total", r.Value[7])));
    }

    private static void Score(Dictionary<string, int[]> rows, Dictionary<string, string> names, string id, string name, int scored, int conceded)
    {
      if (!rows.ContainsKey(id)) rows[id] = new int[8];
      int[] r = rows[id];
      names[id] = name;
      r[0]++;
      r[scored > conceded ? 1 : scored == conceded ? 2 : 3]++;
      r[4] += scored;
      r[5] += conceded;
      r[6] = r[4] - r[5];
      r[7] = 3 * r[1] + r[2];
    }

    /// <summary>
    /// A live match: the event's teams with the goals that the data marks live.
    /// </summary>
    private JObject Live(JObject live)
    {
      JObject e = Items("events").First(x => Same(x["idEvent"], (string)live["idEvent"]));
      return new JObject(new JProperty("HomeTeam", e["strHomeTeam"]), new JProperty("HomeTeam_Id", e["idHomeTeam"]), new JProperty("HomeGoals", live["HomeGoals"]),
        new JProperty("AwayTeam", e["strAwayTeam"]), new JProperty("AwayTeam_Id", e["idAwayTeam"]), new JProperty("AwayGoals", live["AwayGoals"]));
    }
  }
}
