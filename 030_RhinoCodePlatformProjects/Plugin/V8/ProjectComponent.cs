using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Component "[[COMPONENT-NAME]]" of the project: its script is the embedded data [[COMPONENT-DATA-ID]].
  /// </summary>
  public sealed class ProjectComponent_/*[[COMPONENT-CLASS]]*/ : ProjectComponent_Base
  {
    public ProjectComponent_/*[[COMPONENT-CLASS]]*/()
      : base("[[COMPONENT-NAME]]", "[[COMPONENT-NICKNAME]]", "[[COMPONENT-DESCRIPTION]]", "[[COMPONENT-CATEGORY]]", "[[COMPONENT-SUBCATEGORY]]", "[[COMPONENT-DATA-ID]]")
    { }

    /// <summary>
    /// A new Guid is parsed on every read, but from fixed text, so the value never changes between
    /// calls.
    /// </summary>
    public override Guid ComponentGuid => new Guid("[[COMPONENT-ID]]");

    public override GH_Exposure Exposure => GH_Exposure./*[[COMPONENT-EXPOSURE]]*/;

    public override bool Obsolete => /*[[COMPONENT-OBSOLETE]]*/;

    /// <summary>
    /// The icon is fetched by name on each access; this class keeps no copy of it.
    /// </summary>
    protected override Bitmap Icon => ProjectPlugin_Grasshopper.GetIcon("[[COMPONENT-ICON]]");
  }
}
