/*
 * Defines a plug-in type whose constructor is empty and which adds no behavior.
 */
using Rhino.PlugIns;

namespace Rhino.Toolbars
{
  public class ToolbarsPlugin : PlugIn
  {
    public ToolbarsPlugin()
    {
    }
  }
}
