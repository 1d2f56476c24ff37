/*
 * Builds sweep surfaces from one rail and a twig of shape curves, using Rhino's
 * Brep.CreateFromSweep. Process reads the shapes, rail and option tuple by the input indices set
 * up in AddInputs, and converts the curves through CurveBroker. It then unpacks the options and
 * resolves closure: an explicit Open or Closed wins, otherwise the sweep follows whether the rail
 * is closed. The rebuild mode and the document tolerance come next, and then the sweep. Results go
 * out as one twig, or the component reports an error and outputs nothing.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform;

/// <summary>
/// General information regarding this component.
/// </summary>
[IoId("00000000-30EE-41f7-9A72-90958AA1A037")]
[Author("ObleDor")]
public sealed class Sweep1Exotic : Component, IPinCushion
{
    #region Construction

    /// <summary>
    /// Initialises a new instance of the <see cref="Sweep1Exotic"/> class.
    /// </summary>
    public Sweep1Exotic() : base(new Nomen("Sweep 1 Exotic", "Create a sweep surface from one rail, several shape curves and advanced options.", "Surface", "Freeform", 6,
      Rank.Vital))
    {
    }

    /// <summary>
    /// Deserialising constructor.
    /// </summary>
    /// <param name="reader">The source io reader.</param>
    public Sweep1Exotic(IReader reader) : base(reader)
    {
    }

    #endregion

    /// <summary>
    /// The order here fixes the indices Process reads: shapes 0, rail 1, options 2. Reordering
    /// inputs would break those reads.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      // Twig access lets all shape curves of a branch feed a single sweep call.
      inputs.AddCurve("Shapes", "Sh", "One or more sweep shape curves.", Access.Twig);
      // A single rail per solution; a rail that is not a recognised curve stops processing.
      inputs.AddCurve("Rail Curve", "Rc", "Sweep rail curve.", Access.Item);
      ((Parameter<NTuple>)inputs.AddTuple("Sweep Options", "Op", "Sweep options. These options can be created using separate components available in the Surface-Freeform panel.", Access.Item))
        .Set([FreeformSweepOptions.DefaultOptions]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      // Twig output because one sweep call can return several Breps.
      outputs.AddSurface("Surfaces", "Sf", "One or more surfaces based on sweep curves and options.", Access.Twig);
    }

    #region IPinCushion interface

    /// <summary>
    /// Gets the supported pins on this component.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        // Only the absolute tolerance pin is offered.
        yield return AbsoluteTolerancePin.Id;
      }
    }

    #endregion IPinCushion interface

    /// <summary>
    /// Runs once per data match, so each shape twig is swept along one rail.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Access inputs.
      access.GetITwig(0, out ITwig shapeCurvesTwig);

      // Read as object so that CurveBroker can convert whatever curve-like type arrives.
      access.GetItem(1, out object railTarget);

      // Unless replaced, this holds the default options tuple set on the input in AddInputs.
      access.GetItem(2, out NTuple sweepOptions);

      // Ascertain curves.
      var shapes = CurveBroker.ToRhinoCurves((IEnumerable<object>)shapeCurvesTwig.NonNullItems);
      // A null result means the item could not be turned into a Rhino curve.
      var rail = CurveBroker.ToRhinoCurve(railTarget);
      if (rail is null)
      {
        // The error names the rail input by its display name, taken from index 1.
        access.AddError($"The '{access.NameIn(1)}' input contains the wrong data.", "Sweep rails must be a recognised type of curve.");
        return;
      }

      // Parse sweep options.
      FreeformSweepOptions.ParseSweepOptions(
        sweepOptions, out var ghClosed, out var sweepFrame, out var sweepBlend, out var sweepMiter,
        out var contactOverride, out int rebuildPtCount, out double rebuildTolerance,
        out var majorOverride, out var minorOverride);

      // Create required potential sweep parameters.
      bool isClosed = ghClosed switch
      {
        GhSweepClosed.Open => false,
        GhSweepClosed.Closed => true,
        _ => rail.IsClosed
      };

      // A positive point count takes precedence over tolerance: count 10 with tolerance 0.01 gives
      // Rebuild, count 0 with 0.01 gives Refit, and both zero leave None.
      var rebuild = SweepRebuild.None;
      if (rebuildPtCount > 0) rebuild = SweepRebuild.Rebuild;
      else if (rebuildTolerance > 0) rebuild = SweepRebuild.Refit;

      // Ascertain document tolerance
      access.GetTolerance(out double tol);

      // Sweep.
      var sweepResult = Brep.CreateFromSweep(rail, shapes,
        majorOverride, minorOverride, sweepFrame, contactOverride, isClosed,
        sweepBlend, sweepMiter, tol, rebuild, rebuildPtCount, rebuildTolerance);

      // Check success.
      if (sweepResult.IsNullOrEmpty())
      {
        // A null or empty result array becomes an error and no output is set.
        access.AddError("Sweep failure.",
          "The sweep surface could not be resolved given these rail and shape curves.");
        return;
      }

      // Set output.
      access.SetTwig(0, sweepResult);
    }
}
