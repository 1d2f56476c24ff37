/*
 * Raises a transformation to an integer power. A count of zero gives identity, one gives the
 * input, and larger counts multiply the transformation by itself. Negative counts do the same with
 * the inverse. When no inverse exists, an error is reported and the output is left empty.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Component to repeat transformations.
  /// </summary>
  [IoId("00000000-fe51-40f0-b50e-38bffb286939")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class RepeatTransform : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="RepeatTransform"/> component.
    /// </summary>
    public RepeatTransform()
      : base(new Nomen("Repeat Transformation", "Fully repeat a transformation a given number of times.", "Transform", "Util", 1, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="RepeatTransform"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public RepeatTransform(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      var transformationParameter = inputs.AddTransform("Transformation", "Tr", "Transformation to repeat.");
      // The default is a quarter turn about the Z axis through the world origin, so one repetition
      // rotates by 90 degrees.
      transformationParameter.Set(Rhino.Geometry.Transform.Rotation(Math.PI / 2.0, Rhino.Geometry.Point3d.Origin));

      var repetitionsParameter = inputs.AddInteger("Repetitions", "Re", "Number of repetitions.", new UiInteger(2, 0, 100));
      repetitionsParameter.Set(1);
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTransform("Transformation", "Tr", "Repeated transformation.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      access.GetTransform(0, out var transformation);

      access.GetItem(1, out int repetitions);

      // Zero repetitions means no motion, so identity is returned without using the input
      // transformation.
      if (repetitions == 0)
      {
        access.SetItem(0, Rhino.Geometry.Transform.Identity);
        return;
      }

      if (repetitions == 1)
      {
        access.SetItem(0, transformation);
        return;
      }

      if (repetitions > 1)
      {
        var t = transformation;
        
        // The loop runs repetitions - 1 times on top of the starting copy; with the default
        // quarter turn and repetitions = 3 it yields a 270 degree rotation.
        for (int i = 1; i < repetitions; i++)
          t *= transformation;
        
        access.SetItem(0, t);
        return;
      }

      // Only negative counts reach this point; a count of -2 with the default quarter turn applies
      // the inverse twice, giving a -180 degree rotation.
      if (transformation.TryGetInverse(out var inverse))
      {
        var t = inverse;

        for (int i = 1; i < -repetitions; i++)
          t *= inverse;

        access.SetItem(0, t);
      }
      else
      {
        access.AddError("Non-invertible transform", "The '" + access.NameIn(0) + "' input must provide an invertible transform if the repetition count is negative.");
      }
    }
  }
}
