// Stand-in for MediaPortal 1's GUI library (MediaPortal.GUI.Library). MediaPortal is a Windows host
// program and is not rebuilt: these are the members the plugin calls, working, and nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace MediaPortal.GUI.Library
{
  public interface ISetupForm
  {
    string PluginName();
    string Description();
    string Author();
    void ShowPlugin();
    bool CanEnable();
    int GetWindowId();
    bool DefaultEnabled();
    bool HasSetup();
    bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage);
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SkinControlAttribute : Attribute
  {
    public int ID { get; private set; }
    public SkinControlAttribute(int id) { ID = id; }
  }

  public class Action
  {
    public enum ActionType
    {
      ACTION_INVALID = 0,
      ACTION_SELECT_ITEM = 7,
      ACTION_PREVIOUS_MENU = 10,
      ACTION_CONTEXT_MENU = 117
    }

    public ActionType wID;

    /// <summary>
    /// The x and y amounts are discarded in this stub, while MediaPortal's Action keeps them as
    /// fields.
    /// </summary>
    public Action(ActionType action, float x, float y) { wID = action; }
  }

  public class GUIWindow
  {
    public enum Window
    {
      WINDOW_DIALOG_SELECT = 2000,
      WINDOW_DIALOG_OK = 2002,
      WINDOW_DIALOG_MENU = 2012,
      WINDOW_DIALOG_NOTIFY = 2016
    }

    internal readonly List<GUIControl> Controls = new List<GUIControl>();

    public virtual int GetID { get; set; }
    public virtual bool Init() { return true; }
    public virtual void DeInit() { }
    public virtual string GetModuleName() { return GetType().Name; }

    /// <summary>
    /// Reads a skin file (a backslash is a folder separator), makes its controls and sets every
    /// [SkinControl(id)] field of the window, inherited ones too.
    /// </summary>
    public bool Load(string skinFile)
    {
      string file = skinFile.Replace('\\', Path.DirectorySeparatorChar);
      if (!File.Exists(file))
      {
        Log.Error("skin file not found: {0}", file);
        return false;
      }
      Controls.Clear();
      foreach (XElement c in XDocument.Load(file).Descendants("control"))
      {
        GUIControl control = GUIControl.Create((string)c.Element("type"));
        control.GetID = (int)c.Element("id");
        control.Label = (string)c.Element("label") ?? "";
        control.HyperLink = (int?)c.Element("hyperlink") ?? -1;
        Controls.Add(control);
      }
      for (Type t = GetType(); t != typeof(GUIWindow); t = t.BaseType)
      {
        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          SkinControlAttribute attr = field.GetCustomAttribute<SkinControlAttribute>();
          GUIControl control = attr == null ? null : GetControl(attr.ID);
          if (control != null && field.FieldType.IsInstanceOfType(control))
          {
            field.SetValue(this, control);
          }
        }
      }
      return true;
    }

    internal GUIControl GetControl(int id)
    {
      return Controls.FirstOrDefault(c => c.GetID == id);
    }

    protected virtual void OnPageLoad() { }
    protected virtual void OnPageDestroy(int newWindowId) { }
    protected virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType) { }
    protected virtual void OnShowContextMenu() { }

    protected virtual void OnPreviousWindow()
    {
      GUIWindowManager.ShowPreviousWindow();
    }

    public virtual void OnAction(Action action)
    {
      if (action.wID == Action.ActionType.ACTION_PREVIOUS_MENU) OnPreviousWindow();
      if (action.wID == Action.ActionType.ACTION_CONTEXT_MENU) OnShowContextMenu();
    }

    internal void PageLoad() { OnPageLoad(); }
    internal void PageDestroy(int newWindowId) { OnPageDestroy(newWindowId); }

    /// <summary>
    /// A button with a hyperlink opens that window, and the click still reaches OnClicked.
    /// </summary>
    internal void Click(GUIControl control, Action.ActionType actionType)
    {
      if (control.HyperLink >= 0) GUIWindowManager.ActivateWindow(control.HyperLink);
      OnClicked(control.GetID, control, actionType);
    }
  }

  public class GUIControl
  {
    public virtual int GetID { get; internal set; }
    internal string Label = "";
    internal int HyperLink = -1;

    internal static GUIControl Create(string type)
    {
      switch (type)
      {
        case "button": return new GUIButtonControl();
        case "listcontrol": return new GUIListControl();
        case "thumbnailpanel": return new GUIThumbnailPanel();
        case "spincontrol": return new GUISpinControl();
        case "image": return new GUIImage();
        case "textboxscrollup": return new GUITextScrollUpControl();
        default: return new GUIControl();
      }
    }
  }

  public class GUIButtonControl : GUIControl { }

  public class GUIImage : GUIControl
  {
    public string FileName { get; set; }
  }

  public class GUITextScrollUpControl : GUIControl
  {
    public new string Label { get { return base.Label; } set { base.Label = value; } }
  }

  public class GUISpinControl : GUIControl
  {
    internal readonly List<string> Labels = new List<string>();
    public int Value { get; set; }

    public void SetRange(int start, int end)
    {
      // Only Value is clamped and the range is not kept in this stub, whereas MediaPortal's spin
      // control stores it as its bounds.
      Value = Math.Max(start, Math.Min(end, Value));
    }

    public void AddLabel(string label, int value)
    {
      // The value argument is not kept in this stub, whereas MediaPortal's spin control stores it
      // beside the label.
      Labels.Add(label);
    }

    public void Reset()
    {
      Labels.Clear();
    }
  }

  /// <summary>
  /// Items are added from the plugin's worker threads, so every access takes the lock.
  /// </summary>
  public class GUIListControl : GUIControl
  {
    private readonly List<GUIListItem> items = new List<GUIListItem>();
    private int selected;

    public void Clear()
    {
      lock (items) { items.Clear(); selected = 0; }
    }

    public void Add(GUIListItem item)
    {
      lock (items) items.Add(item);
    }

    public int Count { get { lock (items) return items.Count; } }

    public int SelectedListItemIndex
    {
      get { lock (items) return selected; }
      set { lock (items) selected = value; }
    }

    public GUIListItem SelectedListItem
    {
      get { lock (items) return selected >= 0 && selected < items.Count ? items[selected] : null; }
    }

    internal List<GUIListItem> Items { get { lock (items) return items.ToList(); } }
  }

  public class GUIThumbnailPanel : GUIListControl { }

  public class GUIListItem
  {
    public delegate void ItemSelectedHandler(GUIListItem item, GUIControl parent);
    public event ItemSelectedHandler OnItemSelected;

    public GUIListItem() { }
    public GUIListItem(string label) { Label = label; }

    public string Label { get; set; }
    public string Label2 { get; set; }
    public string Label3 { get; set; }
    public string IconImage { get; set; }
    public string IconImageBig { get; set; }
    public string ThumbnailImage { get; set; }
    public string PinImage { get; set; }
    public object AlbumInfoTag { get; set; }
    public object MusicTag { get; set; }
    public object TVTag { get; set; }
    public bool IsPlayed { get; set; }

    internal void Selected(GUIControl parent)
    {
      if (OnItemSelected != null) OnItemSelected(this, parent);
    }
  }

  public static class GUIPropertyManager
  {
    internal static readonly ConcurrentDictionary<string, string> Properties = new ConcurrentDictionary<string, string>();

    public static void SetProperty(string tag, string value)
    {
      Properties[tag] = value ?? "";
    }
  }

  public static class GUIGraphicsContext
  {
    public static string Skin = "";
    public static bool IsFullScreenVideo;
  }

  /// <summary>
  /// These do nothing in this stub, whereas MediaPortal shows and hides a busy animation.
  /// </summary>
  public static class GUIWaitCursor
  {
    public static void Init() { }
    public static void Show() { }
    public static void Hide() { }
    public static void Dispose() { }
  }

  public static class Log
  {
    public static void Error(string format, params object[] args)
    {
      // Prints to standard output in this stub, whereas MediaPortal writes errors to its log file.
      Console.WriteLine("Log.Error: " + (args.Length == 0 ? format : string.Format(format, args)));
    }

    public static void Error(Exception e)
    {
      Console.WriteLine("Log.Error: " + e);
    }
  }

  /// <summary>
  /// Windows by id, the active one and the history that Back walks.
  /// </summary>
  public static class GUIWindowManager
  {
    internal const int Home = 0;
    private static readonly Dictionary<int, GUIWindow> windows = new Dictionary<int, GUIWindow>();
    private static readonly Stack<int> history = new Stack<int>();

    public static int ActiveWindow { get; private set; }

    internal static void Register(GUIWindow window)
    {
      windows[window.GetID] = window;
    }

    public static GUIWindow GetWindow(int windowId)
    {
      GUIWindow window;
      return windows.TryGetValue(windowId, out window) ? window : null;
    }

    /// <summary>
    /// Ends the active page, keeps it in the history and loads the new one; the active window is
    /// loaded again with no second history entry.
    /// </summary>
    public static void ActivateWindow(int windowId)
    {
      GUIWindow window = GetWindow(windowId);
      if (window == null)
      {
        Log.Error("no window {0}", windowId);
        return;
      }
      if (ActiveWindow != Home)
      {
        GetWindow(ActiveWindow).PageDestroy(windowId);
        if (ActiveWindow != windowId) history.Push(ActiveWindow);
      }
      ActiveWindow = windowId;
      window.PageLoad();
    }

    /// <summary>
    /// With no previous window, this returns to the home entries.
    /// </summary>
    public static void ShowPreviousWindow()
    {
      int previous = history.Count > 0 ? history.Pop() : Home;
      if (ActiveWindow != Home) GetWindow(ActiveWindow).PageDestroy(previous);
      ActiveWindow = previous;
      if (previous != Home) GetWindow(previous).PageLoad();
    }
  }
}
