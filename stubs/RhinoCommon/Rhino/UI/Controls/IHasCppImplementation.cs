// Stand-in for the host SDK: Rhino.UI.Controls.IHasCppImplementation, a control with a native counterpart.
namespace Rhino.UI.Controls
{
  public interface IHasCppImplementation
  {
  }
}
