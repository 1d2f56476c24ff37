/*
 * Attaches wireframe display metadata to any incoming value. It reads the value as a pear so that
 * its existing metadata comes along. It clamps four edge thicknesses to be non-negative and wraps
 * them, together with the wireframe flag, into MetaValues. It then merges that MetaData onto the
 * pear with MergeBehaviour.Overwrite.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using GrasshopperIO;

namespace Grasshopper2.Display;

/// <summary>
/// Shares all but the final digits with the TestDisplaySettings identifier; keep the two distinct.
/// </summary>
[IoId("00000000-a698-b7c8-6643-b7076c174900")]
[Author("ZalriTix")]
public sealed class TestWireframe : Components.Component
{
  public TestWireframe(IReader reader) : base(reader)
  {
  }

  public TestWireframe() : base(new Grasshopper2.UI.Nomen("Test Wireframe", "Tag arbitrary data with Display.Wireframe metadata.", "Mesh", "Display", 1, Grasshopper2.UI.Rank.Hidden))
  {
  }

  protected override void AddInputs(Components.InputAdder inputs)
  {
    // Generic input, so any data type can be tagged, not only meshes.
    inputs.AddGeneric("Value", "Vl", "Value to assign meta data to.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
    // Defaults to true, unlike the Wireframe input of TestDisplaySettings, so the tag is on unless
    // switched off.
    inputs.AddBoolean("Wireframe", "W", "Whether to draw downstream meshes in wireframe.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(true);
    // The defaults of 1, 2, 3 and 4 for welded, unwelded, naked and non-manifold edges match those
    // in TestDisplaySettings.
    inputs.AddInteger("Welded thickness", "Wt", "Welded-edge thickness in pixels. Zero skips welded edges.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(1);
    inputs.AddInteger("Unwelded thickness", "Ut", "Unwelded-edge thickness in pixels. Zero skips unwelded edges.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(2);
    inputs.AddInteger("Naked thickness", "Nt", "Naked-edge (true boundary) thickness in pixels. Zero skips naked edges.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(3);
    inputs.AddInteger("Non-manifold thickness", "Mt", "Non-manifold-edge (three or more faces) thickness in pixels. Zero skips them.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(4);
  }

  protected override void AddOutputs(Components.OutputAdder outputs)
  {
    outputs.AddGeneric("Data", "D", "Input data tagged with wireframe metadata.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(Components.IDataAccess access)
  {
    // GetIPear reads the whole pear rather than the bare value, so metadata already attached
    // upstream can be merged instead of lost.
    access.GetIPear(0, out var pear);
    access.GetItem(1, out bool wireframe);
    access.GetItem(2, out int weldedThickness);
    access.GetItem(3, out int unweldedThickness);
    access.GetItem(4, out int nakedThickness);
    access.GetItem(5, out int nonManifoldThickness);

    // With no value there is nothing to tag: no output is set and the thickness checks below are
    // skipped.
    if (pear is null)
      return;

    access.RectifyNonNegative(ref weldedThickness, "Welded thickness");
    access.RectifyNonNegative(ref unweldedThickness, "Unwelded thickness");
    access.RectifyNonNegative(ref nakedThickness, "Naked thickness");
    access.RectifyNonNegative(ref nonManifoldThickness, "Non-manifold thickness");

    // The chain stops at the first MetaValue that can't be created and reports one fixed error
    // text.
    if (!MetaValue.TryCreate(wireframe, out var wireframeMeta, out var message) ||
      !MetaValue.TryCreate(weldedThickness, out var weldedThicknessMeta, out message) ||
      !MetaValue.TryCreate(unweldedThickness, out var unweldedThicknessMeta, out message) ||
      !MetaValue.TryCreate(nakedThickness, out var nakedThicknessMeta, out message) ||
      !MetaValue.TryCreate(nonManifoldThickness, out var nonManifoldThicknessMeta, out message))
    {
      access.AddError("Meta error", "Could not create meta values for wireframe settings.");

      return;
    }

    // Five entries: the wireframe flag plus one thickness per edge class, each stored as the
    // clamped integer.
    var wireframeData = new MetaData(
      (StandardNames.Display.Wireframe, wireframeMeta)) +
    new MetaData((StandardNames.Display.WeldedThickness, weldedThicknessMeta)) +
    new MetaData((StandardNames.Display.UnweldedThickness, unweldedThicknessMeta)) +
    new MetaData((StandardNames.Display.NakedThickness, nakedThicknessMeta)) +
    new MetaData((StandardNames.Display.NonManifoldThickness, nonManifoldThicknessMeta));

    // Overwrite lets these five keys replace same-named metadata already on the pear, for example
    // a Wireframe value set earlier by TestDisplaySettings.
    access.SetPear(0, Pear.MergeMetaData(pear, wireframeData, MergeBehaviour.Overwrite));
  }
}
