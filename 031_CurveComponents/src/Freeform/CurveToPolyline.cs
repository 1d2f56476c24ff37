/*
 * Converts one curve into a polyline using a main segment count plus optional tolerance,
 * edge-length and ratio constraints. The curve and segment count are regular inputs, and the seven
 * constraints are hidden modular inputs grouped as tolerances, edge lengths and ratios. Process
 * reads all nine inputs and clamps negative deviation and edge values to zero. It then makes sure
 * the edge maximum is not below the minimum and passes everything to RhinoCommon's ToPolyline. The
 * outputs are the polyline and its span count.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace CurveComponents.Freeform
{
  [IoId("00000000-d5b8-4ac1-b718-f8e0e97a76fd")]
  [Author("MarkT")]
  public sealed class CurveToPolyline : ModularComponent
  {
    public CurveToPolyline() : base(new Nomen("Curve To Polyline", "Convert a curve into a polyline.", "Curve", "Freeform", 30, Rank.Normal)) { }
    public CurveToPolyline(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      var example = Curve.CreateControlPointCurve([
        new Point3d(0.0, 0.0, 0.0),
        new Point3d(0.0, 1.0, 0.0),
        new Point3d(0.0, 1.0, 1.0),
        new Point3d(1.0, 1.0, 1.0),
        new Point3d(1.0, 1.0, 0.0),
        new Point3d(1.0, 0.0, 0.0),
      ]);
      // Resetting the domain gives the default curve a parameter range of 0 to 1.
      example.Domain = new Interval(0.0, 1.0);

      // Regular parameters
      inputs.RegularAdder.AddCurve("Curve", "Cr", "Curve to discretise.", Access.Item)
      .Set(example);
      inputs.RegularAdder.AddInteger("Main Segment Count", "Ms", "Main segment count to use in the polyline approximation.", Access.Item)
      .Set(6);

      // Hidden parameters
      inputs.AddHiddenNumber("Distance Deviation", "Dd", "Maximum distance from the curve to the polyline.", "Tolerances", OpenColor.Red5, Access.Item).Set(0.0);
      inputs.AddHiddenAngle("Angle Deviation", "Ad", "Maximum angle between unit tangents at adjacent vertices.", "Tolerances", OpenColor.Pink4, Access.Item).Set(Angle.FromDegrees(0.0));

      inputs.AddHiddenNumber("Minimum Edge", "E-", "Minimum edge length.", "Edge Length", OpenColor.Orange5, Access.Item).Set(0.0);
      inputs.AddHiddenNumber("Maximum Edge", "E+", "Maximum edge length.", "Edge Length", OpenColor.Yellow5, Access.Item).Set(0.0);

      inputs.AddHiddenNumber("Max Chord Length Ratio", "Cl", "Maximum ratio between the distance from the chord midpoint to the curve, and the length of chord.", "Ratios", OpenColor.Green5, Access.Item).Set(0.0);
      inputs.AddHiddenNumber("Max Aspect Ratio", "Ar", "Maximum ratio between the length of the longest chord and the length of the shortest chord.", "Ratios", OpenColor.Teal5, Access.Item).Set(0.0);
      inputs.AddHiddenInteger("Subsegment Count", "Ss", "Number of subsegments between each main segment.", "Ratios", OpenColor.Cyan5, Access.Item).Set(0);

      // Indices 2 to 8 are the hidden inputs in the order they were added, after the two regular
      // inputs.
      inputs[2].CustomValues.Set("__icon", "ToPolylineDistanceTolerance");
      inputs[3].CustomValues.Set("__icon", "ToPolylineAngleTolerance");
      inputs[4].CustomValues.Set("__icon", "ToPolylineMinEdge");
      inputs[5].CustomValues.Set("__icon", "ToPolylineMaxEdge");
      inputs[6].CustomValues.Set("__icon", "ToPolylineChordRatio");
      inputs[7].CustomValues.Set("__icon", "ToPolylineAspectRatio");
      inputs[8].CustomValues.Set("__icon", "ToPolylineSubSegment");
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddPolyline("Polyline", "Pl", "Polyline approximation of the curve.", Access.Item);
      outputs.RegularAdder.AddInteger("Segment Count", "Sc", "Number of segments in the polyline.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var data, out var assistant);
      access.GetItem(1, out int mainSegmentCount);
      // Input 2 carries the distance deviation and input 3 the angle deviation. They become
      // ToPolyline's distance tolerance and its maximum angle.
      access.GetItem(2, out double angleDeviation);
      access.GetItem(3, out Angle chordAngle);
      access.GetItem(4, out double minEdgeLength);
      access.GetItem(5, out double maxEdgeLength);
      access.GetItem(6, out double chordRatio);
      access.GetItem(7, out double aspectRatio);
      access.GetItem(8, out int subSegmentCount);

      Curve curve = assistant.ConvertToRhinoCurve(data);
      if (curve is null)
      {
        access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant curve.");
        return;
      }

      if (angleDeviation <= 0.0)
        angleDeviation = 0.0;

      if (chordAngle.Degrees <= 0.0)
        chordAngle = Angle.FromDegrees(0.0);

      if (minEdgeLength <= 0.0)
        minEdgeLength = 0.0;

      if (maxEdgeLength <= 0.0)
        maxEdgeLength = 0.0;

      // This check runs after clamping. A maximum left at 0 with a minimum of 2 raises the
      // warning, and the maximum becomes 2.
      if (maxEdgeLength < minEdgeLength)
      {
        access.AddWarning("Invalid Edge Constraint", "The minimum allowed edge length may not exceed the maximum.");
        maxEdgeLength = minEdgeLength;
      }

      // Arguments follow RhinoCommon's order: main and sub segment counts, maximum angle in
      // radians, chord length ratio, aspect ratio, distance tolerance, minimum and maximum edge
      // length, and true to keep the start point.
      var polyline = curve.ToPolyline(
        mainSegmentCount,
        subSegmentCount,
        chordAngle.Radians,
        chordRatio,
        aspectRatio,
        angleDeviation,
        minEdgeLength,
        maxEdgeLength,
        true
      );

      // ToPolyline returns a PolylineCurve. Its vertex list becomes the polyline output, and
      // SpanCount becomes the segment count.
      access.SetItem(0, polyline.ToPolyline());
      access.SetItem(1, polyline.SpanCount);
    }
  }
}
