using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Contextual component "[[COMPONENT-NAME]]" of the project (a definition run with its context inputs and outputs):
  /// its script is the embedded data [[COMPONENT-DATA-ID]].
  /// </summary>
  public sealed class ProjectComponentCTX_/*[[COMPONENT-CLASS]]*/ : ProjectComponent_Base
  {
    public ProjectComponentCTX_/*[[COMPONENT-CLASS]]*/()
      : base("[[COMPONENT-NAME]]", "[[COMPONENT-NICKNAME]]", "[[COMPONENT-DESCRIPTION]]", "[[COMPONENT-CATEGORY]]", "[[COMPONENT-SUBCATEGORY]]", "[[COMPONENT-DATA-ID]]")
    { }

    public override Guid ComponentGuid => new Guid("[[COMPONENT-ID]]");

    public override GH_Exposure Exposure => GH_Exposure./*[[COMPONENT-EXPOSURE]]*/;

    public override bool Obsolete => /*[[COMPONENT-OBSOLETE]]*/;

    protected override Bitmap Icon => ProjectPlugin_Grasshopper.GetIcon("[[COMPONENT-ICON]]");
  }
}
