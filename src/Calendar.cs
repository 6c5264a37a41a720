/*
 * Shows the sports events of one chosen date in a skin window, with a month grid of days, year and
 * month spins, and sport and league filter menus. The Year, Month and Day fields hold the chosen
 * date, and Sport and League hold the filters. LoadEvents reads all of them and asks the shared
 * api for that day's events. LoadCalendar rebuilds the day grid and pulls Day back inside the
 * month, so it has to run before LoadEvents, whose DateTime would otherwise throw for a day such
 * as the 31st of a 30-day month. Every click ends by rebuilding the event list, and picking an
 * event opens the event-details window.
 */
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Util;
using System;
using System.Globalization;
using Action = MediaPortal.GUI.Library.Action;

namespace MySportsPlugin
{
	public class Calendar : GUIWindow
	{
		/// <summary>
		/// Static, so every Calendar instance calls the same api object.
		/// </summary>
		public static SportsDBAPI.SportsDBAPI api = new SportsDBAPI.SportsDBAPI();
		/// <summary>
		/// The date starts as today when the window object is built and then keeps the last choice
		/// across visits; OnPageLoad resets only the filters.
		/// </summary>
		public int Day = DateTime.Now.Day;
		public int Month = DateTime.Now.Month;
		public int Year = DateTime.Now.Year;
		public string Sport = string.Empty;
		public string League = string.Empty;

		[SkinControlAttribute(50)] protected GUIThumbnailPanel CalendarFacade = null;
		[SkinControlAttribute(17)] protected GUIListControl EventList = null;
		[SkinControlAttribute(16)] protected GUISpinControl YearSpin = null;
		[SkinControlAttribute(15)] protected GUISpinControl MonthSpin = null;

		public override int GetID
		{
			get { return 87357; }
		}

		public override bool Init()
		{
			return Load(GUIGraphicsContext.Skin + @"\MySports.Calendar.xml");
		}

		public override void DeInit()
		{
			base.DeInit();
		}

		protected override void OnPageLoad()
		{
			// Filters go back to "All" on each visit, so events of every sport and league show
			// first.
			Sport = "All";
			League = "All";
			GUIPropertyManager.SetProperty("#MySports.Calendar.Sports", Sport);
			GUIPropertyManager.SetProperty("#MySports.Calendar.Leagues", League);

			LoadYears();
			LoadMonths();
			LoadCalendar();
			LoadEvents();
			base.OnPageLoad();
		}

		protected override void OnPageDestroy(int new_windowId)
		{
			base.OnPageDestroy(new_windowId);
		}

		protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
		{
			// Grid labels are the day numbers from 1 to the month's length, so the label converts
			// straight to Day.
			if (controlId == 50)
			{
				Day = Convert.ToInt32(CalendarFacade.SelectedListItem.Label);
			}
			if (controlId == 30)
			{
				FilterSports();
			}
			if (controlId == 31)
			{
				FilterLeagues();
			}
			if (controlId == 16)
			{
				OnYearChange(YearSpin.Value);
			}
			if (controlId == 15)
			{
				OnMonthChange(MonthSpin.Value);
			}
			if (controlId == 17)
			{
				// The event is set through the EventDetails type itself, while its id goes on the
				// fetched window instance, before activation.
				var currEvent = EventList.SelectedListItem.AlbumInfoTag as SportsDBAPI.Event;
				MySportsPlugin.LevelName = "EventDetails";
				EventDetails _event = (EventDetails)GUIWindowManager.GetWindow((int)SportsDBAPI.Window.EventDetails);
				EventDetails.Event = currEvent;
				_event.EventId = currEvent.idEvent;
				GUIWindowManager.ActivateWindow((int)SportsDBAPI.Window.EventDetails);
			}
			// Runs after every click, whatever the control, so date and filter changes show at
			// once.
			LoadEvents();
			base.OnClicked(controlId, control, actionType);
		}

		public override void OnAction(Action action)
		{
			base.OnAction(action);
		}

		private void LoadEvents()
		{
			EventList.Clear();
			GUIPropertyManager.SetProperty("#MySports.Calendar.Date", new DateTime(Year, Month, Day).ToLongDateString());

			// The date is sent without zero padding: the 5th of March 2016 becomes "2016-3-5". A
			// null result leaves the list empty.
			var events = api.DayEvents(String.Format("{0}-{1}-{2}", Year, Month, Day), Sport, League);
			GUIListItem gEvent;
			if (events != null)
			{
				foreach (var e in events)
				{
					gEvent = new GUIListItem();
					gEvent.Label = e.strLeague;
					gEvent.Label2 = e.strEvent;
					gEvent.IconImage = e.strSport + ".png";
					gEvent.AlbumInfoTag = e;
					EventList.Add(gEvent);
				}
			}
		}

		private void LoadCalendar()
		{
			CalendarFacade.Clear();
			// Clamps Day when the month is shorter, so Day 31 moving to April becomes 30;
			// LoadEvents depends on this.
			if (Day > DateTime.DaysInMonth(Year, Month))
			{
				Day = DateTime.DaysInMonth(Year, Month);
			}
			for (int i = 1; i <= DateTime.DaysInMonth(Year, Month); i++)
			{
				var item = new GUIListItem();
				item.Label = i.ToString();
				// Only the cell whose day, month and year all match today gets the marker image.
				if (i == DateTime.Now.Day)
				{
					if (Month == DateTime.Now.Month)
					{
						if (Year == DateTime.Now.Year)
						{
							item.IconImage = "tvguide_record_button.png";
							item.IconImageBig = "tvguide_record_button.png";
							item.PinImage = "tvguide_record_button.png";
						}
					}
				}
				CalendarFacade.Add(item);
			}

			// Month name and year are formatted with the current culture, from the first of the
			// month.
			GUIPropertyManager.SetProperty("#MySports.Calendar.Month", new DateTime(Year, Month, 1).ToString("MMMM"));
			GUIPropertyManager.SetProperty("#MySports.Calendar.Year", new DateTime(Year, Month, 1).ToString("yyyy"));
		}

		private void LoadYears()
		{
			// This range bounds the years the spin can pick. The spin shows the kept Year.
			YearSpin.SetRange(1950, 2050);
			YearSpin.Value = Year;
		}

		private void LoadMonths()
		{

			// Labels come from the invariant month names, so they are English abbreviations
			// whatever the UI culture. The labels of an earlier visit go first.
			MonthSpin.Reset();
			for (int i = 1; i <= 12; i++)
			{
				var dtinfo = new DateTimeFormatInfo();
				var monthName = dtinfo.GetAbbreviatedMonthName(i);
				MonthSpin.AddLabel(monthName, i);
			}
			// The code treats the spin Value as zero-based: March (Month 3) is set as 2, and
			// OnMonthChange adds the 1 back.
			MonthSpin.Value = Month - 1;
		}

		private void OnYearChange(int year)
		{
			Year = year;
			// Rebuilding the grid here clamps Day before OnClicked calls LoadEvents.
			LoadCalendar();
		}

		private void OnMonthChange(int month)
		{
			Month = month + 1;
			LoadCalendar();
		}

		private void FilterSports()
		{
			GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_MENU);
			if (dlg == null)
				return;
			dlg.Reset();
			dlg.SetHeading("Filter by sport");
			dlg.Add("All");
			GUIListItem sport;
			foreach (var s in api.AllSports())
			{
				sport = new GUIListItem();
				sport.Label = s.strSport;
				sport.AlbumInfoTag = s;
				dlg.Add(sport);

			}
			dlg.DoModal(GUIWindowManager.ActiveWindow);
			// Sport takes the picked label text, which can be "All"; cancelling keeps both filters.
			if (dlg.SelectedLabel == -1)
				return;
			Sport = dlg.SelectedLabelText;
			// League goes back to "All" because FilterLeagues builds its league list from the
			// chosen sport.
			League = "All";
			GUIPropertyManager.SetProperty("#MySports.Calendar.Sports", Sport);
			GUIPropertyManager.SetProperty("#MySports.Calendar.Leagues", League);
		}

		private void FilterLeagues()
		{
			// Leagues are offered only once a specific sport is chosen; otherwise an error box
			// asks for one.
			if (!String.IsNullOrEmpty(Sport) && Sport != "All")
			{
				GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_MENU);
				if (dlg == null)
					return;
				dlg.Reset();
				dlg.SetHeading("Filter by league");
				dlg.Add("All");
				// The league search is asked for "Soccer" when Sport is "Football"; other sport
				// names pass unchanged.
				var leagues = api.SearchAllLeaguesBySport(Sport == "Football" ? "Soccer" : Sport);
				GUIListItem league;
				foreach (var l in leagues)
				{
					league = new GUIListItem();
					league.Label = l.strLeague;
					dlg.Add(league);
				}
				dlg.DoModal(GUIWindowManager.ActiveWindow);
				if (dlg.SelectedLabel == -1)
					return;
				League = dlg.SelectedLabelText;
				GUIPropertyManager.SetProperty("#MySports.Calendar.Leagues", League);
			}
			else
			{
				GUIDialogOK dlgOk = (GUIDialogOK)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_OK);
				dlgOk.SetHeading("Error");
				dlgOk.SetLine(1, "Select sports first!");
				dlgOk.DoModal(GUIWindowManager.ActiveWindow);
			}
		}
	}
}
