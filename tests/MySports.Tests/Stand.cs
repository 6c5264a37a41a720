using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MediaPortal.Configuration;
using MySportsPlugin;
using Newtonsoft.Json.Linq;
using Xunit;

// The add-folder dialog walks real folders, whose listings must not change while a test runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MySports.Tests
{
  /// <summary>
  /// The SportsDB stand-in on a free port of 127.0.0.1, and the MediaPortal host run with the
  /// plugin and typed commands, as the start command does.
  /// </summary>
  public sealed class Stand : IDisposable
  {
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string Root = FindRoot();
    public readonly string Url;
    private readonly Process server;

    public Stand() : this(Path.Combine(Root, "stubs", "SportsDB", "data.json")) { }

    /// <summary>
    /// The stand-in serving a copy of its data file, changed by the test, in this folder.
    /// </summary>
    public static Stand Changed(string folder, Action<JObject> change)
    {
      JObject data = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "SportsDB", "data.json")));
      change(data);
      string file = Path.Combine(folder, "data.json");
      File.WriteAllText(file, data.ToString());
      return new Stand(file);
    }

    private Stand(string dataFile)
    {
      TcpListener free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      int port = ((IPEndPoint)free.LocalEndpoint).Port;
      free.Stop();
      server = Process.Start(new ProcessStartInfo("mono", Quote(Path.Combine(Bin, "SportsDB.exe")) + " " + port + " " + Quote(dataFile)) { UseShellExecute = false, RedirectStandardOutput = true });
      for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);
      Url = "http://127.0.0.1:" + port + "/api/v1/json/3/";
    }

    public static string NewFolder()
    {
      string folder = Path.Combine(Bin, "runs", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// Runs the host on a data folder with these commands and gives all that it printed.
    /// </summary>
    public string Run(string data, params string[] commands)
    {
      ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(Bin, "MediaPortal.exe"), Path.Combine(Bin, "MySports.dll"), Path.Combine(Root, "skin"), data }.Select(Quote)))
      {
        UseShellExecute = false,
        RedirectStandardInput = true,
        RedirectStandardOutput = true
      };
      start.EnvironmentVariables["SPORTSDB_API_URL"] = Url;
      using (Process host = Process.Start(start))
      {
        host.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
        host.StandardInput.Close();
        string output = host.StandardOutput.ReadToEnd();
        Assert.True(host.WaitForExit(120000), "host did not end");
        Assert.DoesNotContain("exception:", output);
        return output;
      }
    }

    /// <summary>
    /// The screens that the host printed, each after "== window "; the first is what came before.
    /// </summary>
    public static string[] Screens(string output)
    {
      return output.Split(new[] { "== window " }, StringSplitOptions.None);
    }

    /// <summary>
    /// The last screen that the host printed.
    /// </summary>
    public static string Screen(string output)
    {
      return output.Substring(output.LastIndexOf("== window", StringComparison.Ordinal));
    }

    /// <summary>
    /// The answers that walk the add-folder dialog from the drives down to this folder.
    /// </summary>
    public static IEnumerable<string> AddFolder(string folder)
    {
      string drive = DriveInfo.GetDrives().Select(d => d.Name).Where(d => folder.StartsWith(d, StringComparison.Ordinal)).OrderBy(d => d.Length).Last();
      List<string> answers = new List<string> { "click 72", (DriveInfo.GetDrives().Select(d => d.Name).ToList().IndexOf(drive) + 1).ToString() };
      string current = drive.TrimEnd('/');
      foreach (string part in folder.Substring(drive.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
      {
        int index = Directory.GetDirectories(current == "" ? "/" : current).ToList().IndexOf(current + "/" + part) + 1;
        answers.Add(index.ToString());
        current += "/" + part;
      }
      answers[answers.Count - 1] = "ok " + answers[answers.Count - 1];
      return answers;
    }

    /// <summary>
    /// The plugin's own database in a data folder.
    /// </summary>
    public static SportsDatabase Database(string data)
    {
      Config.Root = data;
      return new SportsDatabase();
    }

    public void Dispose()
    {
      if (!server.HasExited) server.Kill();
    }

    private static bool Listening(int port)
    {
      try
      {
        using (new TcpClient("127.0.0.1", port)) return true;
      }
      catch (SocketException)
      {
        return false;
      }
    }

    private static string Quote(string s)
    {
      return "\"" + s + "\"";
    }

    private static string FindRoot()
    {
      string dir = Bin;
      while (!File.Exists(Path.Combine(dir, "MySports.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
      return dir;
    }
  }
}
