using System;

using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;

namespace MigrationComponents.Core {
  /// <summary>
  /// Measures one property of a colour, like the Grasshopper 1 Image Sampler.
  /// </summary>
  [Grasshopper2.Author("ObleDor")]
  [GrasshopperIO.IoId("00000000-8566-4468-8cc0-a278efc9926f")]
  public sealed class ColourPropertyMigration : MigrationAideComponent {
    /// <summary>
    /// Property of the colour to measure.
    /// </summary>
    public enum ColourProperty {
      /// <summary>
      /// The red channel, see <see cref="ColourSpace.RGBA"/>.
      /// </summary>
      Red,

      /// <summary>
      /// The green channel, see <see cref="ColourSpace.RGBA"/>.
      /// </summary>
      Green,

      /// <summary>
      /// The blue channel, see <see cref="ColourSpace.RGBA"/>.
      /// </summary>
      Blue,

      /// <summary>
      /// The alpha channel, see <see cref="ColourSpace.RGBA"/>.
      /// </summary>
      Alpha,

      /// <summary>
      /// The hue channel, see <see cref="ColourSpace.HSVA"/>.
      /// </summary>
      Hue,

      /// <summary>
      /// The saturation channel, see <see cref="ColourSpace.HSVA"/>.
      /// </summary>
      Saturation,

      /// <summary>
      /// The value channel, see <see cref="ColourSpace.HSVA"/>.
      /// </summary>
      Value,
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public ColourPropertyMigration() : base(
      "Colour Property", "Measure one property of a colour the way the Grasshopper 1 Image Sampler did.", "Display", "Colour") { }

    /// <summary>
    /// Deserialises an instance.
    /// </summary>
    public ColourPropertyMigration(GrasshopperIO.IReader reader) : base(reader) => NameOutput();

    /// <summary>
    /// Adds component inputs.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) =>
      inputs.AddColour(
        "Colour", "Cl", "Colour to measure.",
        Grasshopper2.Parameters.Access.Item,
        Grasshopper2.Parameters.Requirement.MustExist);

    /// <summary>
    /// Adds component outputs.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs) =>
      outputs.AddNumber("Property", "P", "The measured property, between zero and one.", Grasshopper2.Parameters.Access.Item);

    /// <summary>
    /// Gets or sets the colour property to measure.
    /// </summary>
    public ColourProperty Property {
      // With no stored value this falls back to 0, which is Red. The value is stored as an int, so
      // the enum order must not change.
      get => (ColourProperty)CustomValues.Get("Property", 0);
      set {
        CustomValues.Set("Property", (int)value);
        // The output is renamed whenever the property changes, so its fallback name always matches
        // the measured property.
        NameOutput();
      }
    }

    /// <summary>
    /// This is also called after deserialising, because a loaded instance does not run the property
    /// setter.
    /// </summary>
    private void NameOutput() => Parameters.Output(0).FallbackName = Property.ToString();

    /// <summary>
    /// Orchestrates code execution whenever the component solves.
    /// </summary>
    /// <param name="access">Provides data input, output and diagnostics.</param>
    protected override void Process(IDataAccess access) {
      // Get the input colour and convert to RGBA for processing.
      access.GetItem(0, out Grasshopper2.Types.Colour.Colour colour);
      // Channels 0 to 2 of the RGBA form are red, green and blue. Alpha is read from the original
      // colour.
      var rgba = colour.WithSpace(Grasshopper2.Types.Colour.Space.Rgb);
      access.SetItem(0, Measure(rgba[0], rgba[1], rgba[2], colour.Alpha, Property));
    }

    internal static double Measure(double r, double g, double b, double a, ColourProperty property) {
      switch (property) {
        // RGBA
        case ColourProperty.Red: return r;
        case ColourProperty.Green: return g;
        case ColourProperty.Blue: return b;
        case ColourProperty.Alpha: return a;

        // Every property other than the four RGBA channels is worked out from red, green and blue
        // only.
        default: return MeasureHsv(r, g, b, property);
      }
    }

    static double MeasureHsv(double r, double g, double b, ColourProperty property) {
      var max = Math.Max(r, Math.Max(g, b));
      var min = Math.Min(r, Math.Min(g, b));
      var delta = max - min;
      // This is half the sum of max and min. For (1, 0.5, 0) it is 0.5.
      var sum = 0.5 * (max + min);

      switch (property) {
        // HSVA
        case ColourProperty.Value: return sum;
        case ColourProperty.Saturation:
          // Grey colours (max equal to min) give 0, which also avoids dividing by a zero delta.
          if (delta <= 0.0) return 0.0;
          // For (1, 0.5, 0) sum is 0.5, so the result is 1 / 1 = 1. Above 0.5 the divisor switches
          // to 2 - max - min.
          if (sum <= 0.5) return delta / (max + min);
          return delta / ((2.0 - max) - min);

        case ColourProperty.Hue:
          if (delta <= 0.0) return 0.0;
          double hue;
          // The hue sector depends on which channel is largest. Ties resolve in the order red,
          // green, blue.
          if (max == r) hue = (g - b) / delta;
          else if (max == g) hue = 2.0 + (b - r) / delta;
          else hue = 4.0 + (r - g) / delta;
          hue /= 6.0;
          // A negative result from the red sector is wrapped into 0 to 1. For (1, 0, 0.5), hue is
          // -0.5 / 6, giving about 0.917.
          if (hue < 0.0) hue += 1.0;
          return hue;

        // Only reached for an enum value outside the declared names, because the RGBA cases return
        // earlier.
        default: throw new ArgumentOutOfRangeException(nameof(property), property, "Unknown colour property.");
      }
    }
  }
}
