/*
 * Calls TheSportsDB's JSON service: each public query builds a relative path with escaped
 * arguments, Fetch downloads and parses the reply as a JSON object, and Get reads the property
 * named for that endpoint and turns it into a list through ToList. A missing or null property
 * gives null rather than an empty list, and the single-item lookups keep only the first entry
 * through First.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SportsDBAPI
{
  public enum Window
  {
    TeamDetails = 87355,
    EventDetails = 87356
  }

  /// <summary>
  /// Client of TheSportsDB's v1 JSON API. Each method GETs one endpoint; a list is null where the
  /// service answers null, and a lookup gives the first item. SPORTSDB_API_URL overrides the base URL.
  /// </summary>
  public class SportsDBAPI
  {
    /// <summary>
    /// Read once per client from the environment; a trailing slash is optional since Fetch trims
    /// slashes before joining.
    /// </summary>
    public string BaseUrl = Environment.GetEnvironmentVariable("SPORTSDB_API_URL") ?? "https://www.thesportsdb.com/api/v1/json/3/";

    public List<Sport> AllSports() { return Get<Sport>("all_sports.php", "sports"); }
    public List<League> AllLeagues() { return Get<League>("all_leagues.php", "leagues"); }
    /// <summary>
    /// This endpoint's leagues are read from the "countrys" property, not "leagues"; each key must
    /// match what its endpoint sends, or ToList gets null.
    /// </summary>
    public List<League> SearchAllLeaguesBySport(string sport) { return Get<League>("search_all_leagues.php?s=" + Esc(sport), "countrys"); }
    public League LookupLeague(int id) { return First(Get<League>("lookupleague.php?id=" + id, "leagues")); }
    public List<Team> LookupAllTeams(int leagueId) { return Get<Team>("lookup_all_teams.php?id=" + leagueId, "teams"); }
    public Team LookupTeam(int id) { return First(Get<Team>("lookupteam.php?id=" + id, "teams")); }
    public List<Team> SearchTeamsByName(string name) { return Get<Team>("searchteams.php?t=" + Esc(name), "teams"); }
    public List<Team> SearchTeamsByShortName(string abbr) { return Get<Team>("searchteams.php?sname=" + Esc(abbr), "teams"); }
    public List<Player> LookupAllPlayers(int teamId) { return Get<Player>("lookup_all_players.php?id=" + teamId, "player"); }
    public Player LookupPlayer(int id) { return First(Get<Player>("lookupplayer.php?id=" + id, "players")); }
    public List<Player> SearchPlayersByName(string name) { return Get<Player>("searchplayers.php?p=" + Esc(name), "player"); }
    public Event LookupEvent(int id) { return First(Get<Event>("lookupevent.php?id=" + id, "events")); }
    public List<Event> SearchEventByName(string text) { return Get<Event>("searchevents.php?e=" + Esc(text), "event"); }
    public List<Event> SearchEventByFileName(string text) { return Get<Event>("searchfilename.php?e=" + Esc(text), "event"); }
    public List<Season> SearchSeasonsInALeague(int leagueId) { return Get<Season>("search_all_seasons.php?id=" + leagueId, "seasons"); }
    public List<Event> SeasonEvents(int leagueId, string season) { return Get<Event>("eventsseason.php?id=" + leagueId + "&s=" + Esc(season), "events"); }
    public List<Event> LastLeagueEvents(int id) { return Get<Event>("eventspastleague.php?id=" + id, "events"); }
    public List<Event> NextLeagueEvents(int id) { return Get<Event>("eventsnextleague.php?id=" + id, "events"); }
    public List<Event> LastTeamEvents(int id) { return Get<Event>("eventslast.php?id=" + id, "results"); }
    public List<Event> NextTeamEvents(int id) { return Get<Event>("eventsnext.php?id=" + id, "events"); }
    public List<TableItem> LookupTable(int leagueId, string season) { return Get<TableItem>("lookuptable.php?l=" + leagueId + "&s=" + Esc(season), "table"); }

    /// <summary>
    /// "All", or nothing, sends no sport or league filter.
    /// </summary>
    public List<Event> DayEvents(string date, string sport = "All", string league = "All")
    {
      string query = "eventsday.php?d=" + Esc(date);
      // "All" is compared case-sensitively, so "all" would be sent as a filter;
      // DayEvents("2014-10-10", "Soccer") requests eventsday.php?d=2014-10-10&s=Soccer.
      if (!string.IsNullOrEmpty(sport) && sport != "All") query += "&s=" + Esc(sport);
      if (!string.IsNullOrEmpty(league) && league != "All") query += "&l=" + Esc(league);
      return Get<Event>(query, "events");
    }

    public List<LiveScore> GetLiveScores()
    {
      // Matches sit under teams.Match, two levels down, so Get's single key can't reach them; a
      // missing or null teams gives null.
      JToken teams = Fetch("latestsoccer.php")["teams"];
      return teams == null || teams.Type == JTokenType.Null ? null : ToList<LiveScore>(teams["Match"]);
    }

    private List<T> Get<T>(string query, string key)
    {
      return ToList<T>(Fetch(query)[key]);
    }

    private JObject Fetch(string query)
    {
      using (WebClient wc = new WebClient())
      {
        wc.Encoding = Encoding.UTF8;
        // TrimEnd plus one slash keeps exactly one separator: ".../3/" and ".../3" both give
        // ".../3/all_sports.php". Network errors and replies that aren't a JSON object throw here
        // and are not caught.
        return JObject.Parse(wc.DownloadString(BaseUrl.TrimEnd('/') + "/" + query));
      }
    }

    private static List<T> ToList<T>(JToken token)
    {
      if (token == null || token.Type == JTokenType.Null) return null;
      // An array keeps its length; any other token, such as a lone object, is wrapped as a
      // one-item list.
      return token.Type == JTokenType.Array ? token.ToObject<List<T>>() : new List<T> { token.ToObject<T>() };
    }

    private static T First<T>(List<T> items) where T : class
    {
      return items == null ? null : items.FirstOrDefault();
    }

    private static string Esc(string value)
    {
      // EscapeDataString throws on null, hence the empty fallback; "Real Madrid" becomes
      // "Real%20Madrid" and "A&B" becomes "A%26B", so the text can't split the query.
      return Uri.EscapeDataString(value ?? "");
    }
  }
}
