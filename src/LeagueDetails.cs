/*
 * Shows one league's details in a skin window: its description, badge and skin properties. A
 * single list holds its recent results, upcoming schedule or standings table. The caller sets
 * LeagueId, a numeric id as text, before the window opens; OnPageLoad looks the league up and
 * starts in the Results view. Buttons 33 to 36 refill the list and set View. View then decides
 * whether a clicked row is read as a table row that opens the team window or as an event that
 * opens the event window. Leaving the window clears the skin properties and sets the plugin level
 * back to "Leagues".
 */
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = MediaPortal.GUI.Library.Action;

namespace MySportsPlugin
{
	public class LeagueDetails : GUIWindow
	{
		/// <summary>
		/// Static, so all LeagueDetails instances share one api object.
		/// </summary>
		public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
		/// <summary>
		/// Replaced on each page load by the lookup for LeagueId, then used to fill the skin
		/// properties.
		/// </summary>
		public SportsDBAPI.League league = new SportsDBAPI.League(); //used to save SelectedLeague
		/// <summary>
		/// Converted with Convert.ToInt32 on every api call, so it must hold a number before the
		/// page loads; an empty string makes that conversion throw a FormatException.
		/// </summary>
		public string LeagueId = string.Empty;
		/// <summary>
		/// One of "Results", "Schedule" or "Table"; it tells OnClicked which type to expect in a
		/// clicked row's tag.
		/// </summary>
		public string View = string.Empty;

		[SkinControlAttribute(31)] protected GUIImage Thumb = null;
		[SkinControlAttribute(32)] protected GUITextScrollUpControl Description = null;
		[SkinControlAttribute(30)] protected GUIListControl List = null;

		public LeagueDetails()
		{
		}

		public LeagueDetails(string _leagueId)
		{
			LeagueId = _leagueId;
		}

		public override int GetID
		{
			get { return 87354; }
		}

		public override bool Init()
		{
			return Load(GUIGraphicsContext.Skin + @"\MySports.LeagueDetails.xml");
		}

		protected override void OnPageLoad()
		{
			MySportsPlugin.LevelName = "LeagueDetails";
			league = api.LookupLeague(Convert.ToInt32(LeagueId));
			// A missing English description shows a fixed text; an empty badge falls back to the
			// default genre image.
			Description.Label = league.strDescriptionEN != null ? league.strDescriptionEN : "Description unavailable";
			Thumb.FileName = string.IsNullOrEmpty(league.strBadge) ? "DefaultGenreBig.png" : MySportsPlugin.GetLocalImage(league.strBadge);

			// Results is the opening view on every visit, whatever view was shown last.
			View = "Results";
			LoadResults();
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.View", View);

			SetSkinProperties(league);
			base.OnPageLoad();
		}

		private void LoadSchedule()
		{
			List.Clear();
			var events = api.NextLeagueEvents(Convert.ToInt32(LeagueId));
			GUIListItem gEvent;

			// A null list shows one placeholder row with no tag, which OnClicked ignores.
			if (events != null)
			{
				foreach (var e in events)
				{
					gEvent = new GUIListItem();
					gEvent.Label = e.strEvent;
					gEvent.Label2 = e.strDate;
					gEvent.AlbumInfoTag = e;
					List.Add(gEvent);
				}
			}
			else
			{
				var litem = new GUIListItem();
				litem.Label = "No Data Available";
				List.Add(litem);
			}
		}

		private void LoadResults()
		{
			List.Clear();
			var events = api.LastLeagueEvents(Convert.ToInt32(LeagueId));
			GUIListItem gEvent;

			if (events != null)
			{
				foreach (var e in events)
				{
					gEvent = new GUIListItem();
					gEvent.Label = e.strEvent;
					// Scores show home first: home 2 and away 1 give "2-1".
					gEvent.Label2 = String.Format("{0}-{1}", e.intHomeScore, e.intAwayScore);
					gEvent.AlbumInfoTag = e;
					List.Add(gEvent);
				}
			}
			else
			{
				var litem = new GUIListItem();
				litem.Label = "No Data Available";
				List.Add(litem);
			}
		}

		private void LoadTeams()
		{
			List.Clear();

			var teams = api.LookupAllTeams(Convert.ToInt32(LeagueId));
			GUIListItem gTeam;

			if (teams != null)
			{
				foreach (var t in teams)
				{
					gTeam = new GUIListItem();
					gTeam.Label = t.strTeam;
					// The same local badge path fills all four image slots.
					gTeam.IconImage = MySportsPlugin.GetLocalImage(t.strTeamBadge);
					gTeam.IconImageBig = MySportsPlugin.GetLocalImage(t.strTeamBadge);
					gTeam.PinImage = MySportsPlugin.GetLocalImage(t.strTeamBadge);
					gTeam.ThumbnailImage = MySportsPlugin.GetLocalImage(t.strTeamBadge);
					gTeam.AlbumInfoTag = t;
					List.Add(gTeam);
				}

			}
			else
			{
				var litem = new GUIListItem();
				litem.Label = "No Teams Available";
				List.Add(litem);
			}
		}

		private void LoadTable()
		{
			List.Clear();
			// Uses the highest season name, such as "1516" or "2015-2016"; a league without seasons
			// gets no table.
			var season = (api.SearchSeasonsInALeague(Convert.ToInt32(LeagueId)) ?? new List<SportsDBAPI.Season>()).Select(s => s.strSeason).OrderByDescending(s => s, StringComparer.Ordinal).FirstOrDefault();
			// Ordinal sorting above compares characters, so "2015-2016" ranks over "1516" because
			// "2" is above "1".
			var table = api.LookupTable(Convert.ToInt32(LeagueId), season);
			GUIListItem gTableItem;

			if (table != null)
			{
				foreach (var t in table)
				{
					gTableItem = new GUIListItem();

					gTableItem.Label = t.name;
					// Eight stat columns, each padded to six characters: played 38 becomes four
					// spaces then "38". PadLeft never cuts, so a longer value shifts the later
					// columns right.
					gTableItem.Label2 = t.played.ToString().PadLeft(6, ' ')
										+ t.win.ToString().PadLeft(6, ' ')
										+ t.draw.ToString().PadLeft(6, ' ')
										+ t.loss.ToString().PadLeft(6, ' ')
										+ t.goalsfor.ToString().PadLeft(6, ' ')
										+ t.goalsagainst.ToString().PadLeft(6, ' ')
										+ t.goalsdifference.ToString().PadLeft(6, ' ')
										+ t.total.ToString().PadLeft(6, ' ');
					gTableItem.AlbumInfoTag = t;
					List.Add(gTableItem);
				}
			}
			else
			{
				var litem = new GUIListItem();
				litem.Label = "No Table Available";
				List.Add(litem);
			}
		}

		protected override void OnPageDestroy(int new_windowId)
		{
			// Clearing here keeps this league's fields from showing elsewhere or before the next
			// league's values are set.
			ClearSkinProperties();
			MySportsPlugin.LevelName = "Leagues";
			base.OnPageDestroy(new_windowId);
		}

		public override void OnAction(Action action)
		{
			base.OnAction(action);
		}

		protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
		{
			switch (controlId)
			{
				// Each view button refills the list and then publishes View for the skin; 35 and
				// 36 both end in the table view.
				case 33:
					View = "Results";
					LoadResults();
					GUIPropertyManager.SetProperty("#MySports.LeagueDetails.View", View);
					break;
				case 34:
					View = "Schedule";
					LoadSchedule();
					GUIPropertyManager.SetProperty("#MySports.LeagueDetails.View", View);
					break;
				case 35:
					View = "Table";
					LoadTable();
					GUIPropertyManager.SetProperty("#MySports.LeagueDetails.View", View);
					break;
				case 36:
					LoadTable();
					View = "Table";
					GUIPropertyManager.SetProperty("#MySports.LeagueDetails.View", View);
					break;
			}

			// Rows are read according to View, since each Load method tags its rows with a
			// different type.
			if (controlId == 30)
			{
				switch (View)
				{
					case "Table":
						// The "No Table Available" row has no tag and opens nothing.
						var table = List.SelectedListItem.AlbumInfoTag as SportsDBAPI.TableItem;
						if (table == null)
							break;
						// The row's teamid is converted to a number; if the team lookup returns
						// null, nothing opens.
						var team = api.LookupTeam(Convert.ToInt32(table.teamid));
						if (team != null)
						{
							MySportsPlugin.LevelName = "TeamDetails";
							// The team object and its id are set on the TeamDetails window
							// instance before activation, so they are in place when it opens.
							TeamDetails _team = (TeamDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.TeamDetails);
							_team.team = team;
							_team.TeamId = team.idTeam;
							GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.TeamDetails);
						}
						break;
					case "Results":
					case "Schedule":
						// Placeholder rows such as "No Data Available" carry no event, so the cast
						// gives null and nothing opens.
						var currEvent = List.SelectedListItem.AlbumInfoTag as SportsDBAPI.Event;
						if (currEvent != null)
						{
							MySportsPlugin.LevelName = "EventDetails";
							EventDetails _event = (EventDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.EventDetails);
							// Event is set through the EventDetails type itself, while EventId
							// goes on the fetched window instance.
							EventDetails.Event = currEvent;
							_event.EventId = currEvent.idEvent;
							GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.EventDetails);
						}
						break;
				}

			}
			base.OnClicked(controlId, control, actionType);
		}

		protected override void OnPreviousWindow()
		{
			base.OnPreviousWindow();
		}

		protected override void OnShowContextMenu()
		{
			base.OnShowContextMenu();

		}


		private void SetSkinProperties(SportsDBAPI.League league)
		{
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Name", league.strLeague);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Formed", league.intFormedYear);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Country", league.strCountry);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Gender", league.strGender);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Website", league.strWebsite);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Twitter", league.strTwitter);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Sport", league.strSport);
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Team", league.strYoutube);
		}

		private void ClearSkinProperties()
		{
			// Resets each of the eight properties SetSkinProperties writes, under the same names.
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Name", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Formed", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Country", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Gender", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Website", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Twitter", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Sport", "");
			GUIPropertyManager.SetProperty("#MySports.LeagueDetails.Team", "");
		}

	}
}
