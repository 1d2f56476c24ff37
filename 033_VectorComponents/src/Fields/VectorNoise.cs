/*
 * Exposes a simplex-noise vector field set up by six inputs. A plane places and orients the noise,
 * an integer sets the octave count, and the starting amplitude and wavelength each come with a
 * per-layer decay factor. Process reads them in input order and passes them unchanged to
 * SimplexVectorField. It does no range checks of its own.
 */
using Grasshopper2.Components;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;

namespace VectorComponents.Fields;

/// <summary>
/// Create a vector field based on simplex noise.
/// </summary>
[IoId("00000000-e0b3-4fae-96ae-d0383d3113c3")]
[Author("JaneD")]
public sealed class VectorNoise : Component
{
  /// <summary>
  /// Create a vector field based on simplex noise.
  /// </summary>
  public VectorNoise() : base(
    new Nomen("Vector Noise", "Create a vector field based on simplex noise.", "Vector", "Field", 2, Rank.Obscure))
  {
  }

  /// <inheritdoc />
  public VectorNoise(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Origin Plane", "Pl", "Origin and orientation of noise.")
      .Set(Rhino.Geometry.Plane.WorldXY);

    inputs.AddInteger("Octaves", "Oc", "Number of superimposed noise octaves.", new UiInteger(2, 0, 8));

    inputs.AddNumber("Amplitude", "Am", "Amplitude of noise.")
      .Set(1.0);
    inputs.AddNumber("Amplitude Decay", "Ad", "Decay factor for the amplitude in each layer.",
      new UiNumber(3, 0.5M, 0.0M, 1.0M));

    inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.")
      .Set(1.0);
    inputs.AddNumber("Wavelength Decay", "Wd", "Decay factor for the wavelength in each layer.",
      new UiNumber(3, 0.5M, 0.0M, 1.0M));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddField("Noise Field", "Fl", "Field with randomly varying noise values.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs.
    access.GetItem(0, out Rhino.Geometry.Plane origin);
    // The octave count is passed straight through; nothing here rejects zero or negative counts.
    access.GetItem(1, out int octaves);

    // The amplitude and its decay are read as a pair and forwarded together, with no validation in
    // between.
    access.GetItem(2, out double amplitude);
    access.GetItem(3, out double amplitudeDecay);

    // The wavelength pair mirrors the amplitude pair: a value for the strongest octave plus a
    // per-layer decay, both forwarded unchecked.
    access.GetItem(4, out double wavelength);
    access.GetItem(5, out double wavelengthDecay);

    // Set output.
    access.SetItem(0, new SimplexVectorField(origin, octaves, amplitude, amplitudeDecay, wavelength, wavelengthDecay));
  }
}
