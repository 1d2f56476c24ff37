#region Usings

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

#endregion

namespace SurfaceComponents.Freeform;

/// <summary>
/// Grasshopper2 component that can create a sum surface given two curves.
/// </summary>
[IoId("00000000-2435-479f-90bc-fb017ca41689")]
[Author("J.Doe")]
public sealed class SumSurface : Component
{
  #region Initialisation
  /// <summary>
  /// Create the Sum Surface component.
  /// </summary>
  public SumSurface() : base(new Nomen("Sum Surface", "Create a sum surface by sliding one curve along another.", "Surface", "Freeform", 2))
  {
  }
  
  /// <summary>
  /// Deserialise the Sum Surface component.
  /// <param name="reader">Reader</param>
  /// </summary>
  public SumSurface(IReader reader) : base(reader)
  {
  }
  #endregion

  #region Overrides

  /// <summary>
  /// Add Sum Surface inputs.
  /// </summary>
  /// <param name="inputs"></param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("First Curve", "C1", "First edge curve.").Set(new Line(0, 0, 0, 2, 0, 0));
    inputs.AddCurve("Second Curve", "C2", "Second edge curve.").Set(new Arc(new Point3d(0, 0, 0), new Point3d(0, 1, .5), new Point3d(0, 2, 0)));
  }

  /// <summary>
  /// Add Sum Surface outputs.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSurface("Sum Surface", "Sf", "Sum surface from two edge curves.");
  }

  /// <summary>
  /// Sum Surface processing.
  /// </summary>
  /// <param name="access">Access for Inputs and Outputs.</param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object crvInput1);
    access.GetItem(1, out object crvInput2);
    
    // Either input may fail to convert, and each failure reports its own input by name before
    // stopping.
    var crv1 = CurveBroker.ToRhinoCurve(crvInput1);
    var crv2 = CurveBroker.ToRhinoCurve(crvInput2);
    if (crv1 is null)
    {
      access.AddError("The '" + access.NameIn(0) + "' input is not a valid curve.", "Only data which can be converted into a valid Rhino curve can be used to construct a sum surface.");
      return;
    }
    if (crv2 is null)
    {
      access.AddError("The '" + access.NameIn(1) + "' input is not a valid curve.", "Only data which can be converted into a valid Rhino curve can be used to construct a sum surface.");
      return;
    }
    // The surface is formed by sweeping the second curve along the first, using the curves as
    // given.
    access.SetItem(0, Rhino.Geometry.SumSurface.Create(crv1, crv2));
  }
  #endregion
}
