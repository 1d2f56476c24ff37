/*
 * Declares one Python 2 component: it hands its names and Base64 script to ProjectComponent_Base,
 * which runs the script each solution step, using the parameters' nicknames as the script's
 * variable names.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Python 2 component "[[COMPONENT-NAME]]" of the project, with its script's inputs and outputs.
  /// </summary>
  public sealed class ProjectComponent_/*[[COMPONENT-CLASS]]*/ : ProjectComponent_Base
  {
    /// <summary>
    /// The base decodes the last argument from Base64 at construction, so invalid data throws when
    /// the component is created.
    /// </summary>
    public ProjectComponent_/*[[COMPONENT-CLASS]]*/()
      : base("[[COMPONENT-NAME]]", "[[COMPONENT-NICKNAME]]", "[[COMPONENT-DESCRIPTION]]", "[[COMPONENT-CATEGORY]]", "[[COMPONENT-SUBCATEGORY]]", "[[COMPONENT-DATA]]")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pm)
    {
/*[[COMPONENT-INPUTS]]*/
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pm)
    {
/*[[COMPONENT-OUTPUTS]]*/
    }

    public override Guid ComponentGuid => new Guid("[[COMPONENT-ID]]");

    public override GH_Exposure Exposure => GH_Exposure./*[[COMPONENT-EXPOSURE]]*/;

    public override bool Obsolete => /*[[COMPONENT-OBSOLETE]]*/;

    /// <summary>
    /// Null when the icon data is not valid Base64.
    /// </summary>
    protected override Bitmap Icon => ProjectPlugin_Grasshopper.GetIcon("[[COMPONENT-ICON]]");
  }
}
