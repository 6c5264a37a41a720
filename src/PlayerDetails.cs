/*
 * Shows one sports player's profile together with a list that switches between the team's recent
 * results, upcoming games and league table. The caller sets Id before the window opens. OnPageLoad
 * clears old properties and starts a BackgroundWorker that looks the player up, fills the
 * properties, description and thumbnail, and loads the results view. Buttons 15 to 17 reload the
 * list for another view under the same lock on EventsList. View records which kind of row the list
 * holds, so a click on a row opens either EventDetails or TeamDetails. LevelName is updated
 * whenever this window opens, closes or hands over to another window.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.GUI.Library;
using SportsDBAPI;
using Action = MediaPortal.GUI.Library.Action;

namespace MySportsPlugin
{
    public class PlayerDetails : GUIWindow
    {
        /// <summary>
        /// Bound to skin control IDs 13 to 18; OnClicked compares controlId with 15, 16, 17 and 18
        /// to tell these controls apart.
        /// </summary>
        [SkinControlAttribute(13)] protected GUIImage Thumb = null;
        [SkinControlAttribute(14)] protected GUITextScrollUpControl Description = null;
        [SkinControlAttribute(15)] protected GUIButtonControl Results = null;
        [SkinControlAttribute(16)] protected GUIButtonControl Schedules = null;
        [SkinControlAttribute(17)] protected GUIButtonControl Table = null;
        [SkinControlAttribute(18)] protected GUIListControl EventsList = null;

        public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
        /// <summary>
        /// Static, so all instances share one field, and OnPageLoad replaces it with a new worker
        /// on each load.
        /// </summary>
        public static BackgroundWorker playerLoader = null;

        /// <summary>
        /// Replaced by the lookup in PageLoadAsync; its idTeam feeds all three list views.
        /// </summary>
        public SportsDBAPI.Player player = new SportsDBAPI.Player();
        /// <summary>
        /// Player ID as text, set by the caller or by the constructor before the window loads;
        /// Convert.ToInt32 throws FormatException on the empty default.
        /// </summary>
        public string Id = string.Empty;
        /// <summary>
        /// Holds "Results", "Schedule" or "Table". It is published as #MySports.PlayerDetails.View
        /// and decides what a click on a list row opens.
        /// </summary>
        public string View = string.Empty;

        public PlayerDetails() { }

        public PlayerDetails(string _playerId) { Id = _playerId; }

        #region BaseWindow

        public override int GetID
        {
            get
            {
                return 87353;
            }
        }

        public override bool Init()
        {
            return Load(GUIGraphicsContext.Skin + @"\MySports.PlayerDetails.xml");
        }

        /// <summary>
        /// Each load starts in the results view with cleared properties, so values of the previous
        /// player are not shown while the lookup runs.
        /// </summary>
        protected override void OnPageLoad()
        {
            EventsList.Clear();
            ClearSkinProperties();
            MySportsPlugin.LevelName = "PlayerDetails";
            View = "Results";
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.View", View);
            playerLoader = new BackgroundWorker();
            playerLoader.WorkerSupportsCancellation = true;
            playerLoader.WorkerReportsProgress = true;
            playerLoader.DoWork += new DoWorkEventHandler(playerLoader_DoWork);
            playerLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(playerLoader_RunWorkerCompleted);
            playerLoader.RunWorkerAsync();
            playerLoader.Dispose();
            base.OnPageLoad();
        }

        void playerLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in DoWork arrives here as e.Error and is only logged, leaving
            // whatever the page had filled before it.
            if (e.Error != null) Log.Error(e.Error);
        }

        void playerLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            // A view click waits for this load, which fills the same list and player.
            lock (EventsList) PageLoadAsync();
        }

        private void PageLoadAsync()
        {
            // Runs on the worker thread and sets the player, description, properties, results list
            // and thumbnail in this order.
            player = api.LookupPlayer(Convert.ToInt32(Id));
            // Only a null description gets the fallback text; an empty one is shown as empty.
            Description.Label = player.strDescriptionEN != null ? player.strDescriptionEN : "Description unavailable";
            SetSkinProperties(player);
            LoadResults(Convert.ToInt32(player.idTeam));
            // An empty thumb URL falls back to the default sportsman image; any other is passed
            // through GetLocalImage.
            Thumb.FileName = string.IsNullOrEmpty(player.strThumb) ? "DefaultSportsman.png" : MySportsPlugin.GetLocalImage(player.strThumb);
        }

        protected override void OnPageDestroy(int new_windowId)
        {
            ClearSkinProperties();
            // Leaving this window sets the level name back to the players list.
            MySportsPlugin.LevelName = "Players";
            base.OnPageDestroy(new_windowId);
        }

        protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
            #region eventlist
            if (controlId == 18)
            {
                // In results and schedule views each row carries an Event and opens its details
                // window.
                // The placeholder row for an empty list has no Event attached and opens nothing.
                if ((View == "Results" || View == "Schedule") && EventsList.SelectedListItem.AlbumInfoTag is Event)
                {
                    Event e = EventsList.SelectedListItem.AlbumInfoTag as Event;
                    MySportsPlugin.LevelName = "EventDetails";
                    EventDetails ed = (EventDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.EventDetails);
                    EventDetails.Event = e;
                    ed.EventId = e.idEvent;
                    GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.EventDetails);
                }
                if (View == "Table")
                {
                    // Table rows carry a TableItem; a row without one gives null and opens
                    // nothing.
                    TableItem t = EventsList.SelectedListItem.AlbumInfoTag as TableItem;
                    if (t != null)
                    {
                        // The team is looked up by the row's teamid so that TeamDetails gets the
                        // full record as well as its ID.
                        Team team = api.LookupTeam(Convert.ToInt32(t.teamid));
                        MySportsPlugin.LevelName = "TeamDetails";
                        TeamDetails td = (TeamDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.TeamDetails);
                        td.team = team;
                        td.TeamId = team.idTeam;
                        GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.TeamDetails);
                    }
                }
            }
            #endregion
            // The list is cleared on every click, including the event list itself and controls
            // outside the switch, before the chosen view reloads, once the background load is done.
            lock (EventsList)
            {
                EventsList.Clear();
                // Buttons 15, 16 and 17 load results, schedule and table, and View is set after
                // each load so that it names the rows just added.
                switch (controlId)
                {
                    case 15:
                        LoadResults(Convert.ToInt32(player.idTeam));
                        View = "Results";
                        break;
                    case 16:
                        LoadSchedule(Convert.ToInt32(player.idTeam));
                        View = "Schedule";
                        break;
                    case 17:
                        LoadTable(Convert.ToInt32(player.idTeam));
                        View = "Table";
                        break;
                }
            }
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.View", View);
            base.OnClicked(controlId, control, actionType);
        }

        /// <summary>
        /// Adds one row per past event, with the score shown as home - away, so home 2 and away 1
        /// gives "2 - 1". A null list shows a single placeholder row with no Event, while an empty
        /// list adds nothing.
        /// </summary>
        private void LoadResults(int teamId)
        {
            List<Event> events = api.LastTeamEvents(teamId);
            if (events == null) 
            {
                GUIListItem noItem = new GUIListItem("No recent results!");
                EventsList.Add(noItem);
                return;
            
            }
            foreach (Event e in events)
            {
                GUIListItem item = new GUIListItem();
                item.Label = e.strEvent;
                item.Label2 = string.Format("{0} - {1}", e.intHomeScore, e.intAwayScore);
                item.AlbumInfoTag = e;
                EventsList.Add(item);
            }
        }

        /// <summary>
        /// Same layout as LoadResults but for upcoming events, with the event date as the second
        /// label and its own placeholder text.
        /// </summary>
        private void LoadSchedule(int teamId)
        {
            List<Event> events = api.NextTeamEvents(teamId);
            if (events == null)
            {
                GUIListItem noItem = new GUIListItem("No scheduled games!");
                EventsList.Add(noItem);
                return;

            }
            foreach (Event e in events)
            {
                GUIListItem item = new GUIListItem();
                item.Label = e.strEvent;
                item.Label2 = e.strDate;
                item.AlbumInfoTag = e;
                EventsList.Add(item);
            }
        }

        private void LoadTable(int teamId)
        {
            // The league comes from the player's team, which is looked up again here.
            Team team = api.LookupTeam(Convert.ToInt32(player.idTeam));
            List<Season> seasons = api.SearchSeasonsInALeague(Convert.ToInt32(team.idLeague));
            // The newest season is picked by comparing strSeason as text, so a combined form such
            // as "2019-2020" sorts too; no seasons, or no table, leave the view empty.
            string seasonNr = (seasons ?? new List<Season>()).Select(s => s.strSeason).OrderByDescending(s => s, StringComparer.Ordinal).FirstOrDefault();
            // The table is requested for that league and season, and a null seasonNr is passed on
            // unchanged.
            List<TableItem> table = api.LookupTable(Convert.ToInt32(team.idLeague), seasonNr);
            foreach (TableItem item in table ?? new List<TableItem>())
            {
                GUIListItem i = new GUIListItem();
                i.Label = item.name;
                // The second label shows the team's total from the table row.
                i.Label2 = item.total.ToString();
                i.AlbumInfoTag = item;
                EventsList.Add(i);
            }
        }

        protected override void OnPreviousWindow()
        {
            base.OnPreviousWindow();
        }

        #endregion

        #region Skin Functions

        /// <summary>
        /// Publishes the player's fields for the skin; ClearSkinProperties resets the same eight
        /// keys.
        /// </summary>
        private void SetSkinProperties(SportsDBAPI.Player player)
        {
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Name", player.strPlayer);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Born", player.dateBorn);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Country", player.strNationality);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Gender", player.strGender);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Height", player.strHeight);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Weight", player.strWeight);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Sport", player.strSport);
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Team", player.strTeam);
        }

        /// <summary>
        /// Called when the page loads and when it closes, so no player's details linger between
        /// visits.
        /// </summary>
        private void ClearSkinProperties()
        {
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Name", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Born", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Country", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Gender", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Height", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Weight", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Sport", "");
            GUIPropertyManager.SetProperty("#MySports.PlayerDetails.Team", "");
        }

        #endregion
    }
}
