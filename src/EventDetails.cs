/*
 * Shows one sporting event, taken from the static Event, in a window with two team badges, two
 * lists of goals and cards, and a set of skin properties. OnPageLoad first fills both lists and
 * the properties through LoadEvents, then looks up each team to load its badge. Clicking a list
 * entry searches players by the name stored in that entry and opens the player window when exactly
 * one player matches. Leaving the page blanks every property again. Event must be set before the
 * window opens, since nearly every member reads it without a null check.
 */
using System;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SportsDBAPI;
using System.Globalization;

namespace MySportsPlugin
{
    public abstract class EventDetails : GUIWindow
    {
        [SkinControlAttribute(52)]
        protected GUIImage HomeThumb = null;
        [SkinControlAttribute(53)]
        protected GUIImage AwayThumb = null;
        [SkinControlAttribute(54)]
        protected GUIListControl HomeEvents = null;
        [SkinControlAttribute(55)]
        protected GUIListControl AwayEvents = null;

        /// <summary>
        /// Shared by all instances and read by PrettySeason, CurrentType, OnPageLoad and the
        /// property setters, so it has to be assigned before this window is activated.
        /// </summary>
        public static Event Event;
        public string EventId = string.Empty;
        /// <summary>
        /// One client instance shared by every window of this type for team and player lookups.
        /// </summary>
        public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();

        /// <summary>
        /// Worked out again on each read, so it throws whenever ConvertSeason throws for the
        /// current strSeason.
        /// </summary>
        public string PrettySeason { get { return ConvertSeason(Event.strSeason); } }

        public enum EventType
        {
            Football,
            TwoTeamGeneral,
            Racing,
            MultiTeamGeneral
        }

        /// <summary>
        /// The layout of the shared Event: Soccer is Football, Motorsport is Racing, any other sport
        /// with an away team is TwoTeamGeneral, else MultiTeamGeneral.
        /// </summary>
        public static EventType CurrentType
        {
            get
            {
                // String == compares ordinally, so the case must match exactly, and "soccer" falls
                // through to the away-team test.
                if (Event.strSport == "Soccer") return EventType.Football;
                if (Event.strSport == "Motorsport") return EventType.Racing;
                return !string.IsNullOrEmpty(Event.strAwayTeam) ? EventType.TwoTeamGeneral : EventType.MultiTeamGeneral;
            }
        }


        public EventDetails()
        { 
        }

        public EventDetails(string _eventId)
        {
            EventId = _eventId;
        }

        public override int GetID
        {
            get
            {
                // The player window is reached by its own ID, 87353, in OnClicked.
                return 87356;
            }
        }

        public override bool Init()
        {
            // The layout is read from the current skin's folder, and the window's controls come
            // from it.
            return Load(GUIGraphicsContext.Skin + @"\MySports.EventDetails.xml");
        }

        public override void DeInit()
        {
            base.DeInit();
        }

        protected override void OnPageLoad()
        {
            // Runs before the badge lookup, so the lists and text properties are filled even when
            // the event has no home team ID.
            LoadEvents();

            // Only the home ID is tested. The away ID is converted without a check and may throw
            // if it is not numeric. When the test fails, neither thumbnail's FileName is changed
            // here.
            if (!string.IsNullOrEmpty(Event.idHomeTeam))
            {
                var HomeTeam = api.LookupTeam(Convert.ToInt32(Event.idHomeTeam));
                var AwayTeam = api.LookupTeam(Convert.ToInt32(Event.idAwayTeam));
                // A team with no badge URL falls back to the stock DefaultGenreBig.png image.
                var HomeTeamPresent = !String.IsNullOrEmpty(HomeTeam.strTeamBadge);
                var AwayTeamPresent = !String.IsNullOrEmpty(AwayTeam.strTeamBadge);
                HomeThumb.FileName = HomeTeamPresent ? MySportsPlugin.GetLocalImage(HomeTeam.strTeamBadge) : "DefaultGenreBig.png";
                AwayThumb.FileName = AwayTeamPresent ? MySportsPlugin.GetLocalImage(AwayTeam.strTeamBadge) : "DefaultGenreBig.png";
            }



            base.OnPageLoad();
        }


        private void LoadEvents()
        {
            // Emptied first so that opening the window again does not add to the entries of the
            // last event.
            HomeEvents.Clear();
            AwayEvents.Clear();

            // Only the home goal field is tested; the other five fields count as empty when null.
            if (Event.strHomeGoalDetails != null)
            {
                // Entries are separated by semicolons, and RemoveEmptyEntries drops empty pieces,
                // so "12':A;30':B;" gives two entries, not three.
                var HomeGoals = Event.strHomeGoalDetails.Split(new[]
                                                                    {
                                                                        ";"
                                                                    }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var HomeYellowCards = (Event.strHomeYellowCards ?? "").Split(new[]
                                                                    {
                                                                        ";"
                                                                    }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var HomeRedCards = (Event.strHomeRedCards ?? "").Split(new[]
                                                                    {
                                                                        ";"
                                                                    }, StringSplitOptions.RemoveEmptyEntries).ToList();

                var AwayGoals = (Event.strAwayGoalDetails ?? "").Split(new[]
                                                                    {
                                                                        ";"
                                                                    }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var AwayYellowCards = (Event.strAwayYellowCards ?? "").Split(new[]
                                                                    {
                                                                        ";"
                                                                    }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var AwayRedCards = (Event.strAwayRedCards ?? "").Split(new[]
                                                                    {
                                                                        ";"
                                                                    }, StringSplitOptions.RemoveEmptyEntries).ToList();

                //show home listevents
                foreach (var item in HomeGoals)
                {
                    // Each side lists all goals, then yellow cards, then red cards, so the list is
                    // grouped by kind rather than sorted by minute. Label keeps the raw entry, and
                    // AlbumInfoTag keeps the name that OnClicked searches for.
                    var listItem = new GUIListItem();
                    listItem.Label = item;
                    listItem.PinImage = "Goal.png";
                    // The player name is the text after the last colon, with the "penalty" and
                    // "own" markers removed as whole words, e.g. "45':Smith penalty" gives "Smith"
                    // and "12':Owen Brown" stays "Owen Brown".
                    listItem.AlbumInfoTag = Regex.Replace(item.Split(':').Last(), @"\b(penalty|own)\b", "").Trim();
                    HomeEvents.Add(listItem);
                }
                foreach (var item in HomeYellowCards)
                {
                    var listItem = new GUIListItem();
                    listItem.Label = item;
                    listItem.PinImage = "YellowCard.png";
                    // Card entries use the text after the last colon with no markers removed. An
                    // entry with no colon is used whole.
                    listItem.AlbumInfoTag = item.Split(':').Last().Trim();
                    HomeEvents.Add(listItem);
                }
                foreach (var item in HomeRedCards)
                {
                    var listItem = new GUIListItem();
                    listItem.Label = item;
                    listItem.PinImage = "RedCard.png";
                    listItem.AlbumInfoTag = item.Split(':').Last().Trim();
                    HomeEvents.Add(listItem);
                }

                //show away list events
                foreach (var item in AwayGoals)
                {
                    var listItem = new GUIListItem();
                    listItem.Label = item;
                    listItem.PinImage = "Goal.png";
                    // The regex is case-sensitive, so "Penalty" or "OWN" stays part of the name
                    // and then goes into the player search.
                    listItem.AlbumInfoTag = Regex.Replace(item.Split(':').Last(), @"\b(penalty|own)\b", "").Trim();
                    AwayEvents.Add(listItem);
                }
                foreach (var item in AwayYellowCards)
                {
                    var listItem = new GUIListItem();
                    listItem.Label = item;
                    listItem.PinImage = "YellowCard.png";
                    listItem.AlbumInfoTag = item.Split(':').Last().Trim();
                    AwayEvents.Add(listItem);
                }
                foreach (var item in AwayRedCards)
                {
                    var listItem = new GUIListItem();
                    listItem.Label = item;
                    listItem.PinImage = "RedCard.png";
                    listItem.AlbumInfoTag = item.Split(':').Last().Trim();
                    AwayEvents.Add(listItem);
                }
            }

            // Runs even when there are no goal details, so the header properties are always set.
            SetSkinProperties();
        }


        protected override void OnPageDestroy(int new_windowId)
        {
            ClearSkinProperties();
            base.OnPageDestroy(new_windowId);
        }
        

        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            // When the click is on neither list, the name stays empty and the search below still
            // runs with it.
            string name = String.Empty;


            if (controlId == AwayEvents.GetID)
            {
                // The tag set in LoadEvents is a string, and "as" gives null for any other tag
                // type.
                name = AwayEvents.SelectedListItem.AlbumInfoTag as string;
            }

            if (controlId == HomeEvents.GetID)
            {
                name = HomeEvents.SelectedListItem.AlbumInfoTag as string;
            }

            List<Player> players = api.SearchPlayersByName(name);
            // Zero hits, or several hits for a common name, leave the current window in place.
            // Only a single hit navigates.
            if (players != null && players.Count == 1)
            {
                // LevelName is set together with the target window's Id and player, all before
                // ActivateWindow, so the player window finds them already filled when it loads.
                MySportsPlugin.LevelName = "PlayerDetails";
                PlayerDetails PlayerDetailsWindow = (PlayerDetails)GUIWindowManager.GetWindow(87353);
                PlayerDetailsWindow.Id = players.First().idPlayer;
                PlayerDetailsWindow.player = players.First();
                GUIWindowManager.ActivateWindow(87353);
            }


            // Called on every click, whether or not a player window was opened.
            base.OnClicked(controlId, control, actionType);
        }


        /// <summary>
        /// Forwards to the base class only, like the overrides in the page-load region below.
        /// </summary>
        public override void OnAction(MediaPortal.GUI.Library.Action action)
        {
            base.OnAction(action);
        }



        #region PAGE LOAD


        protected override void OnPreviousWindow()
        {
            base.OnPreviousWindow();
        }


        protected override void OnShowContextMenu()
        {
            base.OnShowContextMenu();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Turns a four-digit season such as "1415" into "2014-2015", "9899" into "1998-1999" and
        /// "9900" into "1999-2000". The window is 20xx when the second year is under 50. Anything
        /// that is not two consecutive years, or that reads as a year such as "2021", is returned
        /// as is, and a non-numeric first four characters throws.
        /// </summary>
        string ConvertSeason(string season)
        {
            // Substring throws when season is shorter than four characters, and a null season
            // throws when it is read.
            string firstYear = season.Substring(0, 2);
            string secondYear = season.Substring(2, 2);
            // The % 100 lets "9900" count as consecutive: (99 + 1) % 100 is 0, which equals the
            // second year 0. Strings that start with "19" or "20" are skipped before either
            // Convert call runs, so "2021" is returned unchanged.
            if (firstYear != "19" && firstYear != "20" && Convert.ToInt32(secondYear) == (Convert.ToInt32(firstYear) + 1) % 100)
            {
                // This test has to come before the under-50 check. Otherwise "9900" would pass 0 <
                // 50 and come out as "2099-2000".
                if (firstYear == "99")
                    return "1999-2000";
                // The cutoff uses the second year, so "4849" gives "2048-2049", while "4950" has
                // 50, which is not under 50, and gives "1949-1950".
                if (Convert.ToInt32(secondYear) < 50)
                {
                    return String.Format("20{0}-20{1}", firstYear, secondYear);
                }
                else
                    return String.Format("19{0}-19{1}", firstYear, secondYear);
            }
            else
                return season;
        }

    #endregion
        #region MEDIAPORTAL 1.7

        #region
        /// <summary>
        /// Publishes the shared Event's fields as twelve "#MySports.EventDetails.*" properties for
        /// the skin to bind to.
        /// </summary>
        private void SetSkinProperties()
        {
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Name", Event.strEvent);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.HomeTeam", Event.strHomeTeam);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.HomeScore", Event.intHomeScore);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.AwayTeam", Event.strAwayTeam);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.AwayScore", Event.intAwayScore);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Country", Event.strCountry);
            // The date must be in exact yyyy-MM-dd form, read with the invariant culture, and
            // anything else throws FormatException. It is shown as a short date in the current
            // culture, so "2015-03-07" might read "3/7/2015". Null or empty gives an empty string.
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Date", !string.IsNullOrEmpty(Event.dateEvent) ? DateTime.ParseExact(Event.dateEvent, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToShortDateString() : "");
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Time", Event.strTime);
            // Reading PrettySeason here means an unusable season string stops the remaining
            // properties from being set.
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Season", PrettySeason);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.TVStation", Event.strTVStation);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.Sport", Event.strSport);
            GUIPropertyManager.SetProperty("#MySports.EventDetails.League", Event.strLeague);
        }


        /// <summary>
        /// Blanks the same twelve keys that SetSkinProperties fills, so no later window shows
        /// leftover values from this event.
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
        #endregion
    #endregion
    }
}
