/*
 * Shows an event between two teams: the description, team badges, score and text properties, and
 * for football two lists of goals and cards. Selecting an item in those lists opens a player's
 * profile. The event comes from the static EventDetails.Event, and OnPageLoad clears all skin
 * properties before filling them. LoadEvents splits each side's semicolon-separated goal and card
 * strings into list items whose tag carries a player name. OnClicked searches for that name and
 * activates the PlayerDetails window when exactly one player matches. OnPageDestroy clears the
 * properties and the fanart.
 */
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MPAction = MediaPortal.GUI.Library.Action;

namespace MySportsPlugin
{
  public class EventDetailsTwo : EventDetails
  {
    /// <summary>
    /// IDs 52 to 58 tie these fields to skin controls. OnClicked relies on 54 being the home list
    /// and 55 the away list.
    /// </summary>
    [SkinControlAttribute(52)]
    protected GUIImage HomeThumb = null;
    [SkinControlAttribute(53)]
    protected GUIImage AwayThumb = null;
    [SkinControlAttribute(54)]
    protected GUIListControl HomeEvents = null;
    [SkinControlAttribute(55)]
    protected GUIListControl AwayEvents = null;
    [SkinControlAttribute(58)]
    protected GUITextScrollUpControl EventDescription = null;

    /// <summary>
    /// One client shared by all instances of this window.
    /// </summary>
    public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
    public string PrettySeason
    {
      get
      {
        return this.ConvertSeason(this.Event.strSeason);
      }
    }

    /// <summary>
    /// Reads the static event on EventDetails. Nothing here checks it for null, so it must be set
    /// before the window loads.
    /// </summary>
    public SportsDBAPI.Event Event
    {
      get
      {
        return EventDetails.Event;
      }
    }

    public string EventId = string.Empty;

    public EventDetailsTwo() { }

    public EventDetailsTwo(string _eventId)
    {
      this.EventId = _eventId;
    }

    public override int GetID
    {
      get
      {
        // Window ID used by GUIWindowManager; the player profile page is reached through ID 87353.
        return 87356;
      }
    }

    public override string GetModuleName()
    {
      return "MySports Event Details";
    }

    public override bool Init()
    {
      // Loads the two-team layout from the current skin's folder.
      return Load(GUIGraphicsContext.Skin + @"\MySports.EventDetails.Two.xml");
    }

    public override void DeInit()
    {
      base.DeInit();
    }

    protected override void OnPageLoad()
    {
      // Blanks every property first, so an event that lacks, say, a TV station does not show the
      // previous event's station.
      ClearSkinProperties();

      // Get the event description
      if (!string.IsNullOrEmpty(this.Event.strDescriptionEN))
      {
        EventDescription.Label = this.Event.strDescriptionEN;
      }
      else
      {
        // Resetting the label on an empty description keeps the previous event's text from staying
        // on screen.
        EventDescription.Label = "";
      }

      // The badges of an earlier event go first, for an event without a home team.
      HomeThumb.FileName = AwayThumb.FileName = "";

      // Only Football and TwoTeamGeneral get badges and list content, and only when a home team ID
      // is present. Other types keep the blank thumbs set above.
      switch (EventDetails.CurrentType)
      {
        case EventDetails.EventType.Football:
        case EventDetails.EventType.TwoTeamGeneral:
          {
            if (!string.IsNullOrEmpty(this.Event.idHomeTeam))
            {
              this.LoadEvents();

              // Each side's badge needs its own LookupTeam call. An empty badge falls back to the
              // skin image DefaultGenreBig.png.
              string homeTeamImage = api.LookupTeam(Convert.ToInt32(this.Event.idHomeTeam)).strTeamBadge;
              string awayTeamImage = api.LookupTeam(Convert.ToInt32(this.Event.idAwayTeam)).strTeamBadge;

              // Load teams Logo if available
              HomeThumb.FileName = string.IsNullOrEmpty(homeTeamImage) ? @"DefaultGenreBig.png" : MySportsPlugin.GetLocalImage(homeTeamImage);
              AwayThumb.FileName = string.IsNullOrEmpty(awayTeamImage) ? @"DefaultGenreBig.png" : MySportsPlugin.GetLocalImage(awayTeamImage);
            }
          }
          break;
      }

      // Set the background Image
      if (!string.IsNullOrEmpty(Event.strFanart))
      {
        MySportsPlugin.SetFanart(Event.strFanart);
      }

      this.SetSkinProperties();

      base.OnPageLoad();
    }

    private void LoadEvents()
    {
      // Both lists are cleared even for TwoTeamGeneral, which adds nothing afterwards, so a
      // previous football event's items never remain.
      this.HomeEvents.Clear();
      this.AwayEvents.Clear();

      try
      {
        // Only the home goal string decides; a null card or away string counts as empty.
        if (EventDetails.CurrentType == EventDetails.EventType.Football && this.Event.strHomeGoalDetails != null)
        {
          // RemoveEmptyEntries drops blanks, so a trailing ";" or a ";;" adds no empty item. Each
          // remaining entry becomes one list item whose Label is the raw text.
          List<string> homeEvents = Event.strHomeGoalDetails.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
          List<string> yellowEvents = (Event.strHomeYellowCards ?? "").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
          List<string> redEvents = (Event.strHomeRedCards ?? "").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();

          List<string> awayEvents = (Event.strAwayGoalDetails ?? "").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
          List<string> awayYellowEvents = (Event.strAwayYellowCards ?? "").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
          List<string> awayRedEvents = (Event.strAwayRedCards ?? "").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();

          // Home Team
          foreach (string item in homeEvents)
          {
            // Within each list, goals come first, then yellow cards, then red cards, following the
            // order of these loops rather than match time.
            GUIListItem match = new GUIListItem();
            match.Label = item;
            match.PinImage = "MySports\\Goal.png";
            // The text after the last colon is kept as the player name, e.g. "45':penalty Smith"
            // gives "Smith"; the markers go only as whole words. It is looked up by name when the
            // item is selected.
            match.AlbumInfoTag = Regex.Replace(item.Split(new char[] { ':' }).LastOrDefault(), @"\b(penalty|own)\b", "").Trim();
            this.HomeEvents.Add(match);
          }

          foreach (string item in yellowEvents)
          {
            GUIListItem match = new GUIListItem();
            match.Label = item;
            match.PinImage = "MySports\\YellowCard.png";
            // The card text after the last colon, trimmed, is the player name; for example, "67':
            // Jones" gives "Jones". An entry with no colon is used whole.
            match.AlbumInfoTag = item.Split(new char[] { ':' }).LastOrDefault().Trim();
            this.HomeEvents.Add(match);
          }

          foreach (string item in redEvents)
          {
            GUIListItem match = new GUIListItem();
            match.Label = item;
            match.PinImage = "MySports\\RedCard.png";
            match.AlbumInfoTag = item.Split(new char[] { ':' }).LastOrDefault().Trim();
            this.HomeEvents.Add(match);
          }

          // Away Team
          foreach (string item in awayEvents)
          {
            GUIListItem match = new GUIListItem();
            match.Label = item;
            match.PinImage = "MySports\\Goal.png";
            // Uses the same name extraction as the home goals, so penalty and own-goal markers do
            // not reach the player search.
            match.AlbumInfoTag = Regex.Replace(item.Split(new char[] { ':' }).LastOrDefault(), @"\b(penalty|own)\b", "").Trim();
            this.AwayEvents.Add(match);
          }

          foreach (string item in awayYellowEvents)
          {
            GUIListItem match = new GUIListItem();
            match.Label = item;
            match.PinImage = "MySports\\YellowCard.png";
            match.AlbumInfoTag = item.Split(new char[] { ':' }).LastOrDefault().Trim();
            this.AwayEvents.Add(match);
          }

          foreach (string item in awayRedEvents)
          {
            GUIListItem match = new GUIListItem();
            match.Label = item;
            match.PinImage = "MySports\\RedCard.png";
            match.AlbumInfoTag = item.Split(new char[] { ':' }).LastOrDefault().Trim();
            this.AwayEvents.Add(match);
          }
        }
      }
      catch (Exception e)
      {
        // Any failure is logged and stops the filling; items added before it stay in the lists.
        Log.Error("[MySports] Error loading match events");
        Log.Error(e);
      }
    }

    protected override void OnPageDestroy(int new_windowId)
    {
      // Leaves no event text or fanart behind for the next window.
      this.ClearSkinProperties();

      MySportsPlugin.SetFanart("");

      base.OnPageDestroy(new_windowId);
    }

    protected override void OnClicked(int controlId, GUIControl control, MPAction.ActionType actionType)
    {
      // Only an item select acts; any other action on any control does nothing here.
      if (actionType == MPAction.ActionType.ACTION_SELECT_ITEM)
      {
        //Load Player Profile if a player is selected from either List
        string player = string.Empty;

        // Controls other than 54 and 55 leave player empty, and that empty name is still passed to
        // the search.
        switch (controlId)
        {
          case 54:
            player = this.HomeEvents.SelectedListItem.AlbumInfoTag as string;
            break;
          case 55:
            player = this.AwayEvents.SelectedListItem.AlbumInfoTag as string;
            break;
        }

        //Load selected player
        List<SportsDBAPI.Player> players = api.SearchPlayersByName(player);

        // Exactly one match is required; no match or several matches leave this page open.
        if (players != null && players.Count == 1)
        {
          MySportsPlugin.LevelName = "PlayerDetails";

          // The player window is fetched by ID and given the player and its ID before
          // ActivateWindow shows it.
          PlayerDetails playerDetails = (PlayerDetails)GUIWindowManager.GetWindow(87353);
          SportsDBAPI.Player selectedPlayer = players.FirstOrDefault();

          if (selectedPlayer != null)
          {
            playerDetails.Id = selectedPlayer.idPlayer;
            playerDetails.player = selectedPlayer;
            GUIWindowManager.ActivateWindow(87353);
          }
        }
      }

      // The base EventDetails would search the same lists again and open the player page twice.
    }

    public override void OnAction(MediaPortal.GUI.Library.Action action)
    {
      base.OnAction(action);
    }

    protected override void OnPreviousWindow()
    {
      base.OnPreviousWindow();
    }

    protected override void OnShowContextMenu()
    {
      base.OnShowContextMenu();
    }

    /// <summary>
    /// Turns a season code such as "1415" into "2014-2015", and "9899" into "1998-1999". The
    /// century is 20 when the second year is below 50, otherwise 19. Strings shorter than 4, or
    /// whose two halves are not consecutive years, or that read as a year such as "2021", come
    /// back unchanged; a non-numeric prefix throws.
    /// </summary>
    private string ConvertSeason(string season)
    {
      if (season == null || season.Length < 4)
      {
        return season;
      }

      string firstYear = season.Substring(0, 2);
      string secondYear = season.Substring(2, 2);

      // "9900" passes this test too, as 0 follows 99 across the century, and gives "1999-2000".
      if (firstYear != "19" && firstYear != "20" && Convert.ToInt32(secondYear) == (Convert.ToInt32(firstYear) + 1) % 100)
      {
        // Needed because "9900" would otherwise take the below-50 branch and come out as
        // "2099-2000".
        if (firstYear == "99")
        {
          return "1999-2000";
        }
        // Boundary example: "4950" fails the below-50 test and gives "1949-1950", while "4849"
        // gives "1948-1949".
        if (Convert.ToInt32(secondYear) < 50)
        {
          return string.Format("20{0}-20{1}", firstYear, secondYear);
        }
        else
        {
          return string.Format("19{0}-19{1}", firstYear, secondYear);
        }
      }
      else
      {
        return season;
      }
    }

    private void SetSkinProperties()
    {
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Name", this.Event.strEvent);

      // Teams and scores are set only for the two-team types; for other types they keep the blanks
      // from ClearSkinProperties.
      if (EventDetails.CurrentType == EventDetails.EventType.Football || EventDetails.CurrentType == EventDetails.EventType.TwoTeamGeneral)
      {
        GUIPropertyManager.SetProperty("#MySports.EventDetails.HomeTeam", this.Event.strHomeTeam);
        GUIPropertyManager.SetProperty("#MySports.EventDetails.HomeScore", this.Event.intHomeScore);
        GUIPropertyManager.SetProperty("#MySports.EventDetails.AwayTeam", this.Event.strAwayTeam);
        GUIPropertyManager.SetProperty("#MySports.EventDetails.AwayScore", this.Event.intAwayScore);
      }

      GUIPropertyManager.SetProperty("#MySports.EventDetails.Country", this.Event.strCountry);
      // dateEvent must be exactly yyyy-MM-dd or ParseExact throws; the date is shown in the
      // current culture's short date format.
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Date", (!string.IsNullOrEmpty(this.Event.dateEvent) ? DateTime.ParseExact(this.Event.dateEvent, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToShortDateString() : ""));
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Time", this.Event.strTime);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Season", this.PrettySeason);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.TVStation", this.Event.strTVStation);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Sport", this.Event.strSport);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.League", this.Event.strLeague);
    }

    /// <summary>
    /// Resets the properties this page writes, so the next event or window starts from empty
    /// values.
    /// </summary>
    private void ClearSkinProperties()
    {
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Name", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.HomeTeam", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.HomeScore", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.AwayTeam", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.AwayScore", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Country", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Date", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Time", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Season", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.TVStation", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Sport", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.League", "");
    }
  }
}
