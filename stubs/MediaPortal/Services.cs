// Stand-in for MediaPortal 1's services that the plugin calls: configuration folders, the player,
// utilities, and the SQLite wrapper (handed on to Mono.Data.Sqlite). Not MediaPortal's own code.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using MediaPortal.GUI.Library;
using SQLite.NET;

namespace MediaPortal.Configuration
{
  /// <summary>
  /// Every folder lies under one data folder, Root, that the host sets; folders are made when
  /// missing.
  /// </summary>
  public static class Config
  {
    public enum Dir
    {
      Database,
      Thumbs
    }

    public static string Root = ".";

    public static string GetSubFolder(Dir directory, string subDirectory)
    {
      string folder = Path.Combine(Root, directory.ToString());
      Directory.CreateDirectory(folder);
      return Path.Combine(folder, subDirectory);
    }

    public static string GetFile(Dir directory, string fileName)
    {
      return GetSubFolder(directory, fileName);
    }
  }
}

namespace MediaPortal.Profile
{
  // The plugin imports this namespace and uses nothing of it; a namespace needs a type to exist
  // in an assembly.
  internal class Settings
  {
  }
}

namespace MediaPortal.Util
{
  public static class Utils
  {
    public static readonly List<string> VideoExtensions = new List<string> { ".avi", ".mkv", ".mp4", ".mpg", ".ts", ".wmv", ".m4v", ".mov" };
    public static readonly List<string> AudioExtensions = new List<string> { ".mp3", ".wav", ".flac", ".ogg", ".m4a", ".wma" };

    /// <summary>
    /// The part after the last slash or backslash, of a path or a URL.
    /// </summary>
    public static string GetFileNameWithExtension(string path)
    {
      return path.Substring(Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')) + 1);
    }
  }
}

namespace MediaPortal.Player
{
  /// <summary>
  /// Plays nothing: Play prints the file and raises PlayBackStarted; the host ends or stops it.
  /// </summary>
  public static class g_Player
  {
    public enum MediaType
    {
      Video,
      Music
    }

    public delegate void StartedHandler(MediaType type, string filename);
    public delegate void EndedHandler(MediaType type, string filename);
    public delegate void StoppedHandler(MediaType type, int stoptime, string filename);

    public static event StartedHandler PlayBackStarted;
    public static event EndedHandler PlayBackEnded;
    public static event StoppedHandler PlayBackStopped;

    private static string current;

    public static bool Play(string strFile)
    {
      current = strFile;
      Console.WriteLine("player: playing " + strFile);
      if (PlayBackStarted != null) PlayBackStarted(MediaType.Video, strFile);
      return true;
    }

    public static void ShowFullScreenWindow()
    {
      GUIGraphicsContext.IsFullScreenVideo = true;
      Console.WriteLine("player: full screen");
    }

    internal static void Finish(bool ended)
    {
      string file = current;
      current = null;
      if (file == null)
      {
        Console.WriteLine("player: nothing is playing");
        return;
      }
      Console.WriteLine("player: " + (ended ? "ended " : "stopped ") + file);
      if (ended && PlayBackEnded != null) PlayBackEnded(MediaType.Video, file);
      if (!ended && PlayBackStopped != null) PlayBackStopped(MediaType.Video, 0, file);
    }
  }
}

namespace MediaPortal.Database
{
  public static class DatabaseUtility
  {
    public static void SetPragmas(SQLiteClient client)
    {
      client.Execute("PRAGMA synchronous = NORMAL;");
    }

    public static bool TableExists(SQLiteClient client, string table)
    {
      return client.Execute("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0;", table).Rows.Count > 0;
    }
  }
}

namespace SQLite.NET
{
  public class SQLiteResultSet
  {
    public class Row
    {
      public List<string> fields = new List<string>();
    }

    public List<Row> Rows = new List<Row>();
    public Dictionary<string, int> ColumnIndices = new Dictionary<string, int>();
  }

  /// <summary>
  /// One connection to a database file; a failing statement throws.
  /// </summary>
  public class SQLiteClient : IDisposable
  {
    private readonly SqliteConnection connection;

    public SQLiteClient(string databaseName)
    {
      connection = new SqliteConnection("Data Source=" + databaseName);
      connection.Open();
    }

    public SQLiteResultSet Execute(string query, params object[] values)
    {
      lock (connection)
      {
        using (SqliteCommand command = new SqliteCommand(query, connection))
        {
          for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
          using (SqliteDataReader reader = command.ExecuteReader())
          {
            SQLiteResultSet set = new SQLiteResultSet();
            for (int i = 0; i < reader.FieldCount; i++) set.ColumnIndices[reader.GetName(i)] = i;
            while (reader.Read())
            {
              SQLiteResultSet.Row row = new SQLiteResultSet.Row();
              for (int i = 0; i < reader.FieldCount; i++) row.fields.Add(Convert.ToString(reader.GetValue(i)));
              set.Rows.Add(row);
            }
            return set;
          }
        }
      }
    }

    public void Close()
    {
      connection.Close();
    }

    public void Dispose()
    {
      connection.Dispose();
    }
  }
}
