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
  /// Grasshopper component that converts a list of numbers into a list of points according to a coordinate pattern.
  /// </summary>
  [global::GrasshopperIO.IoIdAttribute("00000000-E35D-47E8-BA60-5176EA1A5E39")]
  [global::Grasshopper2.AuthorAttribute("ObleDor")]
  public sealed class NumbersToPoints : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NumbersToPoints" /> class.
    /// </summary>
    public NumbersToPoints()
      : base(new Nomen("Numbers To Points", "Convert a list of numbers into a list of points.",
        "Vector", "Point", 50, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads a new instance of the <see cref="NumbersToPoints" /> component from the provided IO reader.
    /// </summary>
    /// <param name="reader">References a serialization reader object.</param>
    public NumbersToPoints(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Numbers", "Nm", "Numbers to convert.", Access.Twig).Set(0, 1, 2, 0.1, 0.2, 0.3);
      PointsToNumbers.AddPresetPatterns(inputs.AddText("Pattern", "Pt", "Pattern text for the construction of the coordinates.").Set("XYZ"));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Points made by applying the pattern to the number list.", Access.Twig);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<double> numbers);
      access.GetItem(1, out string pat);
      pat = PointsToNumbers.ValidatePattern(access, pat);
      if (string.IsNullOrEmpty(pat))
        return;

      // This capacity is only an estimate; a trailing partial group still adds a point.
      var points = new List<Pear<Rhino.Geometry.Point3d>>(numbers.LeafCount / pat.Length);
      // The index advances inside the pattern loop, so each pass consumes pat.Length numbers.
      for (int i = 0; i < numbers.LeafCount; )
      {
        // Axes not named in the pattern default to zero. For example, "XZ" with 1 and 2 gives the
        // point (1,0,2).
        double? x = 0, y = 0, z = 0;
        foreach (var tag in pat)
        {
          if (i >= numbers.LeafCount)
          {
            access.AddError("Invalid input.", "The list of numbers is too short to complete a full '" + pat + "' pattern.");
            // A short tail reports an error but still creates a point from the values it has read,
            // with the unread axes left at zero.
            break; // Invalid input.
          }

          // A null number makes its axis null, which in turn turns the whole point into null.
          double? item = numbers.NullAt(i) ? (double?)null : numbers.ItemAt(i);
          i++;
          switch (tag)
          {
            case 'x': x = item; break;
            // When a tag repeats, the later number overwrites the earlier one for that axis.
            case 'y': y = item; break;
            case 'z': z = item; break;
          }
        }

        // Create pear object. Use null if there are nulls in the input values.
        if (x.HasValue && y.HasValue && z.HasValue)
          points.Add(Pear<Rhino.Geometry.Point3d>.Create(new Rhino.Geometry.Point3d(x.Value, y.Value, z.Value)));
        else points.Add(null);
      }

      // Output list of points.
      access.SetTwig(0, Garden.TwigFromPears(points));
    }
  }
}
