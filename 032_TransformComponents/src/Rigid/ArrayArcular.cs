/*
 * Builds rotations about a plane's normal through its origin, spread over a sweep angle, and
 * applies each one to a shape when one is supplied. StepAlongSweep turns the sweep, count and
 * extent rule into a list of angles, and Process converts each angle into a rotation in the same
 * order.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Transform = Rhino.Geometry.Transform;

namespace TransformComponents.Rigid
{
  [IoId("00000000-185a-455c-8b0a-0001c91bac7e")]
  [Author("ObleDor")]
  public sealed class ArrayArcular : Component
  {
    public ArrayArcular()
    : base(
        new Nomen("Array Arcular",
          "Create an arc shaped array of rotations spanning a sweep angle. If an input shape is provided, it will be transformed accordingly.",
            "Transform", "Rigid", 11, Rank.Normal, "Array AM"))
    {
    }

    public ArrayArcular(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
      inputs.AddPlane("Plane", "Pl", "Centre and orientation of the array.").Set(Plane.WorldXY);
      inputs.AddAngle("Angle", "An", "Sweep angle of the array, measured counter-clockwise from the plane x-axis.").Set(Angle.FromDegrees(180));
      inputs.AddInteger("Count", "Cn", "Number of elements in the array.", new UiInteger(6, 1, 100));
      inputs.AddEnum("Extent", "Ex", "Rule for how the sweep is filled with elements.", ArrayExtent.FullArc);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
      outputs.AddTransform("Transformations", "Tr", "List of rotations applied to each element in the array.", Access.Twig);
    }

    /// <summary>
    /// Returns angles in radians, starting from 0. StopShort splits the sweep into count equal
    /// steps and never reaches its end, e.g. sweep π with count 4 gives 0, π/4, π/2, 3π/4.
    /// </summary>
    public static double[] StepAlongSweep(double sweep, int count, ArrayExtent extent)
    {
      if (count <= 0)
        return Array.Empty<double>();

      if (extent == ArrayExtent.StopShort)
      {
        var parameters = new double[count];
        for (int i = 0; i < count; i++)
        {
          parameters[i] = sweep * i / count;
        }

        return parameters;
      }
      else
      {
        // A single element has no step to divide by, so it sits at angle 0, or under OmitLast it
        // is dropped and nothing is returned.
        if (count == 1)
        {
          return extent == ArrayExtent.OmitLast ? Array.Empty<double>() : new double[1];
        }


        // The other rules step by sweep / (count − 1) so the last angle lands on the sweep: count
        // 6 over 180° gives 0°, 36°, …, 180°, and OmitLast stops before that final 180°.
        var total = extent == ArrayExtent.OmitLast ? count - 1 : count;
        var parameters = new double[total];
        for (int i = 0; i < total; i++)
        {
          parameters[i] = sweep * i / (count - 1);

        }

        return parameters;

      }
    }

    protected override void Process(IDataAccess access)
    {
      var compoundMode = access.GetIPear(0, out var shapePear);

      access.GetItem(1, out Plane plane);
      access.GetItem(2, out Angle angle);

      access.GetItem(3, out int count);
      access.GetItem(4, out ArrayExtent extent);
      // Count goes through RectifyDomain with the range 0 to int.MaxValue; a count of 0 makes
      // StepAlongSweep return no angles, so both outputs get empty twigs.
      access.RectifyDomain(ref count, (0, int.MaxValue), "count");

      var parameters = StepAlongSweep(angle.Radians, count, extent);
      var transformations = new Transform[parameters.Length];
      for (int i = 0; i < parameters.Length; i++)
      {
        // Each angle becomes a rotation about the plane normal through the plane origin, so a
        // shape's offset from that origin is what sweeps around.
        transformations[i] = Transform.Rotation(parameters[i], plane.Normal, plane.Origin);
      }
  

      access.SetTwig(1, Garden.TwigFromList(transformations));

      if (compoundMode)
      {
        var shapes = new IPear[transformations.Length];
        for (int i = 0; i < transformations.Length; i++)
        {
          shapes[i] = access.TryTransform(shapePear, transformations[i]);
        }

        access.SetTwig(0, Garden.ITwigFromPears(shapes));
      }
    }

  } // class
} // namespace
