/*
 * Builds folders of empty recordings whose names take different shapes, then drives the calendar
 * (87357), the importer (87359) and the local events window (87358) through the Stand fixture. The
 * checks cover both the printed screens and what SportsDatabase holds afterwards. Rows are chosen
 * with Place, because Directory.GetFiles gives the files in no fixed order. Reusing a data folder
 * carries imported files and watched marks into the next run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MySportsPlugin;
using Xunit;
using static MySports.Tests.Stand;

namespace MySports.Tests
{
  /// <summary>
  /// The calendar, the importer and the local events, run through the host on recordings that the
  /// tests make.
  /// </summary>
  public class LocalFilesTests : IClassFixture<Stand>
  {
    /// <summary>
    /// Four name shapes: dotted with a full date, spaced with league and team abbreviations and a
    /// spaced date, one with only a year that fits several games, and one that fits none.
    /// </summary>
    private const string Dated = "English.Premier.League.2015-03-14.Arsenal.vs.Chelsea.720p.HDTV.x264.mkv";
    private const string Short = "NBA 2016 03 05 LAL vs BOS 720p.mkv";
    private const string Several = "English Premier League 2015 Arsenal vs Chelsea.mkv";
    private const string None = "Random Show 2016 Something.mkv";
    private readonly Stand stand;

    public LocalFilesTests(Stand stand)
    {
      this.stand = stand;
    }

    /// <summary>
    /// A folder of recordings, and each name's place in the importer's list.
    /// </summary>
    private static string Recordings(params string[] names)
    {
      string folder = Path.Combine(NewFolder(), "rec");
      Directory.CreateDirectory(folder);
      // notes.txt is added to every folder, and the test expects it never to be listed, which
      // checks that only .mkv files are taken.
      foreach (string name in names.Concat(new[] { "notes.txt" })) File.WriteAllText(Path.Combine(folder, name), "");
      return folder;
    }

    private static string Place(string folder, string name)
    {
      // IndexOf gives -1 for a name that is absent, so the result is then "0"; otherwise it is the
      // 1-based row, for example "2" when the name is the second .mkv file returned.
      return (Directory.GetFiles(folder, "*.mkv").Select(Path.GetFileName).ToList().IndexOf(name) + 1).ToString();
    }

    [Fact]
    public void CalendarListsTheEventsOfTheChosenDay()
    {
      DateTime now = DateTime.Now;
      // Sets year 2015, month value 2 and day 14, which give 14 March 2015, then narrows the day's
      // games with filter dialogs; the last spin fails because the month values run 0 to 11.
      string output = stand.Run(NewFolder(), "open 87357", "spin 16 2015", "spin 15 2", "click 50 14", "click 30", "3", "click 30", "2", "click 31", "2",
        "click 30", "1", "click 31", "click 17 2", "back", "spin 15 12");
      string[] screens = Screens(output);
      // On opening, the calendar shows today's month: row n of the day list is day n, today's row
      // carries the record button image, and the month spin shows now.Month - 1 beside the month's
      // abbreviation.
      Assert.Contains("[50] " + now.Day + ". " + now.Day + " |  |  {tvguide_record_button.png}", screens[2]);
      Assert.Contains("[16] spin " + now.Year + "\n[15] spin " + (now.Month - 1) + " " + DateTimeFormatInfo.InvariantInfo.GetAbbreviatedMonthName(now.Month), screens[2]);
      Assert.Contains("#MySports.Calendar.Month = " + now.ToString("MMMM"), screens[2]);
      Assert.Contains("[17] 1.* English Premier League | Arsenal vs Chelsea |  {Soccer.png}\n[17] 2. English Premier League | Liverpool vs Manchester City", screens[5]);
      Assert.Contains("#MySports.Calendar.Date = " + new DateTime(2015, 3, 14).ToLongDateString(), screens[5]);
      Assert.Contains("[17] list: no items", screens[6]);
      Assert.Contains("#MySports.Calendar.Sports = Motorsport", screens[6]);
      Assert.Contains("[17] 2. English Premier League | Liverpool vs Manchester City", screens[8]);
      Assert.Contains("#MySports.Calendar.Leagues = English Premier League", screens[8]);
      // Asking for a league filter while no sport is chosen gives this error dialog.
      Assert.Contains("-- ok: Error: Select sports first!", output);
      Assert.Contains("#MySports.EventDetails.Name = Liverpool vs Manchester City", screens[11]);
      Assert.Contains("> spin 15 12\nspin: no value 12", output);
    }

    [Fact]
    public void ImporterMatchesStoresSkipsAndRemoves()
    {
      string rec = Recordings(Dated, Short, Several, None);
      string data = NewFolder();
      // The folder is added twice, and the four recordings must still fill at most four rows.
      // Several and None are then matched by hand, Short is skipped and Dated removed through the
      // menu, and finally click 73 with answer 1 drops the folder.
      string output = stand.Run(data, new[] { "open 87359" }.Concat(AddFolder(rec)).Concat(AddFolder(rec)).Concat(new[] {
        "click 71 " + Place(rec, Several), "2", "click 71 " + Place(rec, None), "1", "1", "2", "2",
        "select 71 " + Place(rec, Short), "menu", "1", "select 71 " + Place(rec, Dated), "menu", "2", "open 87359", "click 73", "1" }).ToArray());
      string[] screens = Screens(output);
      string imported = screens[3];
      Assert.Contains(Short + " | NBA|2016-03-05|Los Angeles Lakers vs Boston Celtics |", imported);
      Assert.Contains(Dated + " | English Premier League|2015-03-14|Arsenal vs Chelsea |", imported);
      Assert.Contains(Several + " | Select possible matches |", imported);
      Assert.Contains(None + " | No matches |", imported);
      Assert.DoesNotContain("notes.txt", imported);
      Assert.Contains("  2. Chelsea vs Arsenal", output);
      Assert.Contains("  2. Manchester City vs Arsenal | 2016-05-08", output);
      Assert.DoesNotContain("[71] 5.", screens[4]);
      // None, matched by hand, shows the chosen league, season 1516, date and game.
      Assert.Contains(None + " | English Premier League|1516 | 2016-05-08 | Manchester City vs Arsenal |", screens[6]);
      Assert.Contains("#MySports.Importer.Name = " + Short, screens[7]);
      Assert.Contains("#MySports.Fanart = " + data + "/Thumbs/Sports/fanart_4387_", screens[7]);
      Assert.Contains(Several + " | English Premier League|2015-09-19|Chelsea vs Arsenal |", screens[screens.Length - 2]);
      Assert.Contains("[71] list: no items", Screen(output));

      // After the folder is dropped, the database still keeps the hand matches (441700 and 441701)
      // and the skip, but not the removed Dated file.
      var files = Database(data).GetAllFiles().ToDictionary(f => f.FileName);
      Assert.Equal("441700", files[Several].idEvent);
      Assert.Equal("441701", files[None].idEvent);
      Assert.True(files[Short].Skipped);
      Assert.False(files.ContainsKey(Dated));
      Assert.Empty(Database(data).GetFolders());
    }

    [Fact]
    public void LocalEventsPlayAndMarkWatched()
    {
      string rec = Recordings(Dated, Short, None);
      string data = NewFolder();
      stand.Run(data, new[] { "open 87359" }.Concat(AddFolder(rec)).Concat(new[] { "select 71 " + Place(rec, None), "menu", "1" }).ToArray());
      // With None skipped, the local list holds only Dated and Short in GetFiles order, and dated
      // is Dated's row there.
      string dated = Directory.GetFiles(rec, "*.mkv").Select(Path.GetFileName).Where(n => n != None).ToList().IndexOf(Dated) == 0 ? "1" : "2";
      string other = dated == "1" ? "2" : "1";
      // Dated plays to its end and Short is stopped partway, so only Dated is marked watched; the
      // menu then leads to window 87356 and, after back, to the importer.
      string output = stand.Run(data, "open 87358", "select 61 " + dated, "click 61 " + dated, "end", "click 61 " + other, "stop", "back", "open 87358",
        "menu", "2", "back", "menu", "3");
      string[] screens = Screens(output);
      Assert.DoesNotContain("Something", screens[2]);
      Assert.Contains("#MySports.LocalEvent.FileName = " + Dated, screens[3]);
      Assert.Contains("#MySports.Fanart = " + data + "/Thumbs/Sports/fanart_4328_", screens[3]);
      Assert.Contains("player: playing " + Path.Combine(rec, Dated) + "\nplayer: full screen", output);
      Assert.Contains("#Play.Current.Title = Arsenal vs Chelsea", screens[4]);
      Assert.DoesNotContain("#Play.Current", screens[5]);
      Assert.DoesNotContain("#Play.Current", screens[7]);
      Assert.Contains(" Arsenal vs Chelsea |  |  {Logos\\Watched.png} (watched)", screens[9]);
      Assert.Contains(" Los Angeles Lakers vs Boston Celtics |  |  {Logos\\Watched_no.png}\n", screens[9]);
      Assert.DoesNotContain("[61] 3.", screens[9]);
      Assert.StartsWith("87356", screens[10]);
      Assert.StartsWith("== window 87359", Screen(output));
      var files = Database(data).GetAllFiles().ToDictionary(f => f.FileName);
      Assert.False(files[Short].Watched);
      Assert.True(files[None].Skipped);

      string first = Directory.GetFiles(rec, "*.mkv").Select(Path.GetFileName).First(n => n != None);
      // A new data folder: the local list starts empty, and the recording that is playing is
      // removed in the importer before it ends, yet its end is still reported and no Select Sport
      // prompt appears.
      output = stand.Run(NewFolder(), new[] { "open 87358", "open 87359" }.Concat(AddFolder(rec)).Concat(new[] { "click 71 " + Place(rec, Dated), "back",
        "open 87358", "click 61 1", "open 87359", "select 71 " + Place(rec, first), "menu", "2", "open 87358", "end" }).ToArray());
      Assert.Contains("[61] list: no items", Screens(output)[2]);
      Assert.DoesNotContain("Select Sport", output);
      Assert.Contains("player: ended " + Path.Combine(rec, first), output);

      data = NewFolder();
      SportsDatabase db = Database(data);
      // The database is set up and given a folder that is not on disk, so the plugin logs a
      // DirectoryNotFoundException when it starts.
      db.InitDB();
      db.AddFolder(Path.Combine(data, "gone"));
      Assert.Contains("Log.Error: System.IO.DirectoryNotFoundException", stand.Run(data));
    }
  }
}
