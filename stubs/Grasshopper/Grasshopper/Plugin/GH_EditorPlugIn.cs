// Stand-in for the older node editor's host plug-in: the plug-in the host loads for the older editor
// (its id is the assembly's Guid). It has no editor window and no commands; part 006 finds it by its
// id and asks it for the interop object through which it brings older-editor documents over.
using Rhino.PlugIns;

namespace Grasshopper.Plugin
{
  public class GH_EditorPlugIn : PlugIn
  {
    /// <summary>The object part 006 talks to the older editor through.</summary>
    public object GetInteropObject() => new GH_InteropObject();
  }
}
