/*
 * Imports video files from chosen folders and links each one to a sports event. StartImport runs a
 * background worker: LoadNewFiles adds unseen file names to the shared static eFiles list, then
 * ImportAsync parses each name, queries the sports API and marks each parsed file Approved,
 * NeedApprove or Error, storing approved matches in the database. When the worker ends while this
 * window is shown, LoadLocalFiles rebuilds the list control from eFiles, one item per file
 * carrying its EventFile. Clicking an item opens its event, offers a pick among stored options, or
 * walks through a manual lookup. The context menu and the folder buttons skip files, clear matches
 * and change the scanned folders.
 */
using MediaPortal.GUI.Library;
using MediaPortal.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace MySportsPlugin
{
    /// <summary>
    /// State is split: the list control and folder list belong to the instance, while the file
    /// list, database, API client and worker are static and shared by every instance.
    /// </summary>
    public class Importer : GUIWindow
    {
        #region Members

        /// <summary>
        /// Skin control ids 71, 72 and 73 bind these fields to controls in the loaded skin file,
        /// and OnClicked tests the same ids.
        /// </summary>
        [SkinControlAttribute(71)]
        protected GUIListControl LocalFiles = null;

        [SkinControlAttribute(72)]
        protected GUIButtonControl btnAddFolders = null;

        [SkinControlAttribute(73)]
        protected GUIButtonControl btnRemoveFolders = null;

        /// <summary>
        /// Cached by Instance() and created on its first call.
        /// </summary>
        private static Importer _instance = null;

        /// <summary>
        /// Root folders to scan, read from the database when the window object is constructed.
        /// OnAddFolder and OnRemoveFolder change it together with the stored folder list.
        /// </summary>
        public List<String> folders = db.GetFolders();

        public static SportsDatabase db = new SportsDatabase();
        /// <summary>
        /// Every file found by a scan, in order of discovery. The import, the list control and the
        /// folder and menu actions all read or change it.
        /// </summary>
        public static List<EventFile> eFiles = new List<EventFile>();

        public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
        /// <summary>
        /// Replaced by a new worker on each StartImport.
        /// </summary>
        public static BackgroundWorker ImporterWorker = null;

        #endregion

        #region Init

        /// <summary>
        /// Window id that StartImport and the completion handler compare with the active window
        /// before touching the cursor or the list.
        /// </summary>
        public override int GetID
        {
            get
            {
                return 87359;
            }
        }

        public override bool Init()
        {

            // The import is started first and runs on its worker while the skin file loads. Init
            // returns the result of Load.
            StartImport();

            return Load(GUIGraphicsContext.Skin + @"\MySports.Importer.xml");
        }

        public override void DeInit()
        {
            base.DeInit();
        }

        #endregion

        #region Core Functions

        /// <summary>
        /// Returns the cached window, creating it on the first call.
        /// </summary>
        public static Importer Instance()
        {
            if (_instance == null)
                _instance = new Importer();
            return _instance;
        }

        public void StartImport()
        {
            // The wait cursor is shown only while this window is active.
            // The completion handler hides it under the same test.
            if (GUIWindowManager.ActiveWindow == GetID)
            {
                GUIWaitCursor.Init();
                GUIWaitCursor.Show();
            }

            // A fresh worker on each call. DoWork runs importer_DoWork, and
            // importer_RunWorkerCompleted follows when the work ends or throws.
            ImporterWorker = new BackgroundWorker();
            ImporterWorker.WorkerSupportsCancellation = true;
            ImporterWorker.WorkerReportsProgress = true;
            ImporterWorker.DoWork += new DoWorkEventHandler(importer_DoWork);
            ImporterWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(importer_RunWorkerCompleted);
            ImporterWorker.RunWorkerAsync();
            ImporterWorker.Dispose();
        }

        void importer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed scan, such as a missing folder, is logged.
            if (e.Error != null)
                Log.Error(e.Error);
            // The list is rebuilt only while this window is shown. Otherwise OnPageLoad rebuilds
            // it when the window next opens.
            if (GUIWindowManager.ActiveWindow == GetID)
            {
                LoadLocalFiles();
                GUIWaitCursor.Hide();
                GUIWaitCursor.Dispose();
            }
        }

        void importer_ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            GUIWaitCursor.Hide();
            GUIWaitCursor.Dispose();
        }

        void importer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so an exception here reaches the completion handler as
            // e.Error.
            ImportAsync();
        }

        private void ImportAsync()
        {
            // New files are gathered first so they are matched in this same pass.
            LoadNewFiles();

            // Every entry in the static eFiles list is parsed and looked up again on each import,
            // not just the files added by LoadNewFiles. The options list is reset first, so
            // results never pile up across runs. A copy is walked, as the window may change the
            // list meanwhile.
            foreach (EventFile ef in eFiles.ToList())
            {
                var parser = new FileParser();
                ef.options = new List<SportsDBAPI.Event>();
                // The extension is dropped so the parser sees only the name. A null match leaves
                // the entry untouched apart from its now empty options list.
                var match = parser.MatchFile(Path.GetFileNameWithoutExtension(ef.FileName));

                if (match != null)
                {
                    var league = match.Groups["League"].Value;
                    var year = match.Groups["Year"].Value;
                    var month = match.Groups["Month"].Value;
                    var day = match.Groups["Day"].Value;
                    var team1 = match.Groups["Team1"].Value;
                    var team2 = match.Groups["Team2"].Value;
                    var strEvent = match.Groups["Event"].Value;
                    string strFilename1 = null;
                    string strFilename2 = null;
                    // Both team orders are tried, as the name doesn't say which side is at home.
                    // League L, date parts Y, M, D and teams A and B give "L Y-M-D A vs B" and "L
                    // Y-M-D B vs A". Without a league, day or first team, both stay null and no
                    // file-name search is made.
                    if (!string.IsNullOrEmpty(league) && !string.IsNullOrEmpty(day) && !string.IsNullOrEmpty(team1))
                    {
                        strFilename1 = (league.Trim() + " " + year + "-" + month + "-" + day + " " + team1.Trim() + " vs " + team2.Trim());
                        strFilename2 = (league.Trim() + " " + year + "-" + month + "-" + day + " " + team2.Trim() + " vs " + team1.Trim());
                    }

                    // A null result from the API is skipped rather than added.
                    var byFileName1 = !string.IsNullOrEmpty(strFilename1) ? api.SearchEventByFileName(strFilename1) : new List<SportsDBAPI.Event>();
                    if (byFileName1 != null)
                        ef.options.AddRange(byFileName1);

                    var byFileName2 = !string.IsNullOrEmpty(strFilename2) ? api.SearchEventByFileName(strFilename2) : new List<SportsDBAPI.Event>();
                    if (byFileName2 != null)
                        ef.options.AddRange(byFileName2);
                    
                    // A single hit from the two file-name searches settles the match: the full
                    // event is fetched by id and stored with the file, and the broader search is
                    // skipped. Zero or several hits fall through.
                    if (ef.options.Count == 1)
                    {
                        ef.idEvent = ef.options.First().idEvent;
                        ef.status = Status.Approved;
                        db.AddEvent(api.LookupEvent(Convert.ToInt32(ef.idEvent)));
                        db.AddFile(ef);
                        continue;
                    }
                    
                    // The broader search gathers candidate leagues by name, every event on the
                    // parsed date, and teams for each side by full name plus abbreviation, then
                    // lets ApproveData combine them.
                    var leagues = PossibleLeagues(league);
                    var dayevents = api.DayEvents(String.Format("{0}-{1}-{2}", year, month, day));
                    var searchTeamName1 = !string.IsNullOrEmpty(match.Groups["Team1"].Value) ? api.SearchTeamsByName(match.Groups["Team1"].Value) : new List<SportsDBAPI.Team>();

                    var searchTeamShort1 = !string.IsNullOrEmpty(match.Groups["Team1Abbr"].Value) ? api.SearchTeamsByShortName(match.Groups["Team1Abbr"].Value) : new List<SportsDBAPI.Team>();

                    // Name and abbreviation results are merged into one list that is never null,
                    // even when the API returns null for either search, because ApproveData
                    // iterates these lists.
                    if (searchTeamName1 != null)
                        searchTeamName1.AddRange(searchTeamShort1 != null ? searchTeamShort1 : new List<SportsDBAPI.Team>());
                    else
                        searchTeamName1 = new List<SportsDBAPI.Team>(searchTeamShort1 != null ? searchTeamShort1 : new List<SportsDBAPI.Team>());


                    var searchTeamName2 = !string.IsNullOrEmpty(match.Groups["Team2"].Value) ? api.SearchTeamsByName(match.Groups["Team2"].Value) : new List<SportsDBAPI.Team>();

                    var searchTeamShort2 = !string.IsNullOrEmpty(match.Groups["Team2Abbr"].Value) ? api.SearchTeamsByShortName(match.Groups["Team2Abbr"].Value) : new List<SportsDBAPI.Team>();

                    if (searchTeamName2 != null)
                        searchTeamName2.AddRange(searchTeamShort2 != null ? searchTeamShort2 : new List<SportsDBAPI.Team>());
                    else
                        searchTeamName2 = new List<SportsDBAPI.Team>(searchTeamShort2 != null ? searchTeamShort2 : new List<SportsDBAPI.Team>());
                    var eventsByName = !string.IsNullOrEmpty(strEvent) ? api.SearchEventByName(strEvent) : new List<SportsDBAPI.Event>();

                    var approved = ApproveData(leagues, dayevents, searchTeamName1, searchTeamName2, eventsByName);
                    // One result approves and stores the file as above. None marks it Error while
                    // options keep whatever the file-name searches found. Several leave the choice
                    // to the user in OnClicked.
                    switch (approved.Count)
                    {
                        case 1:
                            ef.options = approved;
                            ef.idEvent = ef.options.First().idEvent;
                            ef.status = Status.Approved;
                            db.AddEvent(api.LookupEvent(Convert.ToInt32(ef.idEvent)));
                            db.AddFile(ef);
                            break;
                        case 0:
                            ef.status = Status.Error;
                            break;
                        default:
                            ef.options = approved;
                            ef.status = Status.NeedApprove;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks each video extension, then each root folder recursively, adding an EventFile for
        /// each file name not yet known. The outer loop is by extension, so every folder tree is
        /// scanned once per extension. The number added is published to the skin, and nothing is
        /// written to the database here.
        /// </summary>
        public void LoadNewFiles()
        {
            int newFiles = 0;
            var localFiles = db.GetAllFiles();
            foreach (string ext in MediaPortal.Util.Utils.VideoExtensions)
            {
                // A copy, as the folder buttons can change the list during a scan.
                foreach (string folder in folders.ToList())
                {
                    // A missing or unreadable root folder throws out of the worker, so the
                    // remaining folders and the whole matching step are skipped for that run.
                    foreach (string file in Directory.GetFiles(folder, "*" + ext, SearchOption.AllDirectories))
                    {
                        var filename = new FileInfo(file).Name;
                        // Known files are matched by name only. A file whose name is already
                        // stored or listed is skipped, whatever folder it is in.
                        if (localFiles.Select(f => f.FileName).Contains(filename) || eFiles.Exists(f => f.FileName == filename))
                            continue;
                        var ef = new EventFile();
                        ef.Added = DateTime.Now.Ticks;
                        // Path records the root folder, not the subfolder that holds the file.
                        // OnRemoveFolder drops files by this value.
                        ef.Path = folder;
                        ef.FileName = filename;
                        eFiles.Add(ef);
                        newFiles++;
                    }
                }
            }
            GUIPropertyManager.SetProperty("#MySports.Importer.NewFiles", newFiles.ToString());
        }

        #endregion

        #region Overrides

        protected override void OnPageLoad()
        {
            // The list is rebuilt each time the window opens, so it reflects imports that finished
            // while it was hidden.
            LoadLocalFiles();
            base.OnPageLoad();
        }

        /// <summary>
        /// Rebuilds the list from scratch, one item per entry in eFiles, with an icon and second
        /// label chosen by status.
        /// </summary>
        private void LoadLocalFiles()
        {
            LocalFiles.Clear();

            // A copy, as the import may be adding files on its worker thread.
            foreach (var ef in eFiles.ToList())
            {
                var item = new GUIListItem();
                item.Label = ef.FileName;
                switch (ef.status)
                {
                    case Status.Error:
                        item.IconImage = "mysports_error.png";
                        item.Label2 = "No matches";
                        break;
                    case Status.Processing:
                        item.IconImage = "mysports_processing.png";
                        break;
                    case Status.NeedApprove:
                        item.IconImage = "mysports_needinput.png";
                        item.Label2 = "Select possible matches";
                        break;
                    case Status.Approved:
                        item.IconImage = "mysports_done.png";
                        // An approved file's event must already be stored: First throws if no
                        // stored event has its id. Label2 joins league, date and event name with
                        // "|".
                        var events = db.GetAllEvents();
                        var eventInfo = events.First(f => f.idEvent == ef.idEvent);
                        item.Label2 = eventInfo.strLeague + "|" + eventInfo.dateEvent + "|" + eventInfo.strEvent;
                        break;
                }
                // The EventFile rides on the item so the selection, click, menu and lookup
                // handlers can get back to it. The options list rides along in TVTag.
                item.AlbumInfoTag = ef;
                item.MusicTag = ef.match;
                item.TVTag = ef.options;
                item.OnItemSelected += item_OnItemSelected;
                LocalFiles.Add(item);
            }
        }

        /// <summary>
        /// For a matched file, shows the stored event's fanart or, when it has none, the four
        /// fanart images of its league fetched from the API. The item's label is published as the
        /// Name property in every case.
        /// </summary>
        void item_OnItemSelected(GUIListItem item, GUIControl parent)
        {
            var ef = item.AlbumInfoTag as EventFile;
            if (!string.IsNullOrEmpty(ef.idEvent))
            {
                var ev = db.GetEventById(ef.idEvent);
                var fanart = ev.strFanart;
                if (!string.IsNullOrEmpty(fanart))
                    MySportsPlugin.SetFanart(fanart);
                else
                {
                    var league = api.LookupLeague(Convert.ToInt32(ev.idLeague));
                    var fanarts = new string[] { league.strFanart1, league.strFanart2, league.strFanart3, league.strFanart4 };
                    MySportsPlugin.SetFanart(fanarts, 4);
                }
            }

            GUIPropertyManager.SetProperty("#MySports.Importer.Name", item.Label);
        }

       
        protected override void OnPageDestroy(int new_windowId)
        {
            base.OnPageDestroy(new_windowId);
        }


        /// <summary>
        /// Skip and Clear are offered only with a selected item, and Clear only for a matched one,
        /// so the handlers below can read SelectedListItem again.
        /// </summary>
        protected override void OnShowContextMenu()
        {
            var dlg = (MediaPortal.Dialogs.GUIDialogMenu)GUIWindowManager.GetWindow((int) GUIWindow.Window.WINDOW_DIALOG_MENU);
            if (dlg == null) return;

            dlg.Reset();
            dlg.SetHeading("Select Action");
            if (LocalFiles.SelectedListItem != null)
            {
                dlg.Add("Skip");
                var ef = LocalFiles.SelectedListItem.AlbumInfoTag as EventFile;
                if (!string.IsNullOrEmpty(ef.idEvent))
                {
                    dlg.Add("Clear Matched Event");
                }
            }
           
            dlg.DoModal(GUIWindowManager.ActiveWindow);

            if (dlg.SelectedLabelText == "Skip")
            {
                var ef = LocalFiles.SelectedListItem.AlbumInfoTag as EventFile;
                // The file is stored with its flag set, and the skipped state is then recorded in
                // the database as well.
                ef.Skipped = true;
                db.AddFile(ef);
                db.ChangedSkipped(ef, true);
            }

            if (dlg.SelectedLabelText == "Clear Matched Event")
            {
                var ef = LocalFiles.SelectedListItem.AlbumInfoTag as EventFile;
                // The stored file row is deleted, and the listed entry goes back to Error with an
                // empty event id, so a later click leads to the option pick or the manual lookup.
                // The entry is found by name, which LoadNewFiles keeps unique in eFiles.
                db.RemoveFile(ef);
                eFiles.Find(e => e.FileName == ef.FileName).idEvent = "";
                eFiles.Find(e => e.FileName == ef.FileName).status = Status.Error;
            }
        }

        /// <summary>
        /// Control ids follow the SkinControl attributes: 72 adds a folder, 73 removes one and 71
        /// is the file list. The base handler runs afterwards in every case.
        /// </summary>
        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            // Handle folder button presses
            if (controlId == 72)
            {
                OnAddFolder("");
            }
            if (controlId == 73)
            {
                OnRemoveFolder();
            }

            //Event Details
            if (controlId == 71)
            {
                
                var ef = LocalFiles.SelectedListItem.AlbumInfoTag as EventFile;
                var matches = ef.options;

                if (!string.IsNullOrEmpty(ef.idEvent))
                {
                    //Show Event Details
                    var details = (EventDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.EventDetails);
                    // The event goes into the static EventDetails.Event and the id onto the window
                    // before activation, so the details window has its data when it opens.
                    EventDetails.Event = api.LookupEvent(Convert.ToInt32(ef.idEvent));
                    details.EventId = ef.idEvent;
                    GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.EventDetails);
                }
                
                // Several stored options offer a pick list. Otherwise the user walks through a
                // manual search by sport, league, season and event. A matched file only opens its
                // event.
                else if (matches.Count > 1)
                {
                    var dlg = (MediaPortal.Dialogs.GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
                    if (dlg == null) return;

                    dlg.Reset();
                    dlg.SetHeading("Possible matches");
                    foreach (var possible in matches)
                    {
                        var opt = new GUIListItem();
                        opt.Label = possible.strEvent;
                        opt.AlbumInfoTag = possible;
                        dlg.Add(opt);
                    }
                    dlg.DoModal(GUIWindowManager.ActiveWindow);

                    var selectedEvent = dlg.SelectedLabelText;
                    if (!string.IsNullOrEmpty(selectedEvent))
                    {
                        // The pick is mapped back by event name, so with two options of the same
                        // name the first is taken. The option object itself is stored, without a
                        // fresh lookup by id.
                        var sEvent = matches.First(e => e.strEvent == selectedEvent);
                        ef.idEvent = sEvent.idEvent;
                        ef.status = Status.Approved;
                        db.AddEvent(sEvent);
                        db.AddFile(ef);
                        LocalFiles.SelectedListItem.IconImage = "mysports_done.png";
                        // Refreshes fanart and name for the newly matched item.
                        item_OnItemSelected(LocalFiles.SelectedListItem, LocalFiles);
                    }
                }
                else
                {
                    FullLookup();
                }

            }

            base.OnClicked(controlId, control, actionType);
        }

        /// <summary>
        /// Removing a folder deletes it from the database and the in-memory list and drops every
        /// listed file whose root Path is that folder, then rebuilds the list.
        /// </summary>
        private void OnRemoveFolder()
        {
            var dlg = (MediaPortal.Dialogs.GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
            if (dlg == null) return;

            dlg.Reset();
            dlg.SetHeading("Select Folder to remove");
            foreach (var folder in folders)
            {
                dlg.Add(folder);
            }
            dlg.DoModal(GUIWindowManager.ActiveWindow);
            var selectedfolder = dlg.SelectedLabelText;
            if (!string.IsNullOrEmpty(selectedfolder))
            {
                db.RemoveFolder(selectedfolder);
                folders.RemoveAll(f => f == selectedfolder);
                eFiles.RemoveAll(e => e.Path == selectedfolder);
                LoadLocalFiles();
            }
        }

        /// <summary>
        /// Browses one folder level per dialog: an empty path lists the drives, and any other path
        /// lists its subfolders by full path. Choosing an entry calls this method again with that
        /// path. Pressing the button adds the highlighted entry as a scan root and starts an
        /// import.
        /// </summary>
        private void OnAddFolder(string CurrentFolder)
        {
            var dlg = (MediaPortal.Dialogs.GUIDialogSelect)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_SELECT);
            if (dlg == null) return;

            dlg.Reset();
            dlg.SetHeading("Select Folder to add");
            dlg.EnableButton(true);
            dlg.SetButtonLabel("OK");
            if (string.IsNullOrEmpty(CurrentFolder))
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                // Add All Available Drives
                foreach (DriveInfo drivesList in allDrives)
                {
                    dlg.Add(drivesList.Name);
                }
            }
            else
            {
                // Add Sub Folders; a drive that is not ready or a folder that can't be read lists
                // none.
                try
                {
                    string[] subFolders = Directory.GetDirectories(CurrentFolder);
                    foreach (string subFolder in subFolders)
                    {
                        dlg.Add(subFolder);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Log.Error(e);
                }
            }
            dlg.MarkSelectedItemOnButton = true;
            dlg.DoModal(GUIWindowManager.ActiveWindow);

            // If No Option was Selected, Return
            if (dlg.SelectedLabel == -1)
            {
                return;
            }

            // If the Button was Pressed, Add the Folder and Import; otherwise
            // Recursively Call Self with the Selected Path

            var SelectedLabel = dlg.SelectedLabelText;
            if (dlg.IsButtonPressed)
            {
                // The new root is added to both the in-memory list and the database before the new
                // scan, so LoadNewFiles walks it in this run.
                folders.Add(dlg.SelectedItemLabelTextNoFocus);
                db.AddFolder(dlg.SelectedItemLabelTextNoFocus);
                StartImport();
            }
            else if (!string.IsNullOrEmpty(SelectedLabel))
            {
                OnAddFolder(SelectedLabel);
            }
            else
            {
                return;
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Leads the user through four menus, sport, league, season and event, each filled from the
        /// API using the previous pick, and builds the item's second label along the way, such as
        /// "League|Season | date | Event". Label2 is cleared first, so a lookup abandoned at the
        /// league step leaves it blank.
        /// </summary>
        private void FullLookup()
        {
            var idx = LocalFiles.SelectedListItemIndex;
            var selected = LocalFiles.SelectedListItem;
            selected.Label2 = string.Empty;
            var dlg = (MediaPortal.Dialogs.GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
            if (dlg == null) return;

            dlg.Reset();
            dlg.SetHeading("Select Sport");
            foreach (var sport in api.AllSports())
            {
                var opt = new GUIListItem();
                opt.Label = sport.strSport;
                opt.AlbumInfoTag = sport;
                dlg.Add(opt);
            }
            dlg.DoModal(GUIWindowManager.ActiveWindow);

            var sportVal = dlg.SelectedLabelText;

            //Get Leagues by Sport
            dlg.Reset();
            dlg.SetHeading("Select League");
            //Handle the API Sport name chang from soccer to Football
            var leagues = api.SearchAllLeaguesBySport(sportVal == "Football" ? "Soccer" : sportVal);
            foreach (var league in leagues)
            {
                var opt = new GUIListItem();
                opt.Label = league.strLeague;
                opt.AlbumInfoTag = league;
                dlg.Add(opt);
            }
            dlg.DoModal(GUIWindowManager.ActiveWindow);

            var leagueVal = dlg.SelectedLabelText;
            // SelectedId is taken as one-based against the order the entries were added, so the
            // third entry maps to leagues[2]. A value below 1 means nothing was chosen, and the
            // lookup ends.
            var selectedLeague = dlg.SelectedId < 1 ? null : leagues[dlg.SelectedId - 1];
            if (selectedLeague == null) return;
            if (!string.IsNullOrEmpty(leagueVal))
            {
                selected.Label2 += leagueVal;
            }

            // Get Seasons

            dlg.Reset();
            dlg.SetHeading("Select Season");
            var seasons = api.SearchSeasonsInALeague(Convert.ToInt32(selectedLeague.idLeague));
            foreach (var season in seasons)
            {
                var opt = new GUIListItem();
                opt.Label = season.strSeason;
                opt.AlbumInfoTag = season;
                dlg.Add(opt);
            }
            dlg.DoModal(GUIWindowManager.ActiveWindow);

            var seasonVal = dlg.SelectedLabelText;
            if (!string.IsNullOrEmpty(seasonVal))
            {
                selected.Label2 = selected.Label2 + "|" + seasonVal;
            }
            // Get Events

            dlg.Reset();
            dlg.SetHeading("Select Event");
            // When no season was chosen, an empty season value is passed on as it is.
            var events = api.SeasonEvents(Convert.ToInt32(selectedLeague.idLeague), seasonVal );
            foreach (var eventVal in events)
            {
                var opt = new GUIListItem();
                opt.Label = eventVal.strEvent;
                opt.Label2 = eventVal.dateEvent;
                opt.AlbumInfoTag = eventVal;
                dlg.Add(opt);
            }
            dlg.DoModal(GUIWindowManager.ActiveWindow);

            var eventValue = dlg.SelectedLabelText;
            var selectedEvent = dlg.SelectedId < 1 ? null : events[dlg.SelectedId - 1];

            //Select the Event & add to Database
            if (!string.IsNullOrEmpty(eventValue))
            {
                // The chosen event is stored as returned by the season query, without a lookup by
                // id, then the file is stored and the item is marked done and refreshed.
                if (selectedEvent == null) return;
                var ef = selected.AlbumInfoTag as EventFile;
                 selected.Label2 += " | " + selectedEvent.dateEvent + " | " + eventValue;
                 ef.idEvent = selectedEvent.idEvent;
                 ef.status = Status.Approved;
                db.AddEvent(selectedEvent);
                db.AddFile(ef);
                selected.IconImage = "mysports_done.png";
                item_OnItemSelected(selected, LocalFiles);   
            }
            
        }

        /// <summary>
        /// Candidate leagues are all leagues whose name contains the parsed league text, compared
        /// case-sensitively: the text "Premier" matches any league name containing "Premier" but
        /// not "premier".
        /// </summary>
        private List<SportsDBAPI.League> PossibleLeagues(string league)
        {
            var leagues = api.AllLeagues();
            var newLeagues = new List<SportsDBAPI.League>();
            var matchingLeagues = leagues.Where(l => l.strLeague.Contains(league));
            newLeagues.AddRange(matchingLeagues);

            return newLeagues;
        }

        /// <summary>
        /// Combines search results into candidate events. Null lists count as empty, and which of
        /// the five non-overlapping cases runs depends on which inputs are empty. Any other mix,
        /// such as no league and no day with only one team side found, returns an empty list, which
        /// the caller marks Error.
        /// </summary>
        private List<SportsDBAPI.Event> ApproveData(List<SportsDBAPI.League> leagues, List<SportsDBAPI.Event> days, List<SportsDBAPI.Team> team1,
                                     List<SportsDBAPI.Team> team2, List<SportsDBAPI.Event> events)
        {
            var leaguesCount = leagues != null ? leagues.Count() : 0;
            var daysCount = days != null ? days.Count() : 0;
            var team1Count = team1 != null ? team1.Count() : 0;
            var team2Count = team2 != null ? team2.Count() : 0;
            var eventCount = events != null ? events.Count() : 0;

            var tmpResults = new List<SportsDBAPI.Event>();

            // The triple team test is true whenever at least one team list is non-empty.
            if (leaguesCount > 0 & daysCount > 0)
            {
                if ((team1Count > 0 & team2Count > 0) || (team1Count > 0 & team2Count == 0) || (team1Count == 0 & team2Count > 0))
                {
                    // Day events are narrowed to each candidate league. Events where a Team1
                    // candidate plays home or away are added first, then Team2 events not already
                    // present.
                    foreach (var league in leagues)
                    {
                        var eLeague = days.Where(d => d.idLeague == league.idLeague);
                        foreach (SportsDBAPI.Team t1 in team1)
                        {
                            tmpResults.AddRange(eLeague.Where(t => t.idHomeTeam == t1.idTeam));
                            tmpResults.AddRange(eLeague.Where(t => t.idAwayTeam == t1.idTeam));
                        }
                        foreach (SportsDBAPI.Team t2 in team2)
                        {
                            var exists1 = eLeague.Where(t => t.idHomeTeam == t2.idTeam);
                            var exists2 = eLeague.Where(t => t.idAwayTeam == t2.idTeam);
                            // A lazy query over tmpResults, so each Contains also sees items added
                            // earlier in this loop, and a Team2 event is added only once.
                            var eventValues = tmpResults.Select(e => e.idEvent);
                            foreach (SportsDBAPI.Event item in exists1.Concat(exists2))
                            {
                                if (!eventValues.Contains(item.idEvent))
                                    tmpResults.Add(item);
                            }
                        }
                    }
                }
            }
            // With no league but a day list, only Team1 is matched, or Team2 when Team1 found no
            // team.
            if (leaguesCount == 0 & daysCount > 0)
            {
                if ((team1Count > 0 & team2Count > 0) || (team1Count > 0 & team2Count == 0) || (team1Count == 0 & team2Count > 0))
                {

                    foreach (SportsDBAPI.Team t1 in team1Count > 0 ? team1 : team2)
                    {
                        tmpResults.AddRange(days.Where(t => t.idHomeTeam == t1.idTeam));
                        tmpResults.AddRange(days.Where(t => t.idAwayTeam == t1.idTeam));
                    }
                }
            }
            if (leaguesCount > 0 & daysCount == 0)
            {
                if ((team1Count > 0 & team2Count > 0) || (team1Count > 0 & team2Count == 0) || (team1Count == 0 & team2Count > 0))
                {
                    // Only teams whose league is among the candidates are paired. Every ordered
                    // pair of distinct teams is searched as "A_vs_B", so three teams mean six API
                    // calls.
                    var teamUnion = team1.Union(team2);
                    var teamsInLeagues = teamUnion.Where(t => leagues.Select(l => l.idLeague).Contains(t.idLeague));

                    foreach (SportsDBAPI.Team t1 in teamsInLeagues)
                    {
                        foreach (SportsDBAPI.Team t2 in teamsInLeagues)
                        {
                            if (!t1.idTeam.Equals(t2.idTeam))
                            {
                                var searchTxt = t1.strTeam + "_vs_" + t2.strTeam;
                                var eventsByTeam = api.SearchEventByName(searchTxt);
                                if (eventsByTeam != null)
                                {
                                    tmpResults.AddRange(eventsByTeam);
                                }
                            }
                        }
                    }
                    var joinedResults = teamsInLeagues.Join(leagues, t => t.idLeague, l => l.idLeague, (t, l) => new Tuple<SportsDBAPI.League, SportsDBAPI.Team>(l, t));
                }
                    
            }
            // With a league and a day but no team, every event that day in a candidate league is a
            // result.
            if (leaguesCount > 0 & daysCount > 0 & team1Count == 0 & team2Count == 0)
            {
                tmpResults.AddRange(days.Where(d => leagues.Select(l => l.idLeague).Contains(d.idLeague)));
            }
            // Without a league or a day, both team sides must be found. The same pairwise name
            // search then runs over all teams with no league filter.
            if (leaguesCount == 0 & daysCount == 0 & team1Count > 0 & team2Count > 0)
            {
                var teamUnion = team1.Union(team2);
                
                foreach (SportsDBAPI.Team t1 in teamUnion)
                {
                    foreach (SportsDBAPI.Team t2 in teamUnion)
                    {
                        if (!t1.idTeam.Equals(t2.idTeam))
                        {
                            var searchTxt = t1.strTeam + "_vs_" + t2.strTeam;
                            var eventsByTeam = api.SearchEventByName(searchTxt);
                            if (eventsByTeam != null)
                            {
                                tmpResults.AddRange(eventsByTeam);
                            }
                        }
                    }
                }
            }

                return tmpResults;
            }

        #endregion
    }
}
