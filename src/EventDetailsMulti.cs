/*
 * Shows one multi-competitor event on a MediaPortal window whose layout comes from a skin XML. The
 * event is read from the static EventDetails.Event, so it must be set before the window opens.
 * OnPageLoad clears every skin property first. It then fills the description, the thumb, the map
 * or results, the fanart and the text properties. OnPageDestroy clears them and the fanart again.
 * Racing results arrive as one tab-separated text, which LoadResults turns into list items whose
 * tag holds a short driver name. OnClicked searches for that name to open the player window.
 */
using MediaPortal.GUI.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using MPAction = MediaPortal.GUI.Library.Action;

namespace MySportsPlugin
{
  public class EventDetailsMulti : EventDetails
  {
    /// <summary>
    /// Control IDs 81 to 86 bind these fields to controls with the same IDs in the skin XML.
    /// OnClicked switches on the raw IDs 84, 85 and 86, so the skin and the switch must change
    /// together.
    /// </summary>
    [SkinControlAttribute(81)]
    protected GUIImage EventMap = null;
    [SkinControlAttribute(82)]
    protected GUIImage EventThumb = null;
    [SkinControlAttribute(83)]
    protected GUITextScrollUpControl EventDescription = null;
    [SkinControlAttribute(84)]
    protected GUIListControl EventResults = null;

    [SkinControlAttribute(85)]
    protected GUIButtonControl EnableResults = null;
    [SkinControlAttribute(86)]
    protected GUIButtonControl EnableMap = null;

    /// <summary>
    /// One client shared by every instance of this window, kept apart from the one EventDetailsTwo
    /// holds.
    /// </summary>
    public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
    /// <summary>
    /// Season text for the skin; ConvertSeason does the mapping.
    /// </summary>
    public string PrettySeason
    {
      get
      {
        return this.ConvertSeason(this.Event.strSeason);
      }
    }

    /// <summary>
    /// Reads the static event held by EventDetails. Every member here uses it without a null check,
    /// so it must be assigned before this window is activated.
    /// </summary>
    public SportsDBAPI.Event Event
    {
      get
      {
        return EventDetails.Event;
      }
    }

    /// <summary>
    /// Set only by the one-argument constructor.
    /// </summary>
    public string EventId = string.Empty;

    public EventDetailsMulti() { }

    public EventDetailsMulti(string _eventId)
    {
      this.EventId = _eventId;
    }

    public override int GetID
    {
      get
      {
        // Window ID by which GUIWindowManager finds and activates this page; it must differ from
        // 87356 and from the player window's 87353.
        return 87360;
      }
    }

    public override string GetModuleName()
    {
      return "MySports Event Details";
    }

    public override bool Init()
    {
      // The layout is looked up in the current skin's folder, so each skin has to ship this file;
      // Init reports whatever Load returns.
      return Load(GUIGraphicsContext.Skin + @"\MySports.EventDetails.Multi.xml");
    }

    public override void DeInit()
    {
      base.DeInit();
    }

    protected override void OnPageLoad()
    {
      // Clearing first keeps the previous event's values out of properties this event leaves
      // unset, such as Map when there is no map.
      ClearSkinProperties();

      // Get the event description
      if (!string.IsNullOrEmpty(this.Event.strDescriptionEN))
      {
        EventDescription.Label = this.Event.strDescriptionEN;
      }

      // The event's own thumb wins. Otherwise the thumb of the sport whose name matches exactly is
      // used, at the cost of one AllSports call.
      if (!string.IsNullOrEmpty(this.Event.strThumb))
      {
        this.EventThumb.FileName = MySportsPlugin.GetLocalImage(this.Event.strThumb);
      }
      else
      {
        List<SportsDBAPI.Sport> sports = api.AllSports();
        // If no sport name matches, there is no thumb.
        string sportFile = sports.Where(s => s.strSport == Event.strSport).Select(s => s.strSportThumb).FirstOrDefault();
        this.EventThumb.FileName = !string.IsNullOrEmpty(sportFile) ? MySportsPlugin.GetLocalImage(sportFile) : "";
      }

      // Only Racing fills the map and the results; MultiTeamGeneral and any other type show
      // neither.
      switch (EventDetails.CurrentType)
      {
        case EventDetails.EventType.Racing:
          if (!string.IsNullOrEmpty(this.Event.strMap))
          {
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Map", MySportsPlugin.GetLocalImage(this.Event.strMap));
          }

          // Results take priority over the map: when both exist, the map set just above is cleared
          // again, so the page opens on the results.
          if (!string.IsNullOrEmpty(this.Event.strResult))
          {
            this.LoadResults(this.Event.strResult);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Result", this.Event.strResult);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Map", "");
          }
          break;
        case EventDetails.EventType.MultiTeamGeneral:
          break;
      }

      // Set the background Image
      if (!string.IsNullOrEmpty(Event.strFanart))
      {
        // Fanart is set only when present; with none, the background stays as it was until
        // OnPageDestroy resets it.
        MySportsPlugin.SetFanart(Event.strFanart);
      }

      // Runs after ClearSkinProperties, so the values set here are the ones that remain.
      this.SetSkinProperties();

      base.OnPageLoad();
    }

    private void LoadResults(string raw)
    {
      // Clearing first matters because the results button calls this again; without it, each press
      // would append a second copy of every row.
      this.EventResults.Clear();

      // The teams of the event's league supply the badge shown beside each row. If the lookup
      // returns null, no rows are added at all.
      List<SportsDBAPI.Team> teams = api.LookupAllTeams(Convert.ToInt32(Event.idLeague));

      if (teams != null && EventDetails.CurrentType == EventDetails.EventType.Racing)
      {
        try
        {
          // Both "\r" and "\n" count as separators and empty entries are dropped, so "\r\n" line
          // ends yield no blank rows.
          string[] parts = raw.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
          foreach (string item in parts)
          {
            // Blank cells are kept, so an empty column shifts neither the field count nor the
            // indices. A row that is too short throws, and the catch logs it and stops at that
            // row, keeping the rows added so far.
            string[] data = item.Split(new string[] { "\t" }, StringSplitOptions.None);
            // A row with exactly six fields reads driver, team and Label2 from columns 1, 2 and 4.
            // Any other count reads them one column later, from 2, 3 and 5. Column 0 always goes
            // to Label3.
            int type = data.Count();
            GUIListItem result = new GUIListItem();
            // Team names must match exactly; a row with no match gets no badge.
            SportsDBAPI.Team team = teams.FirstOrDefault(t => t.strTeam == ((type == 6) ? data[2] : data[3]));
            result.Label = this.GetDriver((type == 6) ? data[1] : data[2]);
            result.Label3 = data[0];
            result.Label2 = (type == 6) ? data[4] : data[5];
            result.PinImage = team != null ? (!string.IsNullOrEmpty(team.strTeamBadge) ? MySportsPlugin.GetLocalImage(team.strTeamBadge) : "") : "";
            // The shortened driver name becomes the tag that OnClicked passes to the player
            // search.
            result.AlbumInfoTag = result.Label;
            this.EventResults.Add(result);
          }
        }
        catch (Exception e)
        {
          Log.Error("[MySports] Error parsing results, EventId={0}", Event.idEvent);
          Log.Error(e);
        }
      }
    }

    /// <summary>
    /// Returns last 2 names from array
    /// </summary>
    private string GetDriver(string raw)
    {
      // The suffix variants with a dot are removed before those without, so " Jr." loses its dot
      // too. For example, "Anna Maria Lopez Jr." becomes "Anna Maria Lopez" and then "Maria
      // Lopez".
      string realRaw = raw.Replace(" jr.", "").Replace(" Jr.", "").Replace(" jr", "").Replace(" Jr", "");
      string[] parts = realRaw.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      // For a single word, startIndex is 0 and the word is returned. An empty name gives no parts
      // and returns an empty string.
      int startIndex = Math.Max(parts.Count() - 2, 0);
      return String.Join(" ", parts, startIndex, parts.Count() - startIndex);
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
      switch (controlId)
      {
        // The results and map buttons toggle each other. Each sets its own property and blanks the
        // other, and does nothing when its data is missing.
        case 85:
          //Results
          if (!string.IsNullOrEmpty(this.Event.strResult))
          {
            this.LoadResults(this.Event.strResult);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Result", this.Event.strResult);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Map", "");
          }
          break;
        case 86:
          //Map
          if (!string.IsNullOrEmpty(this.Event.strMap))
          {
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Map", MySportsPlugin.GetLocalImage(this.Event.strMap));
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Result", "");
          }
          break;
        case 84:
          //Show driver profile if available
          if (actionType == MPAction.ActionType.ACTION_SELECT_ITEM)
          {
            string driver = EventResults.SelectedListItem.AlbumInfoTag as string;

            //Load selected player
            List<SportsDBAPI.Player> players = api.SearchPlayersByName(driver);

            if (players != null && players.Count == 1)
            {
              // The level name and the PlayerDetails fields are set before ActivateWindow is
              // called.
              MySportsPlugin.LevelName = "PlayerDetails";

              PlayerDetails playerDetails = (PlayerDetails)GUIWindowManager.GetWindow(87353);
              SportsDBAPI.Player player = players.FirstOrDefault();

              if (player != null)
              {
                playerDetails.Id = player.idPlayer;
                playerDetails.player = player;
                GUIWindowManager.ActivateWindow(87353);
              }
            }
          }
          break;
      }

      // Base handling runs for every control, after the cases above.
      base.OnClicked(controlId, control, actionType);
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
    /// Same season formatting as in EventDetailsTwo. For example, "1415" gives "2014-2015" and
    /// "9900" gives "1999-2000"; codes that are not consecutive, and years such as "2021", are
    /// returned as they are.
    /// </summary>
    private string ConvertSeason(string season)
    {
      // Two two-digit halves need at least four characters; null and shorter strings pass through.
      if (season == null || season.Length < 4)
      {
        return season;
      }

      string firstYear = season.Substring(0, 2);
      string secondYear = season.Substring(2, 2);

      // Prefixes 19 and 20 are tested first, so a plain year returns before any conversion. With
      // other prefixes, a non-numeric half makes Convert.ToInt32 throw. A longer code such as
      // "14-15" splits into "14" and "-1", fails the match and comes back unchanged.
      if (firstYear != "19" && firstYear != "20" && Convert.ToInt32(secondYear) == (Convert.ToInt32(firstYear) + 1) % 100)
      {
        // Without this case, "9900" would fall to the below-50 branch and read "2099-2000".
        if (firstYear == "99")
        {
          return "1999-2000";
        }
        // The century follows the second year: "4950" gives "1949-1950", because 50 is not below
        // 50.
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
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Country", this.Event.strCountry);
      // dateEvent must be exactly yyyy-MM-dd or ParseExact throws. The date is then shown in the
      // current culture's short format; for example, "2015-03-08" appears as that culture writes 8
      // March 2015.
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Date", (!string.IsNullOrEmpty(this.Event.dateEvent) ? DateTime.ParseExact(this.Event.dateEvent, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToShortDateString() : ""));
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Time", this.Event.strTime);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Season", this.PrettySeason);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.TVStation", this.Event.strTVStation);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Sport", this.Event.strSport);
      GUIPropertyManager.SetProperty("#MySports.EventDetails.League", this.Event.strLeague);
    }

    /// <summary>
    /// Also blanks HomeTeam, AwayTeam and both scores, which this page never sets, so nothing a
    /// two-team page left in them stays visible.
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
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Result", "");
      GUIPropertyManager.SetProperty("#MySports.EventDetails.Map", "");
    }
  }
}
