/*
 * A window with id 87351 that loads the MySports.SportsDashboard.xml skin and hands every event
 * straight to GUIWindow's default handling.
 */
using System;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using MediaPortal.Profile;
using MediaPortal.Configuration;

namespace MySportsPlugin
{
  public class SportsDashboard : GUIWindow
  {
    /// <summary>
    /// Must differ from the 87352 used by the main browser window so that both can be registered.
    /// </summary>
    public override int GetID
    {
      get { return 87351; }
    }

    public override bool Init()
    {
      return Load(GUIGraphicsContext.Skin + @"\MySports.SportsDashboard.xml");
    }

    public override void DeInit()
    {
      base.DeInit();
    }

    protected override void OnPageLoad()
    {
      base.OnPageLoad();
    }

    protected override void OnPageDestroy(int new_windowId)
    {
      base.OnPageDestroy(new_windowId);
    }
    
    public override void OnAction(MediaPortal.GUI.Library.Action action)
    {
      base.OnAction(action);
    }

    protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
    {
      base.OnClicked(controlId, control, actionType);
    }

    protected override void OnShowContextMenu()
    {
      base.OnShowContextMenu();
    }
  }
}
