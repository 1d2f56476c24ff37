// Stand-in for the host SDK: Rhino.UI.Controls.EtoCollapsibleSectionHolder, a stack of collapsible sections;
// here an Eto Panel whose holder colour is its background colour.
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class EtoCollapsibleSectionHolder : Panel, ICollapsibleSectionHolder
  {
    /// <summary>The container each section is shown in.</summary>
    public class SectionContainer : Panel
    {
    }

    System.Drawing.Color ICollapsibleSectionHolder.BackgroundColor
    {
      get => BackgroundColor.ToSystemDrawing();
      set => BackgroundColor = value.ToEto();
    }
  }
}
