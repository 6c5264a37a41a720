/*
 * A MediaPortal window that browses a drill-down of Sports, Leagues, Teams and Players fetched
 * from the SportsDBAPI client, showing each level as thumbnails in a facade. Static fields hold
 * the current level name, the view and the selected league, team and player. Clicks and back
 * actions change LevelName and then call LoadFacade, which refills the facade on a
 * BackgroundWorker. Remote images are cached in the Sports thumbs folder by GetLocalImage, and
 * fanart is published as a skin property. Favourites per level are kept through SportsDatabase,
 * and choosing a player, or a league in dashboard view, opens a detail window after its fields are
 * set.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using MediaPortal.Configuration;
using MediaPortal.Database;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Profile;
using MediaPortal.Util;

using SportsDBAPI;

#endregion

namespace MySportsPlugin
{
  public class MySportsPlugin : GUIWindow, ISetupForm
  {

    /// <summary>
    /// Directory is the starting view. In Dashboard view a click on a league opens the league
    /// details window instead of listing its teams.
    /// </summary>
    public enum View
    {
      Dashboard = 0,
      Directory = 1
    }

    public SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
    public SportsDatabase db = new SportsDatabase();
    /// <summary>
    /// Holds "Sports", "Leagues", "Teams" or "Players", or a details name set before another window
    /// opens; LoadFacadeAsync fills the facade only for the first four. Being static, it survives
    /// leaving and re-entering the window.
    /// </summary>
    public static string LevelName = string.Empty;
    public static View CurrentView = View.Directory;
    public static string CurrentSportName = string.Empty;
    /// <summary>
    /// CurrentLeague and CurrentTeam must be set before LevelName becomes "Teams" or "Players",
    /// because LoadFacadeAsync reads their ids.
    /// </summary>
    public static League CurrentLeague = null;
    public static Team CurrentTeam = null;
    public static Player CurrentPlayer = null;
    /// <summary>
    /// Replaced by every LoadFacade call; OnClicked reads IsBusy, so a load must have started in
    /// OnPageLoad first.
    /// </summary>
    public static BackgroundWorker loader = null;

    /// <summary>
    /// The attribute numbers bind these fields to controls with those ids in the skin file loaded
    /// by Init.
    /// </summary>
    [SkinControlAttribute(50)]
    protected GUIThumbnailPanel Facade = null;

    [SkinControlAttribute(18)]
    protected GUIButtonControl ViewsButton = null;

    [SkinControlAttribute(19)]
    protected GUIButtonControl LiveScores = null;
    

    #region ISetupForm Implementation

    public string PluginName()
    {
      return "MySports";
    }

    public string Description()
    {
      return "View sport events inside MediaPortal";
    }

    public string Author()
    {
      return "Jordan Fields";
    }

    public void ShowPlugin()
    { }

    public bool CanEnable()
    {
      return true;
    }

    public int GetWindowId()
    {
      // Must match GetID; the other windows use 87351, 87353 and 87354.
      return 87352;
    }

    public bool DefaultEnabled()
    {
      return true;
    }

    public bool HasSetup()
    {
      return false;
    }

    /// <summary>
    /// Returning true gives the plugin a home-screen button labelled with PluginName and using the
    /// hover image.
    /// </summary>
    public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage)
    {
      strButtonText = PluginName();
      strButtonImage = String.Empty;
      strButtonImageFocus = String.Empty;
      strPictureImage = "hover_MySports.png";
      return true;
    }

    #endregion

    public override int GetID
    {
      get { return GetWindowId(); }
    }

    /// <summary>
    /// InitDB must create the tables before any favourites query, and the thumbs folder must exist
    /// before GetLocalImage writes downloads into it.
    /// </summary>
    public override bool Init()
    {
      LevelName = "Sports";

      // Initialize database
      db.InitDB();

      if (!Directory.Exists(Config.GetSubFolder(Config.Dir.Thumbs, "Sports")))
      {
        Directory.CreateDirectory(Config.GetSubFolder(Config.Dir.Thumbs, "Sports"));
      }

      return Load(GUIGraphicsContext.Skin + @"\MySports.xml");
    }

    /// <summary>
    /// A level left on an earlier visit is kept, so returning to the window resumes there.
    /// </summary>
    protected override void OnPageLoad()
    {
      if (string.IsNullOrEmpty(LevelName))
      {
        LevelName = "Sports";
      }

      LoadFacade();
      base.OnPageLoad();
    }

    protected override void OnPageDestroy(int newWindowId)
    {
      base.OnPageDestroy(newWindowId);
    }

    /// <summary>
    /// The wait cursor shown here is hidden in loader_RunWorkerCompleted, where an exception thrown
    /// by the load is logged instead of raised.
    /// </summary>
    private void LoadFacade()
    {
      GUIWaitCursor.Init(); GUIWaitCursor.Show();
      loader = new BackgroundWorker()
      {
        WorkerSupportsCancellation = true,
        WorkerReportsProgress = true
      };
      loader.DoWork += new DoWorkEventHandler(loader_DoWork);
      loader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loader_RunWorkerCompleted);
      loader.RunWorkerAsync();
      loader.Dispose();
    }
    
    void loader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      GUIWaitCursor.Hide(); GUIWaitCursor.Dispose();
      if (e.Error != null) Log.Error(e.Error);
    }

    void loader_DoWork(object sender, DoWorkEventArgs e)
    {
      // One load at a time: a newer load waits for the older one, then clears and fills the facade.
      lock (Facade) LoadFacadeAsync();
    }

    /// <summary>
    /// Runs on the worker thread. For each item, AlbumInfoTag holds the API object OnClicked
    /// navigates with, TVTag the id used for favourites, and MusicTag whether that id is among this
    /// level's favourites.
    /// </summary>
    private void LoadFacadeAsync()
    {
       
      Facade.Clear();
      List<string> favorites = db.GetAllFavourites(LevelName);

      switch (LevelName)
      {
        case "Sports":
          foreach (Sport aSport in api.AllSports())
          {
            SetFanart("");
            GUIListItem item = new GUIListItem();
            item.Label = aSport.strSport;
            item.IconImageBig = GetLocalImage(aSport.strSportThumb);
            item.AlbumInfoTag = aSport;
            item.MusicTag = favorites.Contains(aSport.strSport);
            // For sports the name itself serves as the favourite id.
            item.TVTag = aSport.strSport;
            Facade.Add(item);
          }
          break;

        case "Leagues":
          // "Football" is queried as "Soccer", so choosing Football lists soccer leagues; other
          // names pass through unchanged.
          List<League> leagues = api.SearchAllLeaguesBySport(CurrentSportName == "Football" ? "Soccer" : CurrentSportName);
          SetFanart("");
          // A null result shows one untagged "No Items!" entry, while an empty list leaves the
          // facade empty.
          if (leagues == null)
          {
            GUIListItem nolitem = new GUIListItem("No Items!");
            Facade.Add(nolitem);
            break;
          }

          foreach (League aleague in leagues)
          {
            GUIListItem item = new GUIListItem();
            item.Label = aleague.strLeague;
            item.Label2 = aleague.strCountry;
            item.ThumbnailImage = GetLocalImage(aleague.strBadge);
            item.AlbumInfoTag = aleague;
            item.MusicTag = favorites.Contains(aleague.idLeague);
            item.TVTag = aleague.idLeague;
            Facade.Add(item);
          }
          break;

        case "Teams":
          // The league id string is converted to an int; one of the non-empty league fanart images
          // is chosen at random.
          List<Team> teams = api.LookupAllTeams(Convert.ToInt32(CurrentLeague.idLeague));
          SetFanart(new string[]{ CurrentLeague.strFanart1, CurrentLeague.strFanart2, CurrentLeague.strFanart3, CurrentLeague.strFanart4}, 4);
          if (teams == null)
          {
            GUIListItem noitem = new GUIListItem("No Items!");
            Facade.Add(noitem);
            break;
          }

          foreach (Team aTeam in teams)
          {
            GUIListItem item = new GUIListItem();
            item.Label = aTeam.strTeam;
            item.Label2 = aTeam.strStadium;
            item.IconImageBig = GetLocalImage(aTeam.strTeamBadge);
            item.PinImage = GetLocalImage(aTeam.strTeamBadge);
            item.AlbumInfoTag = aTeam;
            item.MusicTag = favorites.Contains(aTeam.idTeam);
            item.TVTag = aTeam.idTeam;
            Facade.Add(item);
          }
          break;

        case "Players":
          List<Player> players = api.LookupAllPlayers(Convert.ToInt32(CurrentTeam.idTeam));
          SetFanart(new string[]{ CurrentTeam.strTeamFanart1, CurrentTeam.strTeamFanart2, CurrentTeam.strTeamFanart3, CurrentTeam.strTeamFanart4},4);
          if (players == null)
          {
            GUIListItem noitem = new GUIListItem("No Items!");
            Facade.Add(noitem);
            break;
          }

          foreach (Player aplayer in players)
          {
            GUIListItem item = new GUIListItem();
            item.Label = aplayer.strPlayer;
            item.Label2 = aplayer.strPosition;
            // Players without a thumb get the default image; the pin uses the "/preview" variant,
            // cached under a "preview_" name.
            item.IconImageBig = String.IsNullOrEmpty(aplayer.strThumb) ? "DefaultSportsman.png" : GetLocalImage(aplayer.strThumb);
            item.PinImage = String.IsNullOrEmpty(aplayer.strThumb) ? "DefaultSportsman.png" : GetLocalImage(aplayer.strThumb+"/preview");
            item.AlbumInfoTag = aplayer;
            item.MusicTag = favorites.Contains(aplayer.idPlayer);
            item.TVTag = aplayer.idPlayer;
            Facade.Add(item);
          }
          break;
      }
    }

    /// <summary>
    /// Runs for clicks and for actions the base window routes here, including back; a load still
    /// running when this starts is not stopped.
    /// </summary>
    protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
    {
      
      // Cancellation only sets a flag; LoadFacadeAsync never checks it, so the old load runs to
      // the end and the new one waits for it.
      if (loader.IsBusy)
      {
        loader.CancelAsync();
      }

      // Processing continues after the view menu, so the checks below still run for this click.
      if(controlId == ViewsButton.GetID)
      {
        OnSelectView();
      }

      if (CurrentView == View.Directory)
      {
        // The "No Items!" placeholder has no tag and leads nowhere.
        if (controlId == Facade.GetID && actionType == MediaPortal.GUI.Library.Action.ActionType.ACTION_SELECT_ITEM && Facade.SelectedListItem.AlbumInfoTag != null)
        {
          switch (LevelName)
          {
            case "Sports":
              CurrentSportName = Facade.SelectedListItem.Label;
              LevelName = "Leagues";
              break;
            case "Leagues":
              CurrentLeague = Facade.SelectedListItem.AlbumInfoTag as League;
              LevelName = "Teams";
              break;
            case "Teams":
              CurrentTeam = Facade.SelectedListItem.AlbumInfoTag as Team;
              LevelName = "Players";
              break;
            case "Players":
              CurrentPlayer = Facade.SelectedListItem.AlbumInfoTag as Player;
              LevelName = "PlayerDetails";
              // The player is set on the window instance before activation, so it is there when
              // that window loads. LoadFacade below then clears the facade and adds nothing, as
              // "PlayerDetails" has no case.
              var PlayerWindow = (PlayerDetails)GUIWindowManager.GetWindow(87353);
              PlayerWindow.Id = CurrentPlayer.idPlayer;
              PlayerWindow.player = CurrentPlayer;
              GUIWindowManager.ActivateWindow(87353);
              break;
            default:
              break;
          }
          LoadFacade();
        }

        // At "Sports" the level stays as it is and the facade is simply reloaded.
        if (actionType == MediaPortal.GUI.Library.Action.ActionType.ACTION_PREVIOUS_MENU)
        {
          switch (LevelName)
          {
            case "Leagues":
              LevelName = "Sports";
              break;
            case "Teams":
              LevelName = "Leagues";
              break;
            case "Players":
              LevelName = "Teams";
              break;
            default:
              break;
          }
          LoadFacade();
        }
      }

      // Dashboard view acts on any click on the facade, not just item selection, and uses the
      // currently selected facade item, unless it is the untagged placeholder.
      if (CurrentView == View.Dashboard && controlId == Facade.GetID && Facade.SelectedListItem.AlbumInfoTag != null)
      {
        switch (LevelName)
        {
          case "Sports":
            CurrentSportName = Facade.SelectedListItem.Label;
            LevelName = "Leagues";
            LoadFacade();
            break;
          case "Leagues":
            var leaguedata = Facade.SelectedListItem.AlbumInfoTag as League;
            LevelName = "LeagueDetails";
            // As with players, the league window's fields are set before it is activated; no
            // reload happens here.
            var LeagueWindow = (LeagueDetails)GUIWindowManager.GetWindow(87354);
            LeagueWindow.league = leaguedata;
            LeagueWindow.LeagueId = leaguedata.idLeague;
            GUIWindowManager.ActivateWindow(87354);
            break;
          default:
            break;
        }
      }

      base.OnClicked(controlId, control, actionType);
    }

    private void OnSelectView()
    {
      GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
      if (dlg == null)
        return;
      dlg.Reset();
      dlg.SetHeading("Select View");
      // The dialog lists one entry per View value, labelled with its enum name.
      foreach (View view in Enum.GetValues(typeof(View)))
      {
        GUIListItem listitem = new GUIListItem()
        {
          Label = view.ToString()
        };
        dlg.Add(listitem);
      }

      // Show 
      dlg.DoModal(GUIWindowManager.ActiveWindow);

      // Parses the chosen label back to a View value. The labels come from the enum names, so they
      // round-trip. Cancelling the dialog leaves no label and keeps the view.
      if (string.IsNullOrEmpty(dlg.SelectedLabelText))
        return;
      CurrentView = (View)Enum.Parse(typeof(View), dlg.SelectedLabelText);
      LoadFacade();
    }
  
    /// <summary>
    /// Back steps up one level and reloads without passing the action to the base, so the window
    /// stays open; only at "Sports" is back handed to the base window. Other levels, such as the
    /// details names, leave LevelName unchanged but still reload.
    /// </summary>
    public override void OnAction(MediaPortal.GUI.Library.Action action)
    {
      if (action.wID == MediaPortal.GUI.Library.Action.ActionType.ACTION_PREVIOUS_MENU)
      {
        switch (LevelName)
        {
          case "Sports":
            base.OnAction(action);
            break;
          case "Leagues":
            LevelName = "Sports";
            break;
          case "Teams":
            LevelName = "Leagues";
            break;
          case "Players":
            LevelName = "Teams";
            break;
          default:
            break;
        }
        LoadFacade();
        return;
      }
      base.OnAction(action);
    }

    /// <summary>
    /// Offers adding or removing the selected item as a favourite, depending on its MusicTag, plus
    /// clearing all favourites of the level.
    /// </summary>
    protected override void OnShowContextMenu()
    {
      GUIListItem item = Facade.SelectedListItem;
      // The untagged placeholder has a null MusicTag, which Convert.ToBoolean turns into false.
      bool isfavourite = Convert.ToBoolean(item.MusicTag);

      GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
      if (dlg == null)
        return;

      dlg.Reset();
      dlg.SetHeading("Menu");
      string label = isfavourite ? "Remove from Favourite " + LevelName : "Add to Favourite " + LevelName;
      dlg.Add(label);
      dlg.Add("Clear Favourite " + LevelName);

      dlg.DoModal(GUIWindowManager.ActiveWindow);
      
      // Stripping LevelName lets one case match on every level, e.g. "Add to Favourite Teams"
      // becomes "Add to Favourite ". A cancelled dialog matches no case.
      switch (dlg.SelectedLabelText.Replace(LevelName, ""))
      {
        case "Add to Favourite ":
          Facade.SelectedListItem.MusicTag = true;
          // TVTag holds the id string set in LoadFacadeAsync, and LevelName picks the table, so a
          // level with no Favourite table is ignored by the database.
          db.AddFavourite(item.TVTag as string, LevelName);
          break;
        case "Remove from Favourite ":
          Facade.SelectedListItem.MusicTag = false;
          db.DeleteFavourite(item.TVTag as string, LevelName);
          break;
        case "Clear Favourite ":
          // Clearing removes the favourites for the whole level; the reload resets every flag.
          Facade.SelectedListItem.MusicTag = false;
          db.ClearFavourite(LevelName);
          LoadFacade();
          break;
      }
    }

    /// <summary>
    /// Caches a remote image under its file name in the Sports thumbs folder, and its "/preview"
    /// variant under "preview_" and that name. Two URLs with the same file name share one cached
    /// file. No URL gives no image.
    /// </summary>
    public static string GetLocalImage(string RemoteImage)
    {
      if (string.IsNullOrEmpty(RemoteImage))
        return "";
      // The "/preview" suffix is removed before the name is taken, so "…/abc.png/preview" is
      // cached as "preview_abc.png" beside "abc.png".
      string name = Utils.GetFileNameWithExtension(RemoteImage.Replace("/preview", ""));
      string localFile = Path.Combine(Config.GetSubFolder(Config.Dir.Thumbs, "Sports"), RemoteImage.EndsWith("/preview") ? "preview_" + name : name);

      if (!File.Exists(localFile))
      {
        using (WebClient wb = new WebClient())
          wb.DownloadFile("http://" + RemoteImage.Replace("http://", ""), localFile);
      }
      return localFile;
    }

    /// <summary>
    /// An empty name clears the fanart property instead of looking up an image.
    /// </summary>
    public static void SetFanart(string file)
    {
      GUIPropertyManager.SetProperty("#MySports.Fanart", !String.IsNullOrEmpty(file) ? GetLocalImage(file) : "");
    }

    /// <summary>
    /// Picks uniformly among non-empty entries; j always equals nonEmptyFiles.Count. For {"a", "",
    /// "b", null}, j is 2 and index 0 or 1 is chosen.
    /// </summary>
    public static void SetFanart(string[] files, int count)
    {
      List<string> nonEmptyFiles = new List<string>();
      int j = 0;
      foreach (var item in files)
      {
        if (!String.IsNullOrEmpty(item))
        {
          nonEmptyFiles.Add(item);
          j++;
        }
      }

      if (j == 0)
      {
        SetFanart("");
        return;
      }
      
       Random rnd = new Random();
       SetFanart(nonEmptyFiles[rnd.Next(0, j)]);
    }

  }
}
