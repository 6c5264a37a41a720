/*
 * Keeps the plugin's data in the MySports.db3 SQLite file in MediaPortal's database folder:
 * favourites per level, import folders, local events and event files. Favourite tables are
 * addressed as "Favourite" plus the level name, and each favourite method first checks that the
 * table exists, so any other level changes nothing and returns no ids. LocalEvents gets one column
 * per public Event property by reflection, and the same property order is used to create, insert
 * and read rows. GetAllEvents refills the static AllEvents list that CacheEvents iterates. Text
 * values go into double-quoted literals whose quotes are doubled by EscapeSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLite.NET;
using MediaPortal.Configuration;
using MediaPortal.Database;
using System.Data;
using SportsDBAPI;
using System.Reflection;
using System.IO;


namespace MySportsPlugin
{
  public class SportsDatabase
  {
    /// <summary>
    /// Static and shared by every instance; each GetAllEvents call clears and refills this same
    /// list and returns it.
    /// </summary>
    public static List<Event> AllEvents = new List<Event>();

    /// <summary>
    /// Opening a connection here means CloseDB always has something to close; InitDB replaces it.
    /// </summary>
    SQLiteClient _sqlClient = new SQLiteClient(Config.GetFile(Config.Dir.Database, "MySports.db3"));

    /// <summary>
    /// This function inits the database
    /// </summary>
    public void InitDB()
    {
      // The connection opened at construction, or by an earlier call, is closed first.
      CloseDB();
      _sqlClient = new SQLiteClient(Config.GetFile(Config.Dir.Database, "MySports.db3"));
      DatabaseUtility.SetPragmas(_sqlClient);
      // IDs are stored as text; Added holds DateTime ticks written by AddFavourite.
      _sqlClient.Execute("CREATE TABLE IF NOT EXISTS FavouriteSports (ID CHAR(256), Added BIGINT);");
      _sqlClient.Execute("CREATE TABLE IF NOT EXISTS FavouriteLeagues (ID CHAR(256), Added BIGINT);");
      _sqlClient.Execute("CREATE TABLE IF NOT EXISTS FavouriteTeams (ID CHAR(256), Added BIGINT);");
      _sqlClient.Execute("CREATE TABLE IF NOT EXISTS FavouritePlayers (ID CHAR(256), Added BIGINT);");

      _sqlClient.Execute("CREATE TABLE IF NOT EXISTS ImportFolders (Path CHAR(256), Added BIGINT);");

      StringBuilder builder = new StringBuilder();
      builder.Append("CREATE TABLE IF NOT EXISTS LocalEvents (");
      // One text column per property. With properties idEvent and strEvent the script becomes
      // "CREATE TABLE IF NOT EXISTS LocalEvents (idEvent CHAR(256), strEvent CHAR(256))" once the
      // trailing ", )" is replaced.
      foreach (PropertyInfo property in typeof(Event).GetProperties())
      {
        builder.Append(property.Name + " CHAR(256), ");
      }
      string script = builder.Append(");").ToString().Replace(", )", ")");
      _sqlClient.Execute(script);
      

      _sqlClient.Execute("CREATE TABLE IF NOT EXISTS EventFiles (idEvent CHAR(256), FileName CHAR(256), Path CHAR(256), Added BIGINT, Skipped CHAR(256), Watched CHAR(256));");
      // Adds Path to an EventFiles table that lacks it; when the column already exists the failure
      // is swallowed.
      try
      {
        _sqlClient.Execute("ALTER TABLE EventFiles ADD COLUMN Path CHAR(256)");
      }
      catch (Exception)
      {
      }
    }

    public void CloseDB()
    {
      _sqlClient.Close();
      _sqlClient.Dispose();
    }

    /// <summary>
    /// Nothing checks for duplicates, so adding an id twice stores two rows; DeleteFavourite
    /// removes every row with that id.
    /// </summary>
    public void AddFavourite(string id, string item)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "Favourite" + item))
      {
        _sqlClient.Execute(String.Format("INSERT INTO Favourite{0} VALUES (\"{1}\", {2});", item, EscapeSql(id), DateTime.Now.Ticks));
      }
      return;
    }

    public void ClearFavourite(string item)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "Favourite" + item))
      {
        _sqlClient.Execute(String.Format("DELETE FROM Favourite{0};", item));
      }
      return;
    }

    /// <summary>
    /// Returns the ids in table order, or an empty list when the level has no table.
    /// </summary>
    public List<string> GetAllFavourites(string item)
    {
      List<string> items = new List<string>();
      if (DatabaseUtility.TableExists(_sqlClient, "Favourite" + item))
      {
        SQLiteResultSet set = _sqlClient.Execute(String.Format("SELECT * FROM Favourite{0};", item));
        foreach (SQLiteResultSet.Row row in set.Rows)
        {
          string id = row.fields[set.ColumnIndices["ID"]];
          items.Add(id);
        }
      }
      return items;
    }

    public void DeleteFavourite(string id, string item)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "Favourite" + item))
      {
        _sqlClient.Execute(String.Format("DELETE FROM Favourite{0} Where ID =(\"{1}\");", item, EscapeSql(id)));
      }
    }

    /// <summary>
    /// Skips an event whose idEvent is already stored. Values go in property order, matching the
    /// column order InitDB created.
    /// </summary>
    public void AddEvent(Event ev)
    {
      //add event in database
      if (!GetAllEvents().Select(e => e.idEvent).ToList().Exists(f => f == ev.idEvent))
      {
        StringBuilder builder = new StringBuilder();
        builder.Append("INSERT INTO LocalEvents VALUES (");
        foreach (PropertyInfo property in typeof(Event).GetProperties())
        {
          builder.Append("\"" + EscapeSql(ev.GetType().GetProperty(property.Name).GetValue(ev, null)) + "\", ");
        }
        string script = builder.Append(");").ToString().Replace(", )", ")");
        _sqlClient.Execute(script);
      }
    }

    public void RemoveEvent(Event ev)
    {
      // Uses single-quoted literals with single quotes doubled, unlike the EscapeSql helper.
      _sqlClient.Execute("DELETE FROM LocalEvents WHERE idEvent='" + Convert.ToString(ev.idEvent).Replace("'", "''") + "';");
    }

    public void ClearEvents()
    {
      _sqlClient.Execute("DELETE FROM LocalEvents");
    }

    /// <summary>
    /// Every column is read back as a string and assigned by reflection, so each Event property
    /// must accept a string or SetValue throws.
    /// </summary>
    public List<Event> GetAllEvents()
    {
      AllEvents.Clear();
      if (DatabaseUtility.TableExists(_sqlClient, "LocalEvents"))
      {
        SQLiteResultSet set = _sqlClient.Execute(String.Format("SELECT * FROM LocalEvents;"));
        foreach (SQLiteResultSet.Row row in set.Rows)
        {
          Event Item = new Event();
          foreach (PropertyInfo property in typeof(Event).GetProperties())
          {
            Item.GetType().GetProperty(property.Name).SetValue(Item,row.fields[set.ColumnIndices[property.Name]], null);
          }
          AllEvents.Add(Item);
        }
      }
      return AllEvents;
    }

    /// <summary>
    /// Iterates a copy of AllEvents, as AddEvent calls GetAllEvents, which refills that same list.
    /// </summary>
    public void CacheEvents()
    {
      foreach (Event g in AllEvents.ToList())
      {
        AddEvent(g);
      }
    }

    /// <summary>
    /// Skipped and Watched are stored as 0 or 1 and converted back through int to bool.
    /// </summary>
    public List<EventFile> GetAllFiles()
    {
      List<EventFile> items = new List<EventFile>();
      if (DatabaseUtility.TableExists(_sqlClient, "EventFiles"))
      {
        SQLiteResultSet set = _sqlClient.Execute(String.Format("SELECT * FROM EventFiles;"));
        foreach (SQLiteResultSet.Row row in set.Rows)
        {
          EventFile ev = new EventFile();
          ev.idEvent = row.fields[set.ColumnIndices["idEvent"]];
          ev.FileName = row.fields[set.ColumnIndices["FileName"]];
          ev.Path = row.fields[set.ColumnIndices["Path"]];
          ev.Added = Convert.ToInt64(row.fields[set.ColumnIndices["Added"]]);
          ev.Skipped = Convert.ToBoolean(Convert.ToInt32(row.fields[set.ColumnIndices["Skipped"]]));
          ev.Watched = Convert.ToBoolean(Convert.ToInt32(row.fields[set.ColumnIndices["Watched"]]));
          items.Add(ev);
        }
      }
      return items;
    }

    public void UpdateFile(EventFile file)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "EventFiles"))
      {
        _sqlClient.Execute(String.Format("UPDATE EventFiles SET idEvent=\"{0}\" WHERE FileName=\"{1}\"", EscapeSql(file.idEvent), EscapeSql(file.FileName)));
      }
    }

    /// <summary>
    /// For a FileName already stored only idEvent is updated; Path, Added and the flags keep their
    /// stored values. Otherwise the flags are written as 0 or 1.
    /// </summary>
    public void AddFile(EventFile file)
    {
      if (GetAllFiles().Select(e => e.FileName).ToList().Exists(f => f == file.FileName))
      {
        UpdateFile(file);
        return;
      }
      if (DatabaseUtility.TableExists(_sqlClient, "EventFiles"))
      {
        _sqlClient.Execute(String.Format("INSERT INTO EventFiles(idEvent, FileName, Path, Added, Skipped, Watched)  VALUES (\"{0}\", \"{1}\", \"{2}\",{3}, {4}, {5});",
          EscapeSql(file.idEvent), EscapeSql(file.FileName), EscapeSql(file.Path), file.Added, Convert.ToInt32(file.Skipped), Convert.ToInt32(file.Watched)));
      }
    }

    public void ChangedWatched(EventFile file, bool watched)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "EventFiles"))
      {
        // The value written comes from file.Watched as 0 or 1, for every row with that FileName.
        _sqlClient.Execute(String.Format("UPDATE EventFiles SET Watched={0} WHERE FileName=\"{1}\"", Convert.ToInt32(file.Watched), EscapeSql(file.FileName)));
      }
    }

    public void AddSkippedFile(EventFile file)
    {
    }

    public void ChangedSkipped(EventFile file, bool skipped)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "EventFiles"))
      {
        _sqlClient.Execute(String.Format("UPDATE EventFiles SET Skipped={0} WHERE FileName=\"{1}\"", Convert.ToInt32(file.Skipped), EscapeSql(file.FileName)));
      }
    }

    /// <summary>
    /// Always returns an Event object, whether or not a row matched.
    /// </summary>
    public Event GetEventById(string eventId)
    {
      Event ev = new Event();
      if (DatabaseUtility.TableExists(_sqlClient, "LocalEvents"))
      {
        SQLiteResultSet set = _sqlClient.Execute("SELECT * FROM LocalEvents WHERE idEvent='" + Convert.ToString(eventId).Replace("'", "''") + "';");
        // With no row of that id the event stays empty.
        SQLiteResultSet.Row row = set.Rows.FirstOrDefault();
        if (row != null)
          foreach (PropertyInfo property in typeof(Event).GetProperties())
          {
            ev.GetType().GetProperty(property.Name).SetValue(ev, row.fields[set.ColumnIndices[property.Name]], null);
          }
      }
      return ev;
    }

    internal void RemoveFile(EventFile file)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "EventFiles"))
      {
        _sqlClient.Execute(String.Format("DELETE FROM EventFiles WHERE FileName=\"{0}\"", EscapeSql(file.FileName)));
      }
    }

    /// <summary>
    /// Returns the stored paths in table order, or an empty list if the table is missing.
    /// </summary>
    public List<string> GetFolders()
    {
      List<string> items = new List<string>();
      if (DatabaseUtility.TableExists(_sqlClient, "ImportFolders"))
      {
        SQLiteResultSet set = _sqlClient.Execute(String.Format("SELECT * FROM ImportFolders;"));
        foreach (SQLiteResultSet.Row row in set.Rows)
        {
          items.Add(row.fields[set.ColumnIndices["Path"]]);
        }
      }
      return items;
    }

    internal void RemoveFolder(string selectedfolder)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "ImportFolders"))
      {
        _sqlClient.Execute(String.Format("DELETE FROM ImportFolders WHERE Path=\"{0}\"", EscapeSql(selectedfolder)));
      }
    }

    internal void AddFolder(string selectedfolder)
    {
      if (DatabaseUtility.TableExists(_sqlClient, "ImportFolders"))
      {
        // Added here is a UTC file time, whereas the favourite tables store local DateTime ticks.
        _sqlClient.Execute(String.Format("INSERT INTO ImportFolders VALUES (\"{0}\", {1});", EscapeSql(selectedfolder), DateTime.Now.ToFileTimeUtc()));
      }
    }

    /// <summary>
    /// Doubles double quotes so the value fits a double-quoted literal, e.g. a"b becomes a""b; a
    /// null value becomes an empty string.
    /// </summary>
    private static string EscapeSql(object value)
    {
      return Convert.ToString(value).Replace("\"", "\"\"");
    }
  }
}
