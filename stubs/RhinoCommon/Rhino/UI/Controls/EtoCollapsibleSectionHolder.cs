// Stand-in for the host SDK: Rhino.UI.Controls.EtoCollapsibleSectionHolder, a stack of collapsible sections;
// here an Eto Panel whose holder colour is its background colour.
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class EtoCollapsibleSectionHolder : Panel, ICollapsibleSectionHolder
  {
    /// <summary>The container each section is shown in; a platform draws it with its own handler.</summary>
    [Eto.Handler(typeof(IHandler))]
    public class SectionContainer : Panel
    {
      public new interface IHandler : Panel.IHandler
      {
      }
    }

    System.Drawing.Color ICollapsibleSectionHolder.BackgroundColor
    {
      get => BackgroundColor.ToSystemDrawing();
      set => BackgroundColor = value.ToEto();
    }
  }
}
