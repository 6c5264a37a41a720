// Stand-in for MediaPortal 1's dialogs (MediaPortal.Dialogs). Nothing is drawn: DoModal prints the
// dialog and reads the answer, one line, from standard input.
using System;
using System.Collections.Generic;
using MediaPortal.GUI.Library;

namespace MediaPortal.Dialogs
{
  /// <summary>
  /// A number picks that item; an empty line or the end of input cancels.
  /// </summary>
  public class GUIDialogMenu : GUIWindow
  {
    protected readonly List<GUIListItem> items = new List<GUIListItem>();
    protected string heading = "";
    public int SelectedLabel { get; protected set; }
    public string SelectedLabelText { get; protected set; }
    public int SelectedId { get { return SelectedLabel + 1; } }

    public override int GetID { get { return (int)Window.WINDOW_DIALOG_MENU; } }

    public void Reset()
    {
      items.Clear();
      heading = "";
      SelectedLabel = -1;
      SelectedLabelText = "";
    }

    public void SetHeading(string text) { heading = text; }
    public void Add(string label) { items.Add(new GUIListItem(label)); }
    public void Add(GUIListItem item) { items.Add(item); }

    public void DoModal(int parentId)
    {
      Console.WriteLine("-- dialog: " + heading);
      for (int i = 0; i < items.Count; i++)
      {
        Console.WriteLine("  " + (i + 1) + ". " + items[i].Label + (string.IsNullOrEmpty(items[i].Label2) ? "" : " | " + items[i].Label2));
      }
      Answer((Console.ReadLine() ?? "").Trim());
    }

    protected virtual void Answer(string line)
    {
      int n;
      Choose(int.TryParse(line, out n) && n >= 1 && n <= items.Count ? n - 1 : -1);
    }

    protected void Choose(int index)
    {
      SelectedLabel = index;
      SelectedLabelText = index < 0 ? "" : items[index].Label;
      Console.WriteLine(index < 0 ? "-- cancelled" : "-- chose " + SelectedLabelText);
    }
  }

  /// <summary>
  /// With the button enabled, "ok N" presses it with item N highlighted.
  /// </summary>
  public class GUIDialogSelect : GUIDialogMenu
  {
    private bool buttonEnabled;
    public bool IsButtonPressed { get; private set; }
    public bool MarkSelectedItemOnButton { get; set; }
    public string SelectedItemLabelTextNoFocus { get { return SelectedLabelText; } }

    public override int GetID { get { return (int)Window.WINDOW_DIALOG_SELECT; } }

    public void EnableButton(bool enable) { buttonEnabled = enable; }
    /// <summary>
    /// The label is discarded in this stub, whereas MediaPortal's select dialog shows it on the
    /// dialog's button.
    /// </summary>
    public void SetButtonLabel(string label) { }

    protected override void Answer(string line)
    {
      IsButtonPressed = buttonEnabled && line.StartsWith("ok ");
      base.Answer(IsButtonPressed ? line.Substring(3).Trim() : line);
      IsButtonPressed = IsButtonPressed && SelectedLabel >= 0;
    }
  }

  public class GUIDialogNotify : GUIWindow
  {
    private string heading = "", text = "";

    public override int GetID { get { return (int)Window.WINDOW_DIALOG_NOTIFY; } }

    public void Reset() { ClearAll(); }
    public void ClearAll() { heading = text = ""; }
    public void SetHeading(string value) { heading = value; }
    public void SetText(string value) { text = value; }

    public void DoModal(int parentId)
    {
      Console.WriteLine("-- notify: " + heading + ": " + text);
    }
  }

  public class GUIDialogOK : GUIWindow
  {
    private string heading = "";
    private readonly SortedDictionary<int, string> lines = new SortedDictionary<int, string>();

    public override int GetID { get { return (int)Window.WINDOW_DIALOG_OK; } }

    public void SetHeading(string value) { heading = value; }
    public void SetLine(int line, string text) { lines[line] = text; }

    public void DoModal(int parentId)
    {
      Console.WriteLine("-- ok: " + heading + ": " + string.Join(" ", lines.Values));
      lines.Clear();
    }
  }
}
