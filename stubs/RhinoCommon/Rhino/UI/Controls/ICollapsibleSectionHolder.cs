// Stand-in for the host SDK: Rhino.UI.Controls.ICollapsibleSectionHolder, a holder of collapsible sections.
namespace Rhino.UI.Controls
{
  public interface ICollapsibleSectionHolder
  {
    System.Drawing.Color BackgroundColor { get; set; }
  }
}
