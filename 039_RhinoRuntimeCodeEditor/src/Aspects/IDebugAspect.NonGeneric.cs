/*
 * Declares a list of debug items with debug controls and a settable selected item.
 */
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Projects;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface IDebugAspect : IListAspect<IDebugItem>
  {
    IDebugControls DebugControls { get; set; }

    IDebugItem Selected { set; get; }

    void UnSelect();
  }
}
