/*
 * Shows a list of live scores, one row per match with both team names, the score and both team
 * badges, fetched fresh each time the page opens. When no scores come back, a notification appears
 * and the window steps back.
 */
using System;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;
using SportsDBAPI;
using MediaPortal.Dialogs;

namespace MySportsPlugin
{
    public class LiveScores : GUIWindow
    {
        [SkinControlAttribute(31)]
        protected GUIListControl ScoresList = null;


        public override int GetID
        {
            // This ID is what GUIWindowManager uses to find and activate the window.
            get { return 87350; }
        }

        public override  bool Init()
        {
            return Load(GUIGraphicsContext.Skin + @"\MySports.LiveScores.xml");
        }


        public override void DeInit()
        {
            base.DeInit();
        }

        protected override void OnPageLoad()
        {
            ScoresList.Clear();


            // A new API client is made on each page load rather than sharing the static one in
            // EventDetails.
            var api = new SportsDBAPI.SportsDBAPI();
            var scores = api.GetLiveScores();

            // A null result and an empty list are handled the same way.
            if (scores == null || scores.Count == 0)
            {
                GUIDialogNotify pDlgNotify = (GUIDialogNotify)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_NOTIFY);

                if (pDlgNotify != null)
                {
                    pDlgNotify.Reset();
                    pDlgNotify.ClearAll();
                    pDlgNotify.SetHeading("LiveScores");
                    pDlgNotify.SetText("No Live Events!");
                    // DoModal blocks until the notice is closed, so the step back below happens
                    // only after that.
                    pDlgNotify.DoModal(GUIWindowManager.ActiveWindow);
                }

                //return to previous window
                GUIWindowManager.ShowPreviousWindow();
                // Returns before base.OnPageLoad, since the window is being left anyway.
                return;
            }


            foreach (var match in scores)
            {
                var item = new GUIListItem();
                item.Label = match.HomeTeam;
                item.Label2 = match.AwayTeam;
                // Builds the score text, for example "2 : 1" for 2 and 1 goals.
                item.Label3 = match.HomeGoals + " : " + match.AwayGoals;
                // Two team lookups per match, home then away. A non-numeric team ID throws here.
                item.PinImage = MySportsPlugin.GetLocalImage(api.LookupTeam(Convert.ToInt32(match.HomeTeam_Id)).strTeamBadge);
                item.IconImage = MySportsPlugin.GetLocalImage(api.LookupTeam(Convert.ToInt32(match.AwayTeam_Id)).strTeamBadge);
                // The whole match object is kept on the row.
                item.AlbumInfoTag = match;
                ScoresList.Add(item);
            }

            base.OnPageLoad();
        }

        protected override void OnPageDestroy(int new_windowId)
        {


            base.OnPageDestroy(new_windowId);
        }
    }
}
