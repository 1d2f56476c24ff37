// Stand-in for the host SDK: Rhino.UI.Controls.ICollapsibleSectionHolder2, a holder of collapsible sections.
namespace Rhino.UI.Controls
{
  public interface ICollapsibleSectionHolder2
  {
  }
}
