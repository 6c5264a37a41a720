/*
 * Shows a sports team's details page in MediaPortal: a badge, a description, skin properties for
 * the team's fields, and one list that switches between past results, upcoming events and the
 * league table. Before the window is activated, a caller sets team and TeamId on the instance that
 * GUIWindowManager returns. OnPageLoad then fills the labels from team and loads results for
 * TeamId through the shared SportsDBAPI client. Buttons swap the list contents and publish the
 * current view as a skin property, and clicking a list item uses View to open event details,
 * another team or a player. Leaving the page blanks the team properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MySportsPlugin;
using SportsDBAPI;
using MediaPortal.Configuration;
using Action = MediaPortal.GUI.Library.Action;

namespace MySportsPlugin
{
    /// <summary>
    /// Four states in declaration order, so their underlying values run from 0 for Error to 3 for
    /// Approved.
    /// </summary>
    public enum Status
    {
        Error,
        Processing,
        NeedApprove,
        Approved
    }

    public class TeamDetails : GUIWindow
    {
        #region skin controls

        [SkinControlAttribute(41)] protected GUIImage Thumb = null;
        [SkinControlAttribute(42)] protected GUITextScrollUpControl Description = null;
        [SkinControlAttribute(40)] protected GUIListControl List = null;

        #endregion

        #region vars
        /// <summary>
        /// Static, so every TeamDetails instance shares this one client.
        /// </summary>
        public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
        /// <summary>
        /// OnPageLoad and LoadTable read this, so callers replace it with the looked-up team before
        /// activating the window; the default empty Team only stands until then.
        /// </summary>
        public Team team = new Team();
        /// <summary>
        /// Must hold decimal digits when a list loads, because Convert.ToInt32 throws
        /// FormatException on empty or non-numeric text.
        /// </summary>
        public string TeamId = string.Empty;
        /// <summary>
        /// Holds the list's current mode ("Results", "Schedule" or "Table"); OnClicked relies on it
        /// to know what type each list item's AlbumInfoTag holds.
        /// </summary>
        public string View = string.Empty;
        #endregion

        public TeamDetails()
        { }

        public TeamDetails(string _teamId)
        {
            TeamId = _teamId;
        }

        #region base overrides

        public override int GetID
        {
            // The window manager finds this page by this id.
            get { return 87355; }
        }

        public override bool Init()
        {
            // The skin file is loaded from the active skin's folder; Init returns false if loading
            // fails.
            return Load(GUIGraphicsContext.Skin + @"\MySports.TeamDetails.xml");
        }

        protected override void OnPageLoad()
        {
            MySportsPlugin.LevelName = "TeamDetails";
            // Every page load starts in the Results view, whatever view was showing when the page
            // was left.
            View = "Results";
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.View", View);
            List.Clear();
            // Falls back to placeholder text only when the English description is null; an empty
            // string is shown as is.
            Description.Label = team.strDescriptionEN != null ? team.strDescriptionEN : "Description unavailable";
            Thumb.FileName = string.IsNullOrEmpty(team.strTeamBadge) ?
                "DefaultGenreBig.png" : MySportsPlugin.GetLocalImage(team.strTeamBadge);
            // The list is filled and the properties are set before base.OnPageLoad, so they are in
            // place when the base page load runs.
            LoadResults();
            SetSkinProperties();
            base.OnPageLoad();
        }

        /// <summary>
        /// Fills the list with the team's upcoming events; Label2 shows the event's date text.
        /// </summary>
        private void LoadSchedule(){
            List.Clear();
            List<Event> results = api.NextTeamEvents(Convert.ToInt32(TeamId));
            if (results != null)
            {
                foreach (Event e in results){
                    GUIListItem eventli = new GUIListItem();
                    eventli.Label =  e.strEvent;
                    eventli.Label2 = e.strDate;
                    // The Event is stored on the item so a later click on list control 40 can open
                    // its details.
                    eventli.AlbumInfoTag = e;
                    List.Add(eventli);
                }
            }
            else{
                // This placeholder has no AlbumInfoTag, so clicking it does nothing in OnClicked.
                GUIListItem noR = new GUIListItem();
                noR.Label = "No Data Available";
                List.Add(noR);
            }
        }

        /// <summary>
        /// Fills the list with the team's past events; Label2 shows the score, e.g. home 2 and away
        /// 1 gives "2-1".
        /// </summary>
        private void LoadResults(){
            List.Clear();
            List<Event> results = api.LastTeamEvents(Convert.ToInt32(TeamId));
            if (results != null)
            {
                foreach (Event e in results)
                {
                    GUIListItem eventli = new GUIListItem();
                    eventli.Label = e.strEvent;
                    eventli.Label2 = String.Format("{0}-{1}", e.intHomeScore, e.intAwayScore);
                    eventli.AlbumInfoTag = e;
                    List.Add(eventli);
                }
            }
            else{
                GUIListItem noR = new GUIListItem();
                noR.Label = "No Data Available";
                List.Add(noR);
            }
        }

        /// <summary>
        /// Uses team.idLeague, not TeamId, so it depends on team having been set.
        /// </summary>
        private void LoadTable()
        {
            List.Clear();
            // The newest season is picked by comparing strSeason as text, so "2016" sorts above
            // "2015" and "2015-2016" above "2014-2015"; a league without seasons gets no table.
            string season =
                (api.SearchSeasonsInALeague(Convert.ToInt32(team.idLeague)) ?? new List<Season>())
                   .Select(s => s.strSeason).OrderByDescending(s => s, StringComparer.Ordinal).FirstOrDefault();
            // When no season was found, season is null and is passed to LookupTable as is.
            List<TableItem> results = api.LookupTable(Convert.ToInt32(team.idLeague), season);
            if (results != null){
                foreach (TableItem item in results){
                    GUIListItem eventli = new GUIListItem();
                    eventli.Label = item.name;
                    // Each of the eight numbers is right-aligned in six characters, making a
                    // 48-character row; e.g. played 38 becomes four spaces then "38", keeping
                    // columns lined up across rows.
                    eventli.Label2 = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
                        item.played.ToString().PadLeft(6),
                        item.win.ToString().PadLeft(6),
                        item.draw.ToString().PadLeft(6),
                        item.loss.ToString().PadLeft(6),
                        item.goalsfor.ToString().PadLeft(6),
                        item.goalsagainst.ToString().PadLeft(6),
                        item.goalsdifference.ToString().PadLeft(6),
                        item.total.ToString().PadLeft(6));
                    // The TableItem is kept so a click can open that row's team.
                    eventli.AlbumInfoTag = item;
                    List.Add(eventli);
                }
            }
            else {
                GUIListItem noR = new GUIListItem();
                noR.Label = "No Table Available";
                List.Add(noR);
            }
        }

        protected override void OnPageDestroy(int new_windowId)
        {
            // Blanks the team properties so their values don't linger in the skin after the page
            // is left.
            ClearSkinProperties();
            base.OnPageDestroy(new_windowId);
        }

        public override void OnAction(Action action)
        {
            base.OnAction(action);
        }

        protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
            // Buttons 43, 44 and 45 select the view; 36 does the same as 45. Each reloads the list
            // before publishing the new view name.
            switch (controlId){
                case 43:
                    View = "Results";
                    LoadResults();
                    GUIPropertyManager.SetProperty("#MySports.TeamDetails.View", View);
                    break;
                case 44:
                    View = "Schedule";
                    LoadSchedule();
                    GUIPropertyManager.SetProperty("#MySports.TeamDetails.View", View);
                    break;
                case 45:
                    View = "Table";
                    LoadTable();
                    GUIPropertyManager.SetProperty("#MySports.TeamDetails.View", View);
                    break;
                case 36:
                    View = "Table";
                    LoadTable();
                    GUIPropertyManager.SetProperty("#MySports.TeamDetails.View", View);
                    break;
            }
            // Control 40 is the list; the item's AlbumInfoTag is cast to the type that the current
            // View put there, and the cast yields null for placeholder rows.
            if (controlId == 40)
                switch (View)
                {
                    case "Results":
                    case "Schedule":
                        Event selectedEvent = List.SelectedListItem.AlbumInfoTag as Event;
                        if (selectedEvent != null)
                        {
                            MySportsPlugin.LevelName = "EventDetails";
                            EventDetails df = (EventDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.EventDetails);
                            // The event is handed over in two ways: through the static
                            // EventDetails.Event and through the window instance's EventId.
                            EventDetails.Event = selectedEvent;
                            df.EventId = selectedEvent.idEvent;
                            GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.EventDetails);
                        }
                        break;
                    case "Table":
                        TableItem item = List.SelectedListItem.AlbumInfoTag as TableItem;
                        if (item == null)
                            break;
                        // Fetches the full team record for the clicked row; if the lookup returns
                        // null, nothing happens.
                        Team tm = api.LookupTeam(Convert.ToInt32(item.teamid));
                        if (tm != null)
                        {
                            MySportsPlugin.LevelName = "TeamDetails";
                            // Opens the TeamDetails window with the clicked team; its OnPageLoad
                            // then rebuilds the page from the new team and TeamId.
                            TeamDetails td = (TeamDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.TeamDetails);
                            td.team = tm;
                            td.TeamId = tm.idTeam;
                            GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.TeamDetails);
                        }
                        break;

                    case "Players":
                        Player p = List.SelectedListItem.AlbumInfoTag as Player;
                        MySportsPlugin.LevelName = "PlayerDetails";
                        // The player page is addressed by the literal id 87353 rather than through
                        // SportsDBAPI.Window.
                        PlayerDetails pf = (PlayerDetails)GUIWindowManager.GetWindow(87353);
                        pf.Id = p.idPlayer;
                        pf.player = p;
                        GUIWindowManager.ActivateWindow(87353);
                        break;
                }

            // The base handler runs after the view switch or navigation for every click.
            base.OnClicked(controlId, control, actionType);
        }

        protected override void OnPreviousWindow()
        {
            switch (MySportsPlugin.CurrentView)
            {
                case MySportsPlugin.View.Dashboard:
                    break;

                case MySportsPlugin.View.Directory:
                    break;
            }
            base.OnPreviousWindow();
        }

        protected override void OnShowContextMenu()
        {
            base.OnShowContextMenu();
        }

        #endregion

        #region methods
        /// <summary>
        /// Publishes the team's fields under the #MySports.TeamDetails.* keys that the skin shows;
        /// this runs after team is set, in OnPageLoad.
        /// </summary>
        private void SetSkinProperties()
        {
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Name", team.strTeam);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Formed", team.intFormedYear);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Country", team.strCountry);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Gender", team.strGender);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Website", team.strWebsite);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Manager", team.strManager);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Sport", team.strSport);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.League", team.strLeague);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.stadiumCapacity", team.intStadiumCapacity);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.AlternateTitles", team.strAlternate);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Division", team.strDivision);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Facebook", team.strFacebook);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Instagram", team.strInstagram);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Keywords", team.strKeywords);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Stadium", team.strStadium);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.StadiumDescription", team.strStadiumDescription);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.StadiumLocation", team.strStadiumLocation);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Twitter", team.strTwitter);
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Youtube", team.strYoutube);
        }

        /// <summary>
        /// Resets the same keys that SetSkinProperties sets, so a key added to one method needs
        /// adding to the other; the View property is left as it is.
        /// </summary>
        private void ClearSkinProperties()
        {
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Name", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Formed", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Country", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Gender", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Website", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Manager", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Sport", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.League", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.stadiumCapacity", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.AlternateTitles", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Division", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Facebook", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Instagram", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Keywords", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Stadium", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.StadiumDescription", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.StadiumLocation", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Twitter", "");
            GUIPropertyManager.SetProperty("#MySports.TeamDetails.Youtube", "");
        }

        #endregion
    }
}
