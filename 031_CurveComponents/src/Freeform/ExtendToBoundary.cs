/*
 * Extends one or both ends of an open curve until it meets boundary shapes drawn from mixed input
 * data. Process converts the curve through its assistant. Each boundary item is turned into Rhino
 * geometry by trying a direct geometry cast, then a curve assistant, then a surface assistant.
 * Rhino's curve extension then runs against the collected list. Every early exit, and a failed
 * extension, outputs the original curve object, so downstream data keeps its input type.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace CurveComponents.Freeform
{
  [IoId("00000000-460e-4938-9c39-913aa1d916c6")]
  [Author("PeterK")]
  public sealed class ExtendToBoundary : Component
  {
    public ExtendToBoundary() : base(new Nomen("Extend To Boundary", "Extend a curve until it hits a boundary shape.", "Curve", "Freeform", 32, Rank.Normal)) { }
    public ExtendToBoundary(GrasshopperIO.IReader reader) : base(reader) { }
    
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to extend.", Access.Item)
        .Set([new Line(0.0, 0.0, 0.0, 1.0, 1.0, 0.0)]);
      
      inputs.AddEnum<CurveEnd>("Ends", "Ce", "Curve ends to extend.", CurveEnd.Both);
      inputs.AddEnum<CurveExtensionStyle>("Type", "Ty", "Extension type.", CurveExtensionStyle.Line);

      inputs.AddGeneric("Boundaries", "Bn", "Boundary shapes.", Access.Twig)
        .Set([new Circle(new Point3d(3.0, 2.0, 0.0), 2.0), new Line(-2.0, -3.0, 0.0, -2.0, 3.0, 0.0)]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Extended curve.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curveObj, out var curveAssist);
      access.GetItem(1, out CurveEnd ends);
      access.GetItem(2, out CurveExtensionStyle style);
      access.GetITwig(3, out var boundariesObj);

      // With no ends requested, the curve passes through without conversion.
      if (ends == CurveEnd.None)
      {
        access.SetItem(0, curveObj);
        return;
      }

      var curve = curveAssist.ConvertToRhinoCurve(curveObj);

      if (curve == null)
      {
        access.AddError("Invalid Curve", "Input data is not a known type of curve.");
        access.SetItem(0, curveObj);
        return;
      }

      // A closed curve has no free ends to extend, so it is returned as given with a warning.
      if (curve.IsClosed)
      {
        access.AddWarning("Closed Curve", "Closed curves cannot be extended.");
        access.SetItem(0, curveObj);
        return;
      }

      var boundaries = new List<GeometryBase>();
      ISurfaceAssistant? srfAssist = null;
      // Nulls are skipped. Objects deriving from GeometryBase are used directly, while structs
      // such as the default Circle and Line go on to the curve assistant.
      foreach (object obj in boundariesObj.NonNullItems)
      {
        // Regular objects.
        if (obj is GeometryBase geom)
        {
          boundaries.Add(geom);
          continue;
        }
        TypeAssistantServer.FindCurveAssistant(obj.GetType(), out var crvAssist);
        if (crvAssist != null)
        {
          var boundaryCurve = crvAssist.ConvertToRhinoCurve(obj);
          if (boundaryCurve != null)
          {
            boundaries.Add(boundaryCurve);
            continue;
          }
        }
        // Reached only when no curve assistant exists or its conversion returns null.
        TypeAssistantServer.FindSurfaceAssistant(obj.GetType(), out srfAssist);
        if (srfAssist != null)
        {
          var boundaryBrep = srfAssist.ConvertToBrep(obj);
          if (boundaryBrep != null)
          {
            boundaries.Add(boundaryBrep);
            continue;
          }
        }

        // An item that fits none of the three paths is skipped with its own warning, and the
        // remaining items are still processed.
        string name = Naming.Format(obj.GetType(), GrammarNumber.Singular);
        access.AddWarning("Unsupported Boundary", $"Data of type '{name}' is not a supported boundary shape type.");
      }
      
      if (boundaries.Count == 0)
      {
        access.AddError("Missing Boundaries", "At least one potential boundary must be provided.");
        access.SetItem(0, curveObj);
        return;
      }

      // A null result means no extension was produced, so the original object is output with a
      // warning.
      object? ret = curve.Extend(ends, style, boundaries);
      if (ret == null)
      {
        access.AddWarning("Failed Extension", "Curve could not be extended to any of the boundary shapes.");
        ret = curveObj;
      }

      access.SetItem(0, ret);
    }
  }
}
