/*
 * Drives the MySports plugin through the Stand fixture with scripted commands (clicks, menu
 * answers, back) and checks the printed screens for sport browsing, the dashboard pages,
 * favourites, live scores and the sports dashboard. Most tests start from a fresh data folder from
 * NewFolder; a test that reuses one relies on what earlier runs stored there. Changed gives a
 * stand over altered SportsDB data and is disposed by its using block. The indices read screens[k]
 * as the screen drawn after the k-th command that draws one; click 18 only opens the view choice,
 * so the answer after it draws.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static MySports.Tests.Stand;

namespace MySports.Tests
{
  /// <summary>
  /// The jobs of the MySports window and its pages, run through the host as a user runs them.
  /// </summary>
  public class BrowseTests : IClassFixture<Stand>
  {
    private readonly Stand stand;
    /// <summary>
    /// Reaches the English Premier League page in the dashboard view: click 18 opens the view
    /// choice, 1 picks Dashboard, then Soccer and its first league are clicked, so screens[4] is
    /// the league page, window 87354.
    /// </summary>
    private static readonly string[] Dashboard = { "click 18", "1", "click 50 1", "click 50 1" };

    public BrowseTests(Stand stand)
    {
      this.stand = stand;
    }

    [Fact]
    public void PluginLoadsWithTheSports()
    {
      // Thumbnails are fetched into Thumbs/Sports of the data folder on start, including
      // basketball.png for the third sport, which is not among the rows checked.
      string data = NewFolder();
      string output = stand.Run(data);
      Assert.Contains("home: MySports -> 87352", output);
      Assert.Contains("== window 87352\n[50] 1.* Soccer |  |  {" + data + "/Thumbs/Sports/soccer.png}\n[50] 2. Motorsport", output);
      Assert.True(File.Exists(Path.Combine(data, "Thumbs", "Sports", "basketball.png")));
    }

    [Fact]
    public void DirectoryViewStepsDownAndBack()
    {
      string data = NewFolder();
      // Four steps down (sport, league, team, player page 87353) and five backs; the fifth back
      // leaves the plugin for home window 0, which is why screens[10] starts with 0.
      string output = stand.Run(data, "click 50 1", "click 50 1", "click 50 2", "click 50 1", "back", "back", "back", "back", "back");
      string[] screens = Screens(output);
      Assert.Contains("[50] 1.* English Premier League | England |", screens[2]);
      Assert.Contains("[50] 1.* Arsenal | Emirates Stadium |", screens[3]);
      Assert.Contains("#MySports.Fanart = ", screens[3]);
      // A player without a thumbnail shows DefaultSportsman.png, while one with a thumbnail lists
      // both its image and its preview file under the data folder.
      Assert.Contains("[50] 2. Sam Price | Defender |  {DefaultSportsman.png}", screens[4]);
      Assert.Contains("[50] 1.* Luca Moretti | Midfielder |  {" + data + "/Thumbs/Sports/p34145003.png, " + data + "/Thumbs/Sports/preview_p34145003.png}", screens[4]);
      Assert.StartsWith("87353", screens[5]);
      Assert.Contains("#MySports.PlayerDetails.Name = Luca Moretti", screens[5]);
      Assert.Contains("[50] 1.* Luca Moretti | Midfielder", screens[6]);
      Assert.Contains("[50] 4. Manchester City", screens[7]);
      Assert.Contains("[50] 2. Scottish Premiership", screens[8]);
      Assert.Contains("[50] 3. Basketball", screens[9]);
      Assert.StartsWith("0\nhome: MySports", screens[10]);
    }

    [Fact]
    public void DirectoryViewStaysOnPlaceholdersAndListsTeamsWithoutBadges()
    {
      // Scottish Premiership shows only the No Items! row, and clicking that row redraws the same
      // list instead of stepping down, so a single back returns to the leagues; Red Bull Racing
      // has no badge, so its row ends without image braces.
      string[] screens = Screens(stand.Run(NewFolder(), "click 50 1", "click 50 2", "click 50 1", "back", "back", "click 50 2", "click 50 1"));
      Assert.Contains("[50] 1.* No Items! |  | \n", screens[4]);
      Assert.Contains("[50] 2. Scottish Premiership", screens[5]);
      Assert.Contains("[50] 3. Red Bull Racing | Milton Keynes | \n", screens[8]);
    }

    [Fact]
    public void DashboardViewOpensTheLeaguePage()
    {
      // An empty answer cancels the view choice and redraws the sports list; Dashboard then
      // chooses the view again and walks to the league page.
      string output = stand.Run(NewFolder(), new[] { "click 18", "" }.Concat(Dashboard).ToArray());
      Assert.Contains("-- cancelled\n== window 87352\n[50] 1.* Soccer", output);
      Assert.Contains("-- chose Dashboard\n== window 87352\n[50] 1.* Soccer", output);
      string screen = Screen(output);
      Assert.StartsWith("== window 87354", screen);
      Assert.Contains("#MySports.LeagueDetails.Name = English Premier League", screen);
    }

    [Fact]
    public void FavouritesAreKeptAddedRemovedAndCleared()
    {
      string data = NewFolder();
      // The same data folder is kept over three runs: the first adds league 4328 to the
      // favourites, the second finds it there and is offered Remove, and the third adds from the
      // sports list and then takes the menu's second entry, after which no sport is a favourite.
      stand.Run(data, "click 50 1", "menu", "1");
      Assert.Equal(new[] { "4328" }, Database(data).GetAllFavourites("Leagues"));
      string output = stand.Run(data, "click 50 1", "menu", "1");
      Assert.Contains("1. Remove from Favourite Leagues", output);
      Assert.Empty(Database(data).GetAllFavourites("Leagues"));
      stand.Run(data, "menu", "1", "menu", "2");
      Assert.Empty(Database(data).GetAllFavourites("Sports"));
    }

    [Fact]
    public void LeaguePageShowsResultsScheduleAndTable()
    {
      string data = NewFolder();
      // On the league page, 34 switches the list to coming events and 35 to the table; Chelsea
      // heads it with 1 played, 1 win, 2 for, 0 against, difference 2 and 3 points (3 × 1 win + 0
      // draws), so click 30 2 opens Arsenal on row two.
      string output = stand.Run(data, Dashboard.Concat(new[] { "click 34", "click 35", "click 30 2" }).ToArray());
      string[] screens = Screens(output);
      Assert.Contains("[30] 1.* Chelsea vs Arsenal | 2-0 |", screens[4]);
      Assert.Contains("[31] image " + data + "/Thumbs/Sports/badge_4328.png", screens[4]);
      Assert.Contains("[32] text The top division of English football.", screens[4]);
      Assert.Contains("#MySports.LeagueDetails.Country = England", screens[4]);
      Assert.Contains("[30] 1.* Manchester City vs Arsenal | 08/05/16 |", screens[5]);
      Assert.Contains("[30] 1.* Chelsea |      1     1     0     0     2     0     2     3 |", screens[6]);
      Assert.Contains("#MySports.TeamDetails.Name = Arsenal", screens[7]);
      string screen = Screen(stand.Run(data, Dashboard.Concat(new[] { "click 30 3" }).ToArray()));
      Assert.Contains("#MySports.EventDetails.Name = Arsenal vs Chelsea", screen);

      // The second soccer league has no table, so the list holds a placeholder whose click keeps
      // window 87354.
      screen = Screen(stand.Run(data, "click 18", "1", "click 50 1", "click 50 2", "click 35", "click 30 1"));
      Assert.StartsWith("== window 87354\n[30] 1.* No Table Available", screen);
    }

    [Fact]
    public void TablesTakeTheNewestSeasonOfAnyName()
    {
      string data = NewFolder();
      using (Stand ranges = Changed(data, d =>
      {
        // Season names become ranges; 2015-2016 is the newest and holds the Chelsea 2-0 win, so
        // both the league table and the team table must still show that game's standings.
        foreach (JToken e in d["events"]) e["strSeason"] = e["strSeason"].ToString() == "1516" ? "2015-2016" : "2014-2015";
      }))
      {
        string[] screens = Screens(ranges.Run(data, Dashboard.Concat(new[] { "click 35", "click 30 2", "click 45" }).ToArray()));
        Assert.Contains("[30] 1.* Chelsea |      1     1     0     0     2     0     2     3 |", screens[5]);
        Assert.Contains("[40] 2. Arsenal |      1     0     0     1     0     2    -2     0 |", screens[7]);
        // The same altered data seen from the first Arsenal player: 17 shows the team table, with
        // Chelsea first on 3 points.
        string screen = Screen(ranges.Run(data, "click 50 1", "click 50 1", "click 50 1", "click 50 1", "click 17"));
        Assert.Contains("[18] 1.* Chelsea | 3 |", screen);
      }
    }

    [Fact]
    public void TeamPageShowsItsEventsAndTable()
    {
      // Chelsea's page opens from row one of the table; 44 lists its coming games and 45 its
      // table, from which row two opens Arsenal, whose results list the 2014-2015 Arsenal vs
      // Chelsea second, behind the newer Chelsea vs Arsenal.
      string output = stand.Run(NewFolder(), Dashboard.Concat(new[] { "click 35", "click 30 1", "click 44", "click 45", "click 40 2", "click 43", "click 40 1" }).ToArray());
      string[] screens = Screens(output);
      Assert.Contains("[42] text Chelsea plays in the English Premier League.", screens[6]);
      Assert.Contains("#MySports.TeamDetails.Manager = Piet Vos", screens[6]);
      Assert.Contains("[40] 1.* Liverpool vs Chelsea | 11/05/16 |", screens[7]);
      Assert.Contains("[40] 2. Arsenal |      1     0     0     1     0     2    -2     0 |", screens[8]);
      Assert.Contains("#MySports.TeamDetails.Name = Arsenal", screens[9]);
      Assert.Contains("[40] 2. Arsenal vs Chelsea | 2-1 |", screens[10]);
      Assert.Contains("#MySports.EventDetails.Name = Chelsea vs Arsenal", screens[11]);
    }

    [Fact]
    public void PlayerPageLoadsInTheBackground()
    {
      string data = NewFolder();
      // Walks to the first Arsenal player; 16 lists coming games and 17 the team table, whose row
      // two opens Arsenal, and back returns to the results, whose row one is the newer Chelsea vs
      // Arsenal.
      string output = stand.Run(data, "click 50 1", "click 50 1", "click 50 1", "click 50 1", "click 16", "click 17", "click 18 2", "back", "click 18 1");
      string[] screens = Screens(output);
      Assert.Contains("[13] image " + data + "/Thumbs/Sports/p34145001.png", screens[5]);
      Assert.Contains("[18] 2. Arsenal vs Chelsea | 2 - 1 |", screens[5]);
      Assert.Contains("#MySports.PlayerDetails.Country = England", screens[5]);
      Assert.Contains("[18] 1.* Manchester City vs Arsenal | 08/05/16 |", screens[6]);
      Assert.Contains("[18] 1.* Chelsea | 3 |", screens[7]);
      Assert.Contains("#MySports.TeamDetails.Name = Arsenal", screens[8]);
      Assert.Contains("#MySports.EventDetails.Name = Chelsea vs Arsenal", screens[10]);

      // A Motorsport player has no results, so clicking the placeholder row and then 17 both leave
      // the screen on the player page 87353.
      screens = Screens(stand.Run(data, "click 50 2", "click 50 1", "click 50 1", "click 50 1", "click 18 1", "click 17"));
      Assert.Contains("[18] 1.* No recent results!", screens[5]);
      Assert.StartsWith("87353\n", screens[6]);
      Assert.StartsWith("87353\n", screens[7]);
    }

    [Fact]
    public void EventPageShowsGoalsCardsAndOpensAScorer()
    {
      string data = NewFolder();
      // Opens the third league result (Arsenal vs Chelsea, season 2014-2015), then row two of the
      // home list 54, the penalty scorer Tom Archer, then his first result.
      string output = stand.Run(data, Dashboard.Concat(new[] { "click 30 3", "click 54 2", "click 18 1" }).ToArray());
      string screen = Screens(output)[5];
      Assert.Contains("[52] image " + data + "/Thumbs/Sports/badge_133604.png\n[53] image " + data + "/Thumbs/Sports/badge_133610.png", screen);
      Assert.Contains("[54] 2. 67':penalty Tom Archer |  |  {Goal.png}\n[54] 3. 30':Ben Walsh |  |  {YellowCard.png}", screen);
      Assert.Contains("[55] 3. 88':Sam Price |  |  {RedCard.png}", screen);
      Assert.Contains("[58] text Arsenal beat Chelsea at home.", screen);
      Assert.Contains("#MySports.EventDetails.Season = 2014-2015", screen);
      screen = Screens(output)[6];
      Assert.Contains("#MySports.PlayerDetails.Name = Tom Archer", screen);
      Assert.Contains("[18] 2. Arsenal vs Chelsea", screen);
      // Tom Archer's results hold exactly two games.
      Assert.DoesNotContain("[18] 3.", screen);
      screen = Screen(output);
      // The Chelsea vs Arsenal event has no description, so text 58 is empty.
      Assert.Contains("[58] text \n", screen);
      Assert.Contains("#MySports.EventDetails.Name = Chelsea vs Arsenal", screen);

      // With strHomeYellowCards removed from the first event, the Ben Walsh card row is gone, so
      // list 54 ends after the goal and list 55 follows directly.
      using (Stand noCards = Changed(data, d => ((JObject)d["events"][0]).Remove("strHomeYellowCards")))
      {
        screen = Screen(noCards.Run(data, Dashboard.Concat(new[] { "click 30 3" }).ToArray()));
        Assert.Contains("[54] 2. 67':penalty Tom Archer |  |  {Goal.png}\n[55] 1.* 80':Luca Moretti", screen);
      }

      // Basketball is the third sport; the first event of its league shows the home score and the
      // away team.
      screen = Screen(stand.Run(data, "click 18", "1", "click 50 3", "click 50 1", "click 30 1"));
      Assert.Contains("#MySports.EventDetails.HomeScore = 112", screen);
      Assert.Contains("#MySports.EventDetails.AwayTeam = Boston Celtics", screen);
    }

    [Fact]
    public void RacingPageListsTheResultsAndTheMap()
    {
      string data = NewFolder();
      // The race is reached through the dashboard and shown in window 87360; 86 shows the circuit
      // map, 85 the result text, and row three of list 84 opens that driver's page. Result rows
      // give driver, time or gap, place and badge.
      string output = stand.Run(data, "click 18", "1", "click 50 2", "click 50 1", "click 30 1", "open 87360", "click 86", "click 85", "click 84 3");
      string[] screens = Screens(output);
      Assert.StartsWith("87360", screens[6]);
      Assert.Contains("[84] 1.* Lewis Carter | 1:48:15.565 | 1 {" + data + "/Thumbs/Sports/badge_135001.png}", screens[6]);
      Assert.Contains("[84] 3. Carlos Vega | +9.643 | 3 {" + data + "/Thumbs/Sports/badge_135002.png}", screens[6]);
      Assert.Contains("#MySports.EventDetails.Map = " + data + "/Thumbs/Sports/albert_park.png", screens[7]);
      Assert.Contains("#MySports.EventDetails.Result = 1\tLewis Carter", screens[8]);
      Assert.Contains("#MySports.PlayerDetails.Name = Carlos Vega", screens[9]);

      // Without the second sport and the thumbnail of events[8], the race is opened through the
      // calendar (year 2016, month value 2, day 20); the racing window then shows both images
      // empty but still lists the results.
      using (Stand noThumb = Changed(data, d =>
      {
        d["sports"][1].Remove();
        ((JObject)d["events"][8]).Remove("strThumb");
      }))
      {
        string screen = Screen(noThumb.Run(data, "open 87357", "spin 16 2016", "spin 15 2", "click 50 20", "click 17 1", "open 87360"));
        Assert.Contains("== window 87360\n[81] image \n[82] image \n", screen);
        Assert.Contains("[84] 1.* Lewis Carter", screen);
      }
    }

    [Fact]
    public void LiveScoresListTheMatchesOrSendBack()
    {
      string data = NewFolder();
      // click 19 lists the live matches with each side's badge and the goals the data marks live.
      string screen = Screen(stand.Run(data, "click 19"));
      Assert.Contains("[31] 1.* Liverpool | Chelsea | 2 : 1 {" + data + "/Thumbs/Sports/badge_133610.png, " + data + "/Thumbs/Sports/badge_133612.png}", screen);
      Assert.Contains("[31] 2. Manchester City | Arsenal | 0 : 0", screen);

      // An empty live list makes the service answer a null teams key; the plugin then notifies and
      // stays on the sports list.
      using (Stand noLive = Changed(data, d => d["live"] = new JArray()))
      {
        string output = noLive.Run(data, "click 19");
        Assert.Contains("-- notify: LiveScores: No Live Events!", output);
        Assert.StartsWith("== window 87352", Screen(output));
      }
    }

    [Fact]
    public void SportsDashboardOpensAndGoesBack()
    {
      // click 23 opens window 87351, and back returns to the plugin's sports list.
      string output = stand.Run(NewFolder(), "click 23", "back");
      Assert.Contains("> click 23\n== window 87351\n", output);
      Assert.StartsWith("== window 87352\n[50] 1.* Soccer", Screen(output));
    }
  }
}
