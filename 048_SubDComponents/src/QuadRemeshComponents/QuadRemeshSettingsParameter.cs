/*
 * Defines the Grasshopper parameter that stores and passes QuadRemeshSettingsGoo values; it is
 * hidden from the toolbar.
 */
using System;
using System.Collections.Generic;

using GH_IO.Serialization;

using Eto.Forms;

using Grasshopper.Kernel;

using Rhino.Geometry;

namespace QuadRemeshComponents
{
  public sealed class QuadRemeshSettingsParameter : GH_PersistentParam<QuadRemeshSettingsGoo>
  {
    public QuadRemeshSettingsParameter() : base("Quadmesh Settings", "QMS", "A collection of Quad-Remeshing settings", "Mesh", "Triangulation") { }

    public override Guid ComponentGuid => new Guid("{B7CBE6EB-0608-4038-88E0-50495A559A41}");
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    #region IO
    protected override System.Drawing.Bitmap Icon => XformComponents.Properties.Resources.QuadRemeshPropertiesParameter_24x24;
    #endregion

    #region casting

    /// <summary>
    /// A raw QuadRemeshParameters object is wrapped directly. Anything else is left to the base
    /// implementation.
    /// </summary>
    protected override QuadRemeshSettingsGoo PreferredCast(object data)
    {
      if (data is QuadRemeshParameters parameters)
        return new QuadRemeshSettingsGoo(parameters);

      return base.PreferredCast(data);
    }

    /// <summary>
    /// New instances start with a null value, which IsValid reports as invalid.
    /// </summary>
    protected override QuadRemeshSettingsGoo InstantiateT() => new QuadRemeshSettingsGoo();
    #endregion

    #region prompts
    /// <summary>
    /// Both prompts cancel, so values cannot be set through the set-one or set-multiple prompts.
    /// They have to come from wires or from persistent data.
    /// </summary>
    protected override GH_GetterResult Prompt_Plural(ref List<QuadRemeshSettingsGoo> values) => GH_GetterResult.cancel;
    protected override GH_GetterResult Prompt_Singular(ref QuadRemeshSettingsGoo value) => GH_GetterResult.cancel;


    #endregion
  }
}
