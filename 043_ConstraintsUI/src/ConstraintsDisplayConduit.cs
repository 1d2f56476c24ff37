/*
 * Draws overlays during each redraw. If the constraints panel is visible, its selected item draws
 * itself. Then every constraint-creation command of the plug-in draws its own feedback.
 */
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using ConstraintsUIPanel = ConstraintsUI.ConstraintsManager.ConstraintsPanel;

namespace ConstraintsUI
{
  internal class ConstraintsDisplayConduit : DisplayConduit
  {
    public ConstraintsDisplayConduit() { }

    protected override void DrawOverlay(DrawEventArgs e)
    {
      if (e.RhinoDoc is null) return;

      var panel = Panels.GetPanel<ConstraintsUIPanel>(e.RhinoDoc);
      if (panel is not null && panel.Visible && (panel.SelectedItem is not null))
      {
        panel.SelectedItem.Draw(e.Display, e.RhinoDoc);
      }
      var commands = ConstraintsUIPlugIn.Instance.GetCommands();
      foreach (var com in commands)
      {
        if (com is ConstraintsUI.Commands.ConstraintsCreationCmd cmd)
        {
          cmd.DrawFeedback(e.Display);
        }
      }
    }
  }
}
