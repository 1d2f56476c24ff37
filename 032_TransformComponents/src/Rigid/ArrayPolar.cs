/*
 * Builds a polar array of rotations about a plane's normal, each lifted along that normal by an
 * optional elevation function, and applies them to a shape when one is supplied. The element
 * parameters come from the Range interval, so the Angle input is the step between neighbours
 * rather than a total sweep.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Transform = Rhino.Geometry.Transform;

namespace TransformComponents.Rigid
{
  [IoId("00000000-71a9-4f4f-bc2d-1c99ff696e29")]
  [Author("ObleDor")]
  public sealed class ArrayPolar : Component
  {
    public ArrayPolar()
    : base(
        new Nomen("Array Polar",
          "Create a polar array of rotations. If an input shape is provided, it will be transformed accordingly.",
          "Transform", "Rigid", 11, Rank.Normal, "Array AL"))
    {
    }

    public ArrayPolar(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
      inputs.AddPlane("Plane", "Pl", "Centre and orientation of polar array.").Set(Plane.WorldXY);
      inputs.AddAngle("Angle", "An", "Angle between adjacent elements.").Set(Angle.FromDegrees(15));
      inputs.AddInterval("Range", "Rn", "Number of array elements.").Set(new Interval(0, 18));
      inputs.AddFunction("Elevation", "El",
        "Optional function giving the elevation of each array element. The function must be scaled to element index, rather than element angle.",
          Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
      outputs.AddTransform("Transformations", "Tr", "List of transformations applied to each element in the array.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      var compoundMode = access.GetIPear(0, out var shapePear);

      access.GetItem(1, out Plane plane);
      access.GetItem(2, out Angle angle);
      access.GetItem(3, out Interval range);
      access.GetItem(4, out Function elevation);
      // With no function connected the elevation falls back to 0.0, so every element stays in the
      // plane and each transformation is a pure rotation.
      if (elevation == null)
        elevation = 0.0;

      // Array1D.StepAlongInterval over Range supplies the parameters, which serve as element
      // indices for both the rotation and the elevation lookup.
      var parameters = Array1D.StepAlongInterval(range);
      var transformations = new Transform[parameters.Length];
      for (int i = 0; i < parameters.Length; i++)
      {
        // The angle grows linearly with the parameter: with the 15° default, parameter 6 gives a
        // 90° turn.
        var rotation = Transform.Rotation(parameters[i] * angle.Radians, plane.Normal, plane.Origin);
        // Elevation is sampled at the parameter itself, not at the angle, and moves the element
        // along the plane normal.
        var translation = Transform.Translation(plane.Normal * elevation.Y(parameters[i]));
        // Rhino applies the right-hand factor first, so each element is lifted and then turned;
        // because the lift runs along the rotation axis, the two steps commute.
        transformations[i] = rotation * translation;
      }

      access.SetTwig(1, Garden.TwigFromList(transformations));

      if (compoundMode)
      {
        var shapes = new IPear[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
          shapes[i] = access.TryTransform(shapePear, transformations[i]);
        }

        access.SetTwig(0, Garden.ITwigFromPears(shapes));
      }
    }

  } // class
} // namespace
