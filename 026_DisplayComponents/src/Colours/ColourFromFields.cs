using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The ColourFromFields component creates a colour out of scalar field values for each channel of the specified colour space.
  /// </summary>
  [IoId("00000000-ffa9-4e1e-b197-61630be2aa9d"), Author("ObleDor")]
  public sealed class ColourFromFields : Component
  {
    /// <summary>
    /// Sets the display name, description and the Display &gt; Colour placement.
    /// </summary>
    public ColourFromFields() : base(new Nomen("Colour From Fields", "Create a colour out of scalar field values.", "Display", "Colour", 3))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourFromFields(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify the point, scalar fields, and colour space.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      var p = inputs.AddPoint("Point", "Pt", "Field measurement location.");
      p.Set(Point3d.Origin);

      var p1 = inputs.AddField("First Field", "F1", "First scalar field to measure.");
      // Each field defaults to the constant 0.0, so the unwired default in Rgb is black.
      p1.Set(0.0);

      var p2 = inputs.AddField("Second Field", "F2", "Second scalar field to measure.");
      p2.Set(0.0);

      var p3 = inputs.AddField("Third Field", "F3", "Third scalar field to measure.");
      p3.Set(0.0);

      // Space3 lists only the three-channel spaces, since exactly three field values are supplied.
      inputs.AddEnum("Colour Space", "Sp", "Colour space to use.", Space3.Rgb);
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the created colour to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    => outputs.AddColour("Colour", "Cl", "Colour with channel values derived from field measurements.");

    /// <summary>
    /// Processes the input data and sets the output colour based on the scalar field values and the specified colour space.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d pt);
      access.GetItem(1, out Field a);
      access.GetItem(2, out Field b);
      access.GetItem(3, out Field c);
      access.GetItem(4, out Space3 space);

      // All three fields are sampled at the same point, giving channels x, y and z in that order.
      var x = a.ScalarAt(pt);
      var y = b.ScalarAt(pt);
      var z = c.ScalarAt(pt);

      // The meaning and expected range of x, y and z depend on the space. For example, in Hsv the
      // x value is a hue in degrees, while in Rgb it is a red channel.
      switch (space)
      {
        case Space3.Rgb:
          access.SetItem(0, Colour.FromRgb(x, y, z));
          break;
        case Space3.RgbLinear:
          access.SetItem(0, Colour.FromRgbLinear(x, y, z));
          break;
        case Space3.Hsv:
          access.SetItem(0, Colour.FromHsv(x, y, z));
          break;
        case Space3.Hsl:
          access.SetItem(0, Colour.FromHsl(x, y, z));
          break;
        case Space3.Hsp:
          access.SetItem(0, Colour.FromHsp(x, y, z));
          break;
        case Space3.Cmy:
          access.SetItem(0, Colour.FromCmy(x, y, z));
          break;
        case Space3.Xyz:
          access.SetItem(0, Colour.FromXyz(x, y, z));
          break;
        case Space3.Lab:
          access.SetItem(0, Colour.FromLab(x, y, z));
          break;
        case Space3.Yxy:
          access.SetItem(0, Colour.FromYxy(x, y, z));
          break;
        default:
          // Any Space3 value added later without a case here reports an error and sets no output.
          access.AddError("Unknown Colour Space", $"Unknown colour space: {space}");
          break;
      }
    }
  }
}
