/*
 * Lists the sport event files stored in the SportsDatabase, shows each file's event details and
 * fanart, and plays the file through the MediaPortal player. OnPageLoad rebuilds the static
 * AllEvents map from the database and adds one list item per file that is not skipped. Each item
 * carries its Event in AlbumInfoTag and its EventFile in MusicTag, and selection, clicks and the
 * context menu read both back from the selected item. PlayFile hooks the player's start, end and
 * stop events. Their handlers look files up in AllEvents by file name to fill or clear the
 * #Play.Current properties, and the end handler also marks the file watched.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using SportsDBAPI;
using Dialog = MediaPortal.Dialogs;
using MediaPortal.Player;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;
using MediaPortal.Profile;
using MediaPortal.Util;

namespace MySportsPlugin
{
    public class LocalEvents : GUIWindow
    {
        /// <summary>
        /// Shared by every instance of this window; OnPageLoad calls InitDB on it before any file
        /// is read, and the context menu and playback handlers use it afterwards.
        /// </summary>
        public static SportsDatabase db = new SportsDatabase();
        public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
        /// <summary>
        /// Rebuilt on every page load and read by the playback handlers, so a file added to the
        /// database after the page loaded is not found by them until the page loads again.
        /// </summary>
        public static Dictionary<EventFile, Event> AllEvents = new Dictionary<EventFile, Event>();

        /// <summary>
        /// Bound to skin control 61, the same ID that OnClicked tests to start playback.
        /// </summary>
        [SkinControlAttribute(61)] protected GUIListControl LocalEventsList = null;

        #region BaseWindow Members
        /// <summary>
        /// Window ID of this page; the Importer window opened from the context menu uses 87359.
        /// </summary>
        public override int GetID
        {
            get
            {
                return 87358;
            }
        }

        public override bool Init()
        {
            // The layout file is read from the folder of the active skin.
            return Load(GUIGraphicsContext.Skin + @"\MySports.LocalEvents.xml");
        }

        public override void DeInit()
        {
            base.DeInit();
        }

        protected override void OnPageLoad()
        {
            // The database is initialized before GetMetadata reads the file list from it.
            db.InitDB();

            AllEvents = GetMetadata();
            LocalEventsList.Clear();
            foreach (KeyValuePair<EventFile, Event> kvp in AllEvents)
            {
                GUIListItem item = new GUIListItem();

                item.Label = kvp.Value.strEvent;
                item.AlbumInfoTag = kvp.Value;
                item.MusicTag = kvp.Key;
                // Watched state is copied onto the item only here, so a file marked watched during
                // playback shows its new pin image only after the next page load.
                item.IsPlayed = kvp.Key.Watched;
                item.PinImage = kvp.Key.Watched ? "Logos\\Watched.png" : "Logos\\Watched_no.png";
                item.OnItemSelected += new GUIListItem.ItemSelectedHandler(item_OnItemSelected);
                LocalEventsList.Add(item);
            }
            // Fills the properties and fanart for the first highlighted item; an empty list has
            // none.
            if (LocalEventsList.SelectedListItem != null)
                item_OnItemSelected(LocalEventsList.SelectedListItem, LocalEventsList);
            base.OnPageLoad();
        }

        /// <summary>
        /// Publishes the item's properties, then sets fanart from the event's own image. When the
        /// event has none, it uses the four league fanart images looked up through the API by
        /// idLeague. Convert.ToInt32 turns a null idLeague into 0 and throws FormatException on
        /// non-numeric text.
        /// </summary>
        void item_OnItemSelected(GUIListItem item, GUIControl parent)
        {
            UpdateProperties(item);  
            Event e = item.AlbumInfoTag as Event;
            string fanart = e.strFanart;
            if (!string.IsNullOrEmpty(fanart))
            {
                MySportsPlugin.SetFanart(fanart);
            }
            else 
            { 
                League league = api.LookupLeague(Convert.ToInt32(e.idLeague));
                string[] fanArr = { league.strFanart1, league.strFanart2, league.strFanart3, league.strFanart4 };
                MySportsPlugin.SetFanart(fanArr, 4); 
            }
        }

        protected override void OnPageDestroy(int new_windowId)
        {
            base.OnPageDestroy(new_windowId);
        }

        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            if (controlId == 61)
            {
                EventFile ef = LocalEventsList.SelectedListItem.MusicTag as EventFile;
                PlayFile(ef);
            }
            base.OnClicked(controlId, control, actionType);
        }

        /// <summary>
        /// Plays only files whose extension is in the video or audio list, and ignores other files
        /// without a message. The full path is Path joined with FileName, and only video switches
        /// to the fullscreen window.
        /// </summary>
        void PlayFile(EventFile file)
        {
            if (ValidateExtension(file.FileName))
            {
                // The handlers are detached before they are attached, so repeated plays keep one
                // attachment each.
                g_Player.PlayBackStarted -= new g_Player.StartedHandler(OnPlaybackStarted);
                g_Player.PlayBackEnded -= new g_Player.EndedHandler(OnPlayBackEnded);
                g_Player.PlayBackStopped -= new g_Player.StoppedHandler(OnPlayBackStopped);
                g_Player.PlayBackStarted += new g_Player.StartedHandler(OnPlaybackStarted);
                g_Player.PlayBackEnded += new g_Player.EndedHandler(OnPlayBackEnded);
                g_Player.PlayBackStopped += new g_Player.StoppedHandler(OnPlayBackStopped);
                g_Player.Play(Path.Combine(file.Path, file.FileName));
                if (Utils.VideoExtensions.Contains(GetExtension(file.FileName)))
                {
                    g_Player.ShowFullScreenWindow();
                }
            }
        }

        protected override void OnShowContextMenu()
        {
            if (LocalEventsList.SelectedListItem != null)
            {
                Event e = LocalEventsList.SelectedListItem.AlbumInfoTag as Event;
                EventFile ef = LocalEventsList.SelectedListItem.MusicTag as EventFile;
                // The shared menu dialog is reused, so Reset clears entries left over from its
                // last use.
                Dialog.GUIDialogMenu dlg = (Dialog.GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);

                if (dlg == null)
                    return;
                dlg.Reset();

                dlg.SetHeading("Possible matches");

                dlg.Add("Play");
                dlg.Add("Event Details");
                dlg.Add("Send to Importer");

                dlg.DoModal(GUIWindowManager.ActiveWindow);

                // Matching is by label text, so these cases must keep the same strings that were
                // added above; any other label falls to default and does nothing.
                switch (dlg.SelectedLabelText)
                {
                    case "Play":
                        PlayFile(ef);
                        break;
                    case "Event Details":
                        // EventDetails takes the event through a static field and the ID through
                        // the instance, and both are set before the window is activated.
                        EventDetails ed = (EventDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.EventDetails);
                        EventDetails.Event = e;
                        ed.EventId = e.idEvent;
                        GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.EventDetails);
                        break;
                    case "Send to Importer":
                        // The file's record is removed from the database before StartImport is
                        // called on the Importer window and that window is shown.
                        db.RemoveFile(ef);
                        Importer importWin = (Importer)GUIWindowManager.GetWindow(87359);
                        importWin.StartImport();
                        GUIWindowManager.ActivateWindow(87359);
                        break;
                    default:
                        break;
                }
            }
        }

        private void OnPlaybackStarted(g_Player.MediaType type, string filename)
        {
            System.Threading.Thread.Sleep(2000);
            // Reads the event of the file that started playing; other media set nothing here.
            string file = Utils.GetFileNameWithExtension(filename);
            // Lookup is by file name with extension only, so when two files in different folders
            // share a name, the first entry found wins. No match yields the default pair, whose
            // Value is null.
            Event search = AllEvents.FirstOrDefault(e => e.Key.FileName == file).Value;
            if (search == null)
                return;
            // Each property falls back to an empty string, and the thumb goes through
            // GetLocalImage only when the event has one.
            GUIPropertyManager.SetProperty("#Play.Current.Title", !string.IsNullOrEmpty(search.strEvent) ? search.strEvent : "");
            GUIPropertyManager.SetProperty("#Play.Current.Year", !string.IsNullOrEmpty(search.strSeason) ? search.strSeason : "");
            GUIPropertyManager.SetProperty("#Play.Current.Genre", !string.IsNullOrEmpty(search.strSport) ? search.strSport : "");
            GUIPropertyManager.SetProperty("#Play.Current.Thumb", !string.IsNullOrEmpty(search.strThumb) ? MySportsPlugin.GetLocalImage(search.strThumb) : "");
            GUIPropertyManager.SetProperty("#Play.Current.Plot", !string.IsNullOrEmpty(search.strDescriptionEN) ? search.strDescriptionEN : "");
        }

        /// <summary>
        /// Every action goes to the base window unchanged, because the switch handles no action ID
        /// of its own.
        /// </summary>
        public override void OnAction(MediaPortal.GUI.Library.Action action)
        {
            switch (action.wID)
            {
                default:
                    break;
            }
            base.OnAction(action);
        }

        #endregion

        #region Setup

        #region Functions

        /// <summary>
        /// Skipped files are left out, and each remaining file is paired with its event from the
        /// database; Dictionary.Add throws ArgumentException if the same key comes twice.
        /// </summary>
        public Dictionary<EventFile, Event> GetMetadata()
        {
            Dictionary<EventFile, Event> events = new Dictionary<EventFile, Event>();
            List<EventFile> files = db.GetAllFiles();
            foreach (EventFile f in files)
            {
                if (!f.Skipped)
                    events.Add(f, GetFileMetadata(f));
            }
            return events;
        }

        /// <summary>
        /// Resolves a file to its event through the file's idEvent.
        /// </summary>
        public Event GetFileMetadata(EventFile f)
        {
            return db.GetEventById(f.idEvent);
        }

        /// <summary>
        /// Sets the #MySports.LocalEvent properties that the skin shows for the highlighted item;
        /// the item must carry an Event and an EventFile, as OnPageLoad attaches them.
        /// </summary>
        private void UpdateProperties(GUIListItem i)
        {
            Event e = i.AlbumInfoTag as Event;
            EventFile f = i.MusicTag as EventFile;

            GUIPropertyManager.SetProperty("#MySports.LocalEvent.Name", e.strEvent);
            GUIPropertyManager.SetProperty("#MySports.LocalEvent.Sport", e.strSport);
            GUIPropertyManager.SetProperty("#MySports.LocalEvent.Country", e.strCountry);
            GUIPropertyManager.SetProperty("#MySports.LocalEvent.League", e.strLeague);
            GUIPropertyManager.SetProperty("#MySports.LocalEvent.Date", e.dateEvent);
            GUIPropertyManager.SetProperty("#MySports.LocalEvent.Time", e.strTime);
            GUIPropertyManager.SetProperty("#MySports.LocalEvent.FileName", f.FileName);
        }

        #endregion

        #endregion
    
        #region Player methods

        /// <summary>
        /// True when the extension is in either the video or the audio list of Utils; PlayFile
        /// plays nothing otherwise.
        /// </summary>
        public bool ValidateExtension(string filename)
        {
            string extension = GetExtension(filename);
            bool isVideo = Utils.VideoExtensions.Contains(extension);
            bool isAudio = Utils.AudioExtensions.Contains(extension);
            if (isVideo)
            {
                return true;
            }
            if (isAudio)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text from the last dot on, dot included, so "final.part2.mkv" gives ".mkv".
        /// The name must contain a dot: without one, LastIndexOf returns -1 and Substring(-1)
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetExtension(string filename)
        {
            int i = filename.LastIndexOf('.');
            string extension = filename.Substring(i);
            return extension;
        }

        /// <summary>
        /// Handles a play that ran to its end. It leaves fullscreen, clears the #Play.Current
        /// properties set by OnPlaybackStarted, and marks the matching file watched both in
        /// AllEvents and in the database.
        /// </summary>
        public void OnPlayBackEnded(g_Player.MediaType type, string filename)
        {
            if (GUIGraphicsContext.IsFullScreenVideo)
            {
                GUIGraphicsContext.IsFullScreenVideo = false;
            }
            GUIPropertyManager.SetProperty("#Play.Current.Title", "");
            GUIPropertyManager.SetProperty("#Play.Current.Year", "");
            GUIPropertyManager.SetProperty("#Play.Current.Genre", "");
            GUIPropertyManager.SetProperty("#Play.Current.Thumb", "");
            GUIPropertyManager.SetProperty("#Play.Current.Plot", "");

            string file = Utils.GetFileNameWithExtension(filename);
            // A played file that is not in the current list is not marked.
            EventFile eventFile = AllEvents.FirstOrDefault(e => e.Key.FileName == file).Key;
            if (eventFile == null)
                return;
            eventFile.Watched = true;
            db.ChangedWatched(eventFile, true);
        }

        /// <summary>
        /// Clears the same properties as OnPlayBackEnded but leaves watched state untouched, so a
        /// file stopped early stays unwatched.
        /// </summary>
        public void OnPlayBackStopped(g_Player.MediaType type, int timeMovieStopped, string filename)
        {
            if (GUIGraphicsContext.IsFullScreenVideo)
            {
                GUIGraphicsContext.IsFullScreenVideo = false;
            }
            GUIPropertyManager.SetProperty("#Play.Current.Title", "");
            GUIPropertyManager.SetProperty("#Play.Current.Year", "");
            GUIPropertyManager.SetProperty("#Play.Current.Genre", "");
            GUIPropertyManager.SetProperty("#Play.Current.Thumb", "");
            GUIPropertyManager.SetProperty("#Play.Current.Plot", "");
        }
        #endregion
    }
}
