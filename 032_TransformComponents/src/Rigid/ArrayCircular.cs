/*
 * Splits a full turn evenly into count rotations about a plane's normal through its origin and
 * outputs them. When the shape input yields a value, it also outputs the shape moved by each
 * rotation. Unlike the arc-shaped array there is no extent option, and count is used exactly as
 * read.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Transform = Rhino.Geometry.Transform;

namespace TransformComponents.Rigid
{
  [IoId("00000000-00c1-428c-aeb0-f0da29b369c2")]
  [Author("ObleDor")]
  public sealed class ArrayCircular : Component
  {
    public ArrayCircular()
    : base(
        new Nomen("Array Circular",
          "Create a circular array of rotations. If an input shape is provided, it will be transformed accordingly.",
            "Transform", "Rigid", 11, Rank.Normal, "Array AK"))
    {
    }

    public ArrayCircular(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
      inputs.AddPlane("Plane", "Pl", "Centre and orientation of circular array.").Set(Plane.WorldXY);
      inputs.AddInteger("Count", "Cn", "Number of elements in the array.", new UiInteger(12, 1, 100));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
      outputs.AddTransform("Transformations", "Tr", "List of rotations applied to each element in the array.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      var compoundMode = access.GetIPear(0, out var shapePear);

      access.GetItem(1, out Plane plane);
      access.GetItem(2, out int count);

      var transformations = new Transform[count];
      for (int i = 0; i < count; i++)
      {
        // Angles run from 0 in steps of 2π / count and stop one step short of a full turn, so the
        // start is not repeated: count 12 gives 0°, 30°, …, 330°.
        double t = i * Math.PI * 2 / (double)count;
        transformations[i] = Transform.Rotation(t, plane.Normal, plane.Origin);
      }

      // Transformations are output in angle order, and the shapes below use the same indices.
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
