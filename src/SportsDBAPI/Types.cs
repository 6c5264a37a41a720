/*
 * Declares the data shapes that SportsDBAPI fills from replies through Newtonsoft's ToObject,
 * which matches JSON fields to these properties by name, ignoring case; a field the reply lacks
 * leaves its property null and an unmatched field is dropped. Almost every property is a string,
 * ids, years and scores included, so numbers and nulls load alike; TableItem alone has int fields.
 */
namespace SportsDBAPI
{
  /// <summary>
  /// Each Sport comes from the "sports" array that AllSports reads.
  /// </summary>
  public class Sport
  {
    public string strSport { get; set; }
    public string strSportThumb { get; set; }
  }

  public class League
  {
    /// <summary>
    /// Ids are text here while the lookups take an int, so passing one on needs int.Parse, which
    /// throws on null or non-digits.
    /// </summary>
    public string idLeague { get; set; }
    public string strLeague { get; set; }
    public string strSport { get; set; }
    public string strCountry { get; set; }
    public string strBadge { get; set; }
    public string strFanart1 { get; set; }
    public string strFanart2 { get; set; }
    public string strFanart3 { get; set; }
    public string strFanart4 { get; set; }
    public string strDescriptionEN { get; set; }
    /// <summary>
    /// A string like the rest, so a value that is not a number still loads.
    /// </summary>
    public string intFormedYear { get; set; }
    public string strGender { get; set; }
    public string strWebsite { get; set; }
    public string strTwitter { get; set; }
    public string strYoutube { get; set; }
  }

  /// <summary>
  /// Filled by LookupAllTeams, LookupTeam and both team searches, all from the "teams" key;
  /// idLeague can be parsed and passed to LookupLeague.
  /// </summary>
  public class Team
  {
    public string idTeam { get; set; }
    public string strTeam { get; set; }
    public string idLeague { get; set; }
    public string strLeague { get; set; }
    public string strSport { get; set; }
    public string strStadium { get; set; }
    public string strTeamBadge { get; set; }
    public string strTeamFanart1 { get; set; }
    public string strTeamFanart2 { get; set; }
    public string strTeamFanart3 { get; set; }
    public string strTeamFanart4 { get; set; }
    public string strDescriptionEN { get; set; }
    public string intFormedYear { get; set; }
    public string strCountry { get; set; }
    public string strGender { get; set; }
    public string strWebsite { get; set; }
    public string strManager { get; set; }
    public string intStadiumCapacity { get; set; }
    public string strAlternate { get; set; }
    public string strDivision { get; set; }
    public string strFacebook { get; set; }
    public string strInstagram { get; set; }
    public string strKeywords { get; set; }
    public string strStadiumDescription { get; set; }
    public string strStadiumLocation { get; set; }
    public string strTwitter { get; set; }
    public string strYoutube { get; set; }
  }

  /// <summary>
  /// Filled from the "player" key by LookupAllPlayers and SearchPlayersByName, and from "players"
  /// by LookupPlayer.
  /// </summary>
  public class Player
  {
    public string idPlayer { get; set; }
    public string strPlayer { get; set; }
    public string idTeam { get; set; }
    public string strTeam { get; set; }
    public string strSport { get; set; }
    public string strPosition { get; set; }
    public string strThumb { get; set; }
    public string strDescriptionEN { get; set; }
    public string dateBorn { get; set; }
    public string strNationality { get; set; }
    public string strGender { get; set; }
    public string strHeight { get; set; }
    public string strWeight { get; set; }
  }

  /// <summary>
  /// Every public property is a string: SportsDatabase makes a column of each and fills them from
  /// strings.
  /// </summary>
  public class Event
  {
    public string idEvent { get; set; }
    public string strEvent { get; set; }
    public string strSport { get; set; }
    public string idLeague { get; set; }
    public string strLeague { get; set; }
    public string strSeason { get; set; }
    public string strDescriptionEN { get; set; }
    public string strHomeTeam { get; set; }
    public string strAwayTeam { get; set; }
    /// <summary>
    /// As a string a null score stays null; an int property would make ToObject throw on a null
    /// value.
    /// </summary>
    public string intHomeScore { get; set; }
    public string intAwayScore { get; set; }
    public string strHomeGoalDetails { get; set; }
    public string strHomeRedCards { get; set; }
    public string strHomeYellowCards { get; set; }
    public string strAwayGoalDetails { get; set; }
    public string strAwayRedCards { get; set; }
    public string strAwayYellowCards { get; set; }
    public string idHomeTeam { get; set; }
    public string idAwayTeam { get; set; }
    public string dateEvent { get; set; }
    public string strDate { get; set; }
    public string strTime { get; set; }
    public string strTVStation { get; set; }
    public string strCountry { get; set; }
    public string strFanart { get; set; }
    public string strThumb { get; set; }
    public string strMap { get; set; }
    public string strResult { get; set; }
  }

  /// <summary>
  /// SearchSeasonsInALeague lists these; strSeason is the text that SeasonEvents and LookupTable
  /// take as their season argument.
  /// </summary>
  public class Season
  {
    public string strSeason { get; set; }
  }

  /// <summary>
  /// Its ints are converted by ToObject from numbers or numeric text, e.g. "12" gives 12, but a
  /// null or non-numeric value in any of them makes the whole LookupTable call throw.
  /// </summary>
  public class TableItem
  {
    public string name { get; set; }
    public string teamid { get; set; }
    public int played { get; set; }
    public int win { get; set; }
    public int draw { get; set; }
    public int loss { get; set; }
    public int goalsfor { get; set; }
    public int goalsagainst { get; set; }
    public int goalsdifference { get; set; }
    public int total { get; set; }
  }

  /// <summary>
  /// One live match of latestsoccer.php.
  /// </summary>
  public class LiveScore
  {
    public string HomeTeam { get; set; }
    /// <summary>
    /// The underscored names are matched against the live feed's fields by name, so renaming them
    /// would leave them null.
    /// </summary>
    public string HomeTeam_Id { get; set; }
    public string HomeGoals { get; set; }
    public string AwayTeam { get; set; }
    public string AwayTeam_Id { get; set; }
    public string AwayGoals { get; set; }
  }
}
