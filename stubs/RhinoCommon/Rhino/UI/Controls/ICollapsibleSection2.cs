// Stand-in for the host SDK: Rhino.UI.Controls.ICollapsibleSection2, a section told when it joins or leaves a holder.
namespace Rhino.UI.Controls
{
  public interface ICollapsibleSection2 : ICollapsibleSection
  {
  }
}
