using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MySportsPlugin
{
	/// <summary>
	/// Extracts league, date, round and team names from a recording's file name.
	/// </summary>
	class FileParser
	{
		public List<string> Templates
		{
			get
			{
				// The first template that matches wins, so the order runs from the strict
				// abbreviation forms down to the catch-all "league season event". Put new, more
				// specific patterns before the looser ones.
				return new List<string>() 
				{ 
                    @"(?<League>\w{3,4})\s(?<Year>(?:\d{4}|\d{2}))\s?(?<Month>\d{1,2})\s?(?<Day>\d{1,2})\s(?<Team1Abbr>.{2,3})(\s?)(vs|VS|@)(\.?)(\s?)(?<Team2Abbr>.{2,3})\s?.*",
                    @"(?<League>\w{3,4})\s(?<Round>.*)((?<Year>(?:\d{4}|\d{2}))\s(?<Month>\d{1,2})\s(?<Day>\d{1,2})|(?<Year>\d{4})(?<Month>\d{2})(?<Day>\d{2}))\s(?<Team1Abbr>.{2,3})(\s?)(vs|VS|@)(\.?)(\s?)(?<Team2Abbr>.{2,3})\s?.*",
                    @"(?<League>\w{3,4})\s((?<Year>(?:\d{4}|\d{2}))\s(?<Month>\d{1,2})\s(?<Day>\d{1,2})|(?<Year>\d{4})(?<Month>\d{2})(?<Day>\d{2}))\s?(?<Round>.*)\s(?<Team1Abbr>.{2,3})(\s?)(vs|VS|@)(\.?)(\s?)(?<Team2Abbr>.{2,3})\s?.*",
                    @"(?<League>.*)\s(?<Year>(?:\d{4}|\d{2}))\s(?<Month>\d{1,2})\s(?<Day>\d{1,2})\s(?<Team1>.*)\s?(vs|VS|@)(\.?)\s?(?<Team2>.*)",
					@"(?<League>.*)\s(?<Day>\d{1,2})(-|\s)(?<Month>\d{1,2})(-|\s)(?<Year>(?:\d{4}|\d{2}))\s(?<Team1>.*)(vs|VS|@)(\.?)\s(?<Team2>.*)",
					@"(?<League>.*)\s(?<Season>(?:\d{4}))\s(?<Team1>.*)(vs|VS|@)(\.?)\s(?<Team2>.*)",
                    @"(?<League>.*)\s(?<Season>(?:\d{4}))\s(?<Event>.*)"
					
				};
			}
		}

		/// <summary>
		/// Release tags are cut from the first tag to the end of the name, so that trailing quality
		/// and codec text cannot leak into team names. A tag is a whole word, so "Saturday" or
		/// "Palace" keep their letters, and a hyphen in a tag is written as the space it becomes.
		/// </summary>
		public List<string> Replacements
		{
			get
			{
				return new List<string>() 
				{ 
					@"\s+\d+(i|p|fps).*",
					@"\s+(" +
					@"HDTV|" +
					@"PDTV|" +
					@"IPTV|" +
					@"Sat|" +
					@"SAT|" +
					@"WEB|" +
					@"BD|" +
					@"Blu Ray|" +
					@"DSR|" +
					@"PPV|" +
					@"DVD|" +
					@"TVRip|" +
					@"TV Rip|" +
					@"VHSRip|" +
					@"Bluray|" +
					@"BRRip|" +
                    @"HDDVD" +
					@")\b.*",
					@"\s+(" +
					@"H.264|" +
					@"x264|" +
					@"x265|" +
					@"h.265|" +
					@"H265|" +
					@"H264|" +
					@"XviD|" +
					@"Xvid|" +
					@"MPEG|" +
					@"VC 1|" +
					@"HEVC" +
					@")\b.*",
					@"\s+(" +
					@"REPACK|" +
					@"UNCUT|" +
					@"WS|" +
					@"FS|" +
					@"DL|" +
					@"PROPER|" +
					@"PAL|" +
					@"NTSC|" +
					@"REPACK|" +
					@"RERip" +
					@")\b"
				};
			}
		}

		/// <summary>
		/// Returns the first template match, or null when none matches.
		/// </summary>
		public Match MatchFile(string filename)
		{
			// Separators become single spaces before matching. For example,
			// "NBA.2016.03.05.LAL.vs.BOS.720p.HDTV" becomes "NBA 2016 03 05 LAL vs BOS 720p HDTV",
			// and the first replacement then drops " 720p HDTV".
			var text = Regex.Replace(filename.Replace('.', ' ').Replace('-', ' ').Replace('_', ' '), @"\s{2,}", " ").Trim();

			foreach (var s in Replacements)
			{
				// Replacements run in list order and case-insensitively.
				text = Regex.Replace(text, s, "", RegexOptions.IgnoreCase);
			}

			foreach (var t in Templates)
			{
				if (Regex.IsMatch(text, t, RegexOptions.IgnoreCase))
				{
					var match = Regex.Match(text, t, RegexOptions.IgnoreCase);

					return match;
				}
			}
			return null;
		}
	}
}
