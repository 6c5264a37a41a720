/*
 * Holds one file's state: its event ID, file name and path, an Added number, skipped and watched
 * flags, a status, a list of candidate events and a regex match.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SportsDBAPI;

namespace MySportsPlugin
{
    public class EventFile
    {
        public string idEvent { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public long Added { get; set; }
        public bool Skipped { get; set; }
        public bool Watched { get; set; }
        public Status status { get; set; }
        public List<SportsDBAPI.Event> options { get; set; }
        public System.Text.RegularExpressions.Match match { get; set; }
    }
}
