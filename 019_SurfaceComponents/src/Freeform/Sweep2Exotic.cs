/*
 * Builds sweep surfaces from two rails and a twig of shape curves, using Rhino's two-rail
 * Brep.CreateFromSweep. Process reads inputs by the indices set in AddInputs and converts both
 * rails through CurveBroker. Processing stops at the first rail that fails to convert. Options
 * from the tuple supply closure, roadlike top, rebuild settings and overrides. Closure defaults to
 * the rails' own state only when no explicit choice is given. Results leave as one twig, or an
 * error is reported with nothing output.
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
[IoId("00000000-1868-4540-8D46-E2AD7A8FF1F0")]
[Author("ObleDor")]
public sealed class Sweep2Exotic : Component, IPinCushion
{
    #region Construction

    /// <summary>
    /// Initialises a new instance of the <see cref="Sweep2Exotic"/> class.
    /// </summary>
    public Sweep2Exotic() : base(new Nomen("Sweep 2 Exotic", "Create a sweep surface from two rails, several shape curves and advanced options.", "Surface", "Freeform", 6,
      Rank.Vital))
    {
    }

    /// <summary>
    /// Deserialising constructor.
    /// </summary>
    /// <param name="reader">The source io reader.</param>
    public Sweep2Exotic(IReader reader) : base(reader)
    {
    }

    #endregion

    /// <summary>
    /// Input order fixes the indices Process uses: shapes 0, first rail 1, second rail 2, options
    /// 3.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      // Twig access passes every shape curve of a branch into one sweep.
      inputs.AddCurve("Shapes", "Sh", "One or more sweep shape curves.", Access.Twig);
      // First rail, also the one whose name appears in the first conversion error.
      inputs.AddCurve("First Rail", "R1", "First sweep rail curve.", Access.Item);
      inputs.AddCurve("Second Rail", "R2", "Second sweep rail curve.", Access.Item);
      ((Parameter<NTuple>)inputs.AddTuple("Sweep Options", "Op", "Sweep options. These options can be created using separate components available in the Surface-Freeform panel.", Access.Item))
        .Set([DoubleSweepOptions.DefaultOptions]);
    }

    /// <summary>
    /// A single sweep may return several Breps, hence twig output.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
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
        // Only the absolute tolerance pin is supported.
        yield return AbsoluteTolerancePin.Id;
      }
    }

    #endregion IPinCushion interface

    /// <summary>
    /// Runs per data match, sweeping one shape twig between one pair of rails.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Access inputs.
      access.GetITwig(0, out ITwig shapeCurvesTwig);

      // Rails are read as object so CurveBroker can convert any supported curve type.
      access.GetItem(1, out object firstRailTarget);

      access.GetItem(2, out object secondRailTarget);

      // Holds the default double-sweep options set in AddInputs unless another tuple arrives.
      access.GetItem(3, out NTuple sweepOptions);

      // Ascertain curves.
      var shapes = CurveBroker.ToRhinoCurves((IEnumerable<object>)shapeCurvesTwig.NonNullItems);
      // Both rails are converted before either is checked.
      var firstRail = CurveBroker.ToRhinoCurve(firstRailTarget); // Rail 1
      var secondRail = CurveBroker.ToRhinoCurve(secondRailTarget); // Rail 2
      // The first rail is tested first, so if both fail only its error is reported.
      if (firstRail is null)
      {
        access.AddError($"The '{access.NameIn(1)}' input contains the wrong data.", "Sweep rails must be a recognised type of curve.");
        return;
      }
      // Reached only when the first rail converted; reports the second input by name.
      if (secondRail is null)
      {
        access.AddError($"The '{access.NameIn(2)}' input contains the wrong data.", "Sweep rails must be a recognised type of curve.");
        return;
      }

      // Parse sweep options.
      DoubleSweepOptions.ParseSweepOptions(sweepOptions, out var ghClosed,
        out bool roadlikeTop, out _,
        out int rebuildPtCount, out double rebuildTolerance,
        out var majorOverride, out var minorOverride);

      // Create required potentialsweep parameters.
      bool isClosed = ghClosed switch
      {
        GhSweepClosed.Open => false,
        GhSweepClosed.Closed => true,
        _ => firstRail.IsClosed && secondRail.IsClosed
      };

      // Point count outranks tolerance: count 8 with tolerance 0.1 gives Rebuild, count 0 with
      // tolerance 0.1 gives Refit, and both zero leave None. Without an explicit closure choice,
      // the sweep is closed only when both rails are closed, so one open rail gives an open sweep.
      var rebuild = SweepRebuild.None;
      if (rebuildPtCount > 0) rebuild = SweepRebuild.Rebuild;
      else if (rebuildTolerance > 0) rebuild = SweepRebuild.Refit;

      // Ascertain document tolerance
      access.GetTolerance(out double tol);

      // Sweep.
      var sweepResult = Brep.CreateFromSweep(firstRail, secondRail, shapes,
        majorOverride, minorOverride, isClosed, tol,
        rebuild, rebuildPtCount, rebuildTolerance, roadlikeTop);

      // Check success.
      if (sweepResult.IsNullOrEmpty())
      {
        // Covers both a null and an empty result, and leaves the output unset.
        access.AddError("Sweep failure.",
          "The sweep surface could not be resolved given these rail and shape curves.");
        return;
      }

      // Set output.
      access.SetTwig(0, sweepResult);
    }
}
