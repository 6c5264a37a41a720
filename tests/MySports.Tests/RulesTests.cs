using System;
using System.Linq;
using System.Net;
using MySportsPlugin;
using SportsDBAPI;
using Xunit;
using static MySports.Tests.Stand;

namespace MySports.Tests
{
  /// <summary>
  /// The rules that the jobs rest on: the file name templates, the database, the event layouts and
  /// the API client.
  /// </summary>
  public class RulesTests : IClassFixture<Stand>
  {
    private readonly Stand stand;

    public RulesTests(Stand stand)
    {
      this.stand = stand;
    }

    [Theory]
    [InlineData("NBA.2016.03.05.LAL.vs.BOS.720p.HDTV", "League=NBA Year=2016 Month=03 Day=05 Team1Abbr=LAL Team2Abbr=BOS")]
    [InlineData("NBA G7 20160420 LAL vs BOS", "League=NBA Round=G7 Year=2016 Month=04 Day=20 Team1Abbr=LAL Team2Abbr=BOS")]
    [InlineData("NBA 20160420 Game 7 LAL@BOS x264", "League=NBA Year=2016 Month=04 Day=20 Round=Game 7 Team1Abbr=LAL Team2Abbr=BOS")]
    [InlineData("English_Premier_League-2015-03-14-Arsenal-vs-Chelsea", "League=English Premier League Year=2015 Month=03 Day=14 Team1=Arsenal Team2=Chelsea")]
    [InlineData("English Premier League 14 03 2015 Arsenal vs Chelsea PROPER", "League=English Premier League Day=14 Month=03 Year=2015 Team1=Arsenal Team2=Chelsea")]
    [InlineData("English Premier League 1415 Arsenal vs Chelsea WEB DL", "League=English Premier League Season=1415 Team1=Arsenal Team2=Chelsea")]
    [InlineData("Formula 1 2016 Australian Grand Prix 1080i", "League=Formula 1 Season=2016 Event=Australian Grand Prix")]
    [InlineData("NBA - 2016 03 05 - LAL vs BOS", "League=NBA Year=2016 Month=03 Day=05 Team1Abbr=LAL Team2Abbr=BOS")]
    [InlineData("Formula 1 2016 Saturday Practice 720p", "League=Formula 1 Season=2016 Event=Saturday Practice")]
    [InlineData("holiday at the beach", null)]
    public void FileParserTemplatesAndReplacements(string name, string groups)
    {
      var match = new FileParser().MatchFile(name);
      // Keeps only the named groups that are non-empty after trimming and orders them by where
      // they start in the name. For "NBA G7 20160420 LAL vs BOS" this puts Round before Year. A
      // name that matches no template gives null, as the last case expects. The expected League
      // "English Premier League" shows underscores in the name read back as spaces.
      string found = match == null ? null : string.Join(" ", new[] { "League", "Round", "Year", "Month", "Day", "Season", "Team1", "Team2", "Team1Abbr", "Team2Abbr", "Event" }
        .Where(g => match.Groups[g].Value.Trim() != "").OrderBy(g => match.Groups[g].Index).Select(g => g + "=" + match.Groups[g].Value.Trim()));
      Assert.Equal(groups, found);
    }

    [Fact]
    public void DatabaseKeepsFavouritesPerLevel()
    {
      // Database points Config.Root at a fresh folder, so each test starts from its own empty
      // database.
      SportsDatabase db = Database(NewFolder());
      db.InitDB();
      db.AddFavourite("Soccer", "Sports");
      db.AddFavourite("4328", "Leagues");
      // The double quote checks that such a name is stored, listed and deleted intact.
      db.AddFavourite("a\"b", "Leagues");
      // The test expects this level to read back empty at the end, even after this add.
      db.AddFavourite("x", "PlayerDetails");
      Assert.Equal(new[] { "4328", "a\"b" }, db.GetAllFavourites("Leagues"));
      db.DeleteFavourite("a\"b", "Leagues");
      Assert.Equal(new[] { "4328" }, db.GetAllFavourites("Leagues"));
      db.ClearFavourite("Leagues");
      Assert.Empty(db.GetAllFavourites("Leagues"));
      Assert.Equal(new[] { "Soccer" }, db.GetAllFavourites("Sports"));
      Assert.Empty(db.GetAllFavourites("PlayerDetails"));
    }

    [Fact]
    public void DatabaseKeepsFilesFoldersAndEvents()
    {
      SportsDatabase db = Database(NewFolder());
      db.InitDB();
      db.AddFile(new EventFile { idEvent = "1", FileName = "a.mkv", Path = "/r", Added = 5, Skipped = true });
      // Same FileName as the first file: only one record is expected, taking the new idEvent but
      // keeping the first file's Path, Added, Skipped and unwatched state.
      db.AddFile(new EventFile { idEvent = "2", FileName = "a.mkv", Path = "/other", Watched = true });
      EventFile stored = db.GetAllFiles().Single();
      Assert.Equal(new object[] { "2", "/r", 5L, true, false }, new object[] { stored.idEvent, stored.Path, stored.Added, stored.Skipped, stored.Watched });
      stored.Watched = true;
      // Watched was set on the object just above, and the stored row is expected to follow it.
      db.ChangedWatched(stored, false);
      Assert.True(db.GetAllFiles().Single().Watched);
      db.RemoveFile(stored);
      Assert.Empty(db.GetAllFiles());

      db.AddFolder("/r");
      db.AddFolder("/s");
      db.RemoveFolder("/r");
      Assert.Equal(new[] { "/s" }, db.GetFolders());

      db.AddEvent(new Event { idEvent = "7", strEvent = "A vs B" });
      // A second event with an existing idEvent is expected to leave the first one's fields in
      // place.
      db.AddEvent(new Event { idEvent = "7", strEvent = "other" });
      Assert.Equal("A vs B", db.GetAllEvents().Single().strEvent);
      // Fields never set read back as an empty string, not null.
      Assert.Equal("", db.GetEventById("7").strSeason);
      // An unknown id gives an Event whose fields are empty rather than a null Event.
      Assert.Null(db.GetEventById("8").idEvent);
      db.GetAllEvents();
      db.CacheEvents();
      Assert.Equal("7", db.GetAllEvents().Single().idEvent);
    }

    [Theory]
    [InlineData("Soccer", "", EventDetails.EventType.Football)]
    [InlineData("Motorsport", "", EventDetails.EventType.Racing)]
    [InlineData("Basketball", "Boston Celtics", EventDetails.EventType.TwoTeamGeneral)]
    [InlineData("Golf", "", EventDetails.EventType.MultiTeamGeneral)]
    public void EventLayoutFollowsTheSport(string sport, string awayTeam, EventDetails.EventType layout)
    {
      // CurrentType is read from the static Event, so the layout depends only on the sport and on
      // whether there is an away team.
      EventDetails.Event = new Event { strSport = sport, strAwayTeam = awayTeam };
      Assert.Equal(layout, EventDetails.CurrentType);
    }

    [Fact]
    public void ClientReadsMatchesNullsAndImages()
    {
      // Pointing BaseUrl at the stand makes every call below hit the local server.
      var api = new SportsDBAPI.SportsDBAPI { BaseUrl = stand.Url };
      Assert.Equal("133613", api.SearchTeamsByName("Manchester City").Single().idTeam);
      Assert.Equal("134860", api.SearchTeamsByShortName("bos").Single().idTeam);
      // A search with no result is expected to give null rather than an empty list.
      Assert.Null(api.SearchTeamsByName("Nobody & Co"));
      Assert.Null(api.LookupTeam(1));
      Assert.Equal(2, api.DayEvents("2015-3-14", "Soccer", "English Premier League").Count);
      Assert.Null(api.DayEvents("2015-3-14", "Soccer", "NBA"));
      Assert.Equal(new[] { "1415", "1516" }, api.SearchSeasonsInALeague(4328).Select(s => s.strSeason));
      Assert.Equal("2", api.GetLiveScores().First().HomeGoals);
      Assert.Equal(new[] { "Manchester City vs Arsenal" }, api.NextTeamEvents(133604).Select(e => e.strEvent));
      string badge = api.LookupLeague(4328).strBadge;
      // The stand rewrites image links to its own address, so the badge can be fetched locally.
      Assert.StartsWith("http://127.0.0.1:", badge);
      // 0x89 is the first byte of the PNG signature.
      Assert.Equal(0x89, new WebClient().DownloadData(badge)[0]);
    }
  }
}
