using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display;

/// <summary>
/// Represents a curve Guise.
/// </summary>
/// <remarks>
/// Used to tweak the properties of curve graphics.
/// Unset values of a curve Guise can be resolved from another curve Guise.
/// </remarks>
[IoId("00000000-2ACA-4BC8-836F-D897687C0023")]
public sealed class GuiseCurve : IStorable
  {
  /// <summary>
  /// Constructs a new Guise with the specified Stroke, Colour, and dashes.
  /// </summary>
  public GuiseCurve(Color colour, float stroke, Dashes dashes = Dashes.Solid)
    {
    // No validation is done, so unset markers such as NaN stroke, the unset colour, or
    // Dashes.Unset pass straight through the constructor.
    Colour = colour;
    Stroke = stroke;
    Dashes = dashes;
    }

  /// <summary>
  /// Deserializes a Guise from an IO reader.
  /// </summary>
  /// <param name="reader"></param>
  public GuiseCurve(IReader reader)
    {
    // The stored Dashes value is cast to the enum without a range check.
    Stroke = reader.Number32("Stroke");
    Colour = reader.EtoColor("Colour");
    Dashes = (Dashes)reader.Integer32("Dashes");
    }

  /// <summary>
  /// Serializes the Guise to an IO writer.
  /// </summary>
  /// <param name="writer"></param>
  public void Store(IWriter writer)
    {
    writer.Number32("Stroke", Stroke);
    writer.EtoColor("Colour", Colour);
    writer.Integer32("Dashes", (int) Dashes);
    }

  /// <summary>
  /// Gets the Stroke, or <see cref="float.NaN"/> if not set.
  /// </summary>
  public float Stroke { get; }
  /// <summary>
  /// Returns whether the Guise Stroke has been set.
  /// </summary>
  public bool HasStroke => !float.IsNaN(Stroke);

  /// <summary>
  /// Gets the Colour, or <see cref="Defaults.UnsetColour"/> if not set.
  /// </summary>
  public Color Colour { get; }
  /// <summary>
  /// Returns whether the Guise Colour has been set.
  /// </summary>
  public bool HasColour => Colour != Defaults.UnsetColour;

  /// <summary>
  /// Gets the dash type (default <see cref="Dashes.Solid">solid</see>), or <see cref="Dashes.Unset"/> if not set.
  /// </summary>
  public Dashes Dashes { get; }
  /// <summary>
  /// Returns whether the Guise Dashes has been set.
  /// </summary>
  public bool HasDashes => Dashes != Dashes.Unset;

  /// <summary>
  /// This is true only when stroke, colour and dashes are all unset.
  /// </summary>
  internal bool AllUnused => !HasStroke && !HasColour && !HasDashes;

  /// <summary>
  /// Changes the Stroke of this Guise.
  /// </summary>
  public GuiseCurve WithStroke(float stroke)
    {
    return new GuiseCurve(Colour, stroke, Dashes);
    }

  /// <summary>
  /// Changes the Colour of this Guise.
  /// </summary>
  public GuiseCurve WithColour(Color colour)
    {
    return new GuiseCurve(colour, Stroke, Dashes);
    }

  /// <summary>
  /// Changes the Dashes of this Guise.
  /// </summary>
  public GuiseCurve WithDashes(Dashes dashes)
    {
    return new GuiseCurve(Colour, Stroke, dashes);
    }

  /// <summary>
  /// Removes the Stroke of this Guise.
  /// </summary>
  public GuiseCurve WithoutStroke()
    {
    // The unset number is what makes HasStroke false; HasStroke checks for NaN.
    return new GuiseCurve(Colour, Defaults.UnsetNumber, Dashes);
    }

  /// <summary>
  /// Removes the Colour of this Guise.
  /// </summary>
  public GuiseCurve WithoutColour()
    {
    return new GuiseCurve(Defaults.UnsetColour, Stroke, Dashes);
    }

  /// <summary>
  /// Removes the Dashes of this Guise.
  /// </summary>
  public GuiseCurve WithoutDashes()
    {
    return new GuiseCurve(Colour, Stroke, Display.Dashes.Unset);
    }

  /// <summary>
  /// Only the colour comes from a point Guise, because it has no stroke or dashes to give. Stroke
  /// and dashes stay as set or unset on the basis.
  /// </summary>
  internal static GuiseCurve Resolve(GuiseCurve basis, GuisePoint fallback)
    {
    var colour = basis.Colour;
    Defaults.Resolve(ref colour, fallback.Colour);

    return new GuiseCurve(colour, basis.Stroke, basis.Dashes);
    }

  /// <summary>
  /// Each field is filled from the fallback only when it is unset on the basis, and values already
  /// set are kept. The fallback may itself be unset in some fields, so the result can still have
  /// gaps.
  /// </summary>
  internal static GuiseCurve Resolve(GuiseCurve basis, GuiseCurve fallback)
    {
    var colour = basis.Colour;
    var stroke = basis.Stroke;
    var dashes = basis.Dashes;

    Defaults.Resolve(ref colour, fallback.Colour);
    Defaults.Resolve(ref stroke, fallback.Stroke);
    Defaults.Resolve(ref dashes, fallback.Dashes);

    return new GuiseCurve(colour, stroke, dashes);
    }
  }
