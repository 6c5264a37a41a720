// Stand-in for the MediaPortal 1 host program: loads a plugin as MediaPortal does, reads one
// command a line from standard input and prints the screen after each. Nothing is drawn.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MPAction = MediaPortal.GUI.Library.Action;

namespace MediaPortal
{
  public static class Host
  {
    private static readonly System.Collections.Generic.List<ISetupForm> plugins = new System.Collections.Generic.List<ISetupForm>();

    public static int Main(string[] args)
    {
      if (args.Length < 3)
      {
        Console.WriteLine("usage: MediaPortal.exe PLUGIN.dll SKIN_FOLDER DATA_FOLDER");
        return 2;
      }
      GUIGraphicsContext.Skin = args[1];
      Config.Root = args[2];
      GUIWindowManager.Register(new GUIDialogMenu());
      GUIWindowManager.Register(new GUIDialogSelect());
      GUIWindowManager.Register(new GUIDialogNotify());
      GUIWindowManager.Register(new GUIDialogOK());

      // Only the one assembly named in args[0] is searched for windows, whereas MediaPortal loads
      // every plugin assembly from its plugin folders.
      foreach (Type type in Assembly.LoadFrom(args[0]).GetExportedTypes().Where(t => t.IsSubclassOf(typeof(GUIWindow)) && !t.IsAbstract))
      {
        Run(() =>
        {
          GUIWindow window = (GUIWindow)Activator.CreateInstance(type);
          window.Init();
          GUIWindowManager.Register(window);
          if (window is ISetupForm) plugins.Add((ISetupForm)window);
        });
      }
      Run(Home);
      // The first plugin's window opens at start, whereas MediaPortal starts on its home screen.
      if (plugins.Count > 0) Run(() => GUIWindowManager.ActivateWindow(plugins[0].GetWindowId()));
      PrintScreen();

      string line;
      while ((line = Console.ReadLine()) != null)
      {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) continue;
        if (words[0] == "quit") break;
        Console.WriteLine("> " + line.Trim());
        Run(() => Command(words));
        PrintScreen();
      }
      return 0;
    }

    private static void Home()
    {
      foreach (ISetupForm plugin in plugins)
      {
        string text, image, focus, picture;
        plugin.GetHome(out text, out image, out focus, out picture);
        Console.WriteLine("home: " + text + " -> " + plugin.GetWindowId());
      }
    }

    private static void Run(System.Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        Console.WriteLine("exception: " + e);
      }
    }

    private static void Command(string[] words)
    {
      GUIWindow window = GUIWindowManager.GetWindow(GUIWindowManager.ActiveWindow);
      int id = words.Length > 1 ? int.Parse(words[1]) : 0;
      GUIControl control = window == null ? null : window.GetControl(id);
      GUIListControl list = control as GUIListControl;
      if (control == null && (words[0] == "click" || words[0] == "select" || words[0] == "spin"))
      {
        Console.WriteLine("no control " + id + " on this window");
        return;
      }
      switch (words[0])
      {
        case "open":
          GUIWindowManager.ActivateWindow(id);
          break;
        case "click":
          if (list != null && words.Length > 2) list.SelectedListItemIndex = int.Parse(words[2]) - 1;
          window.Click(control, MPAction.ActionType.ACTION_SELECT_ITEM);
          break;
        case "select":
          list.SelectedListItemIndex = int.Parse(words[2]) - 1;
          list.SelectedListItem.Selected(list);
          break;
        case "spin":
          GUISpinControl spin = (GUISpinControl)control;
          int value = int.Parse(words[2]);
          if (spin.Labels.Count > 0 && value >= spin.Labels.Count)
          {
            Console.WriteLine("spin: no value " + value);
            return;
          }
          spin.Value = value;
          window.Click(control, MPAction.ActionType.ACTION_SELECT_ITEM);
          break;
        case "menu":
          window.OnAction(new MPAction(MPAction.ActionType.ACTION_CONTEXT_MENU, 0, 0));
          break;
        case "back":
          if (window != null) window.OnAction(new MPAction(MPAction.ActionType.ACTION_PREVIOUS_MENU, 0, 0));
          break;
        case "end":
        case "stop":
          g_Player.Finish(words[0] == "end");
          break;
        default:
          Console.WriteLine("commands: open ID, click ID [N], select ID N, spin ID VALUE, menu, back, end, stop, quit");
          break;
      }
    }

    /// <summary>
    /// Waits until no thread-pool thread has been busy for a while, so the plugin's background
    /// loads have finished.
    /// </summary>
    private static void WaitIdle()
    {
      int max, maxIo, idle = 0;
      ThreadPool.GetMaxThreads(out max, out maxIo);
      for (int waited = 0; idle < 8 && waited < 60000; waited += 25)
      {
        Thread.Sleep(25);
        int free, freeIo;
        ThreadPool.GetAvailableThreads(out free, out freeIo);
        idle = free == max && freeIo == maxIo ? idle + 1 : 0;
      }
    }

    private static void PrintScreen()
    {
      WaitIdle();
      GUIWindow window = GUIWindowManager.GetWindow(GUIWindowManager.ActiveWindow);
      Console.WriteLine("== window " + GUIWindowManager.ActiveWindow);
      if (window == null)
      {
        Home();
      }
      else
      {
        foreach (GUIControl control in window.Controls)
        {
          string prefix = "[" + control.GetID + "] ";
          if (control is GUIListControl)
          {
            GUIListControl list = (GUIListControl)control;
            int n = 0;
            if (list.Count == 0) Console.WriteLine(prefix + "list: no items");
            foreach (GUIListItem item in list.Items)
            {
              string image = string.Join(", ", new[] { item.IconImageBig, item.ThumbnailImage, item.IconImage, item.PinImage }.Where(i => !string.IsNullOrEmpty(i)).Distinct());
              Console.WriteLine(prefix + (++n) + "." + (n - 1 == list.SelectedListItemIndex ? "* " : " ") + item.Label + " | " + item.Label2 + " | " + item.Label3
                + (image == "" ? "" : " {" + image + "}") + (item.IsPlayed ? " (watched)" : ""));
            }
          }
          if (control is GUIButtonControl) Console.WriteLine(prefix + "button " + control.Label + (control.HyperLink < 0 ? "" : " -> window " + control.HyperLink));
          if (control is GUIImage) Console.WriteLine(prefix + "image " + ((GUIImage)control).FileName);
          if (control is GUITextScrollUpControl) Console.WriteLine(prefix + "text " + ((GUITextScrollUpControl)control).Label);
          if (control is GUISpinControl)
          {
            GUISpinControl spin = (GUISpinControl)control;
            Console.WriteLine(prefix + "spin " + spin.Value + (spin.Value >= 0 && spin.Value < spin.Labels.Count ? " " + spin.Labels[spin.Value] : ""));
          }
        }
      }
      foreach (var property in GUIPropertyManager.Properties.Where(p => p.Value != "").OrderBy(p => p.Key, StringComparer.Ordinal))
      {
        Console.WriteLine(property.Key + " = " + property.Value);
      }
      Console.WriteLine("==");
    }
  }
}
