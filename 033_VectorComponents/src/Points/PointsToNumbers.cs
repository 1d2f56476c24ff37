using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using System;
using System.Collections.Generic;

namespace VectorComponents.Points
{
  /// <summary>
  /// Grasshopper component that converts a list of points into a list of numbers according to a coordinate pattern.
  /// </summary>
  [global::GrasshopperIO.IoIdAttribute("00000000-007C-4675-9A95-4BD2745295DF")]
  [global::Grasshopper2.AuthorAttribute("ObleDor")]
  public sealed class PointsToNumbers : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PointsToNumbers" /> class.
    /// </summary>
    public PointsToNumbers()
      : base(new Nomen("Points To Numbers", "Convert a list of points to a list of numbers.",
        "Vector", "Point", 50, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads a new instance of the <see cref="PointsToNumbers" /> component from the provided IO reader.
    /// </summary>
    /// <param name="reader">References a serialization reader object.</param>
    public PointsToNumbers(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Points", "Pt", "Points to convert.", Access.Twig)
        .Set(new Rhino.Geometry.Point3d(0, 1, 2), new Rhino.Geometry.Point3d(0.1, 0.2, 0.3));
      // Both conversion components share the same pattern presets, so the patterns stay symmetric.
      AddPresetPatterns(inputs.AddText("Pattern", "Pr", "Pattern text for the extraction of the coordinates.").Set("XYZ"));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Numbers", "Nm", "Numbers representing the point coordinates in the specified order.", Access.Twig);
    }

    /// <summary>
    /// Adds presets to the specified pattern input.
    /// </summary>
    /// <param name="pat">Pattern to add presets to.</param>
    internal static void AddPresetPatterns(Grasshopper2.Parameters.Parameter<string> pat)
    {
      pat.Presets.Add("XYZ", "Standard (x,y,z) coordinate ordering.", "XYZ");
      pat.Presets.Add("XZY", "Reversed Y and Z coordinate ordering.", "XZY");
      pat.Presets.Add("XY", "Two dimensional (x,y,0) coordinates.", "XY");
      pat.Presets.Add("XZ", "Two dimensional (x,0,z) coordinates.", "XZ");
      pat.Presets.Add("YZ", "Two dimensional (0,y,z) coordinates.", "YZ");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      static double ToNumber(Rhino.Geometry.Point3d point, char tag)
      {
        switch (tag)
        {
          case 'x': return point.X;
          case 'y': return point.Y;
          case 'z': return point.Z;
          // Unknown tags cannot reach this branch after validation; NaN is the fallback result.
          default: return double.NaN;
        }
      }

      access.GetTwig(0, out Twig<Rhino.Geometry.Point3d> points);
      access.GetItem(1, out string pat);
      // The returned pattern is lower-case and holds only x, y and z, which is what the tag switch
      // expects.
      pat = ValidatePattern(access, pat);
      if (string.IsNullOrEmpty(pat))
        return;

      // Each point produces exactly one number per tag. For example, 2 points with pattern "xzy"
      // give 6 numbers.
      var numbers = new List<Pear<double>>(points.LeafCount * pat.Length);
      for (int i = 0; i < points.LeafCount; i++)
      {
        var pt = points[i];
        // A null point still emits one null per tag, so the output keeps a fixed stride and stays
        // aligned with the point list.
        if (pt is null)
        { foreach (var tag in pat) numbers.Add(null); /* Write a sequence of nulls. */ }
        else
        { foreach (var tag in pat) numbers.Add(Pear<double>.Create(ToNumber(pt.Item, tag))); /* Extract coordinates for the specified tags. */ }
      }

      // Output list of numbers.
      access.SetTwig(0, Garden.TwigFromPears(numbers));
    }

    /// <summary>
    /// Validates the specified pattern input and reports the errors during evaluation.
    /// </summary>
    /// <param name="access">Access to the component algorithm.</param>
    /// <param name="input">Input to validate.</param>
    /// <returns>The validated input, lower-case, or null.</returns>
    internal static string ValidatePattern(IDataAccess access, string input)
    {
      // A null pattern is treated as empty text and so ends in the error below.
      input = input ?? string.Empty;
      input = input.ToLowerInvariant();
      // Repeats are kept after stripping, so "XXY" yields three numbers per point. Any other
      // characters are dropped rather than reported.
      input = input.StripAllExcept('x', 'y', 'z');
      if (input.Length == 0)
      {
        // Null is returned together with the error so callers can stop processing early.
        access.AddError("Invalid pattern notation.", "The pattern must consist at least one known tag: 'x', 'y', 'z'.");
        return null;
      }
      return input;
    }
  }
}
