/*
 * Carries ScriptParameterType items one at a time as a hidden Grasshopper parameter, deriving from
 * GH_Param rather than BaseParam, so it has no watching, language override or file menus.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using RhinoCodePluginGH.Types;

namespace RhinoCodePluginGH.Parameters
{
  public sealed class ScriptParameterParam : GH_Param<ScriptParameterType>
  {
    #region constructor

    public ScriptParameterParam()
      : base("Script Input/Output Parameter", "SP", "Script input or output parameter", "Maths", "Script", GH_ParamAccess.item)
    { 
      // Reuses the same "ScriptParam" bitmap as the script source parameter.
      Icon = AssemblyResources.GetBitmap(GetType().Assembly, "ScriptParam");
    }

    #endregion

    #region properties

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    /// <summary>
    /// Fixed guid that identifies this parameter type in saved documents.
    /// </summary>
    public override Guid ComponentGuid { get; } 
      = new Guid("791ad613-4da4-4f2f-97b7-d3855c1bba98");

    protected override Bitmap Icon { get; }

    #endregion
  }
}
