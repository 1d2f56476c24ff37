using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A scalar field producing a simplex-noise-generated realisation bounded between two scalar values.
  /// </summary>
  [IoId("32E24C7F-E73B-4F33-8902-2092D9A63A11")]
  public class SimplexScalarField : ScalarField
  {
    /// <summary>The metadata selectors for modifier text.</summary>
    static readonly ArgumentSyntax[] _syntax = [
      ArgumentSyntax.Optional("noise minimum", "min", "lower", "a"),
      ArgumentSyntax.Optional("noise maximum", "max", "upper", "b"),
      ArgumentSyntax.Optional("noise wavelength", "wave", "wavelength", "w", "λ"),
      ArgumentSyntax.Optional("noise layers", "layers", "octaves", "n")];

    /// <summary>
    /// The integrated matrix of intensities normalised such that the first layer is unity.
    /// </summary>
    readonly double[] _φ;

    /// <summary>
    /// The integrated matrix of sampling frequencies.
    /// </summary>
    readonly double[] _λ;

    /// <summary>
    /// The noise plane used to map geometry to sample coordinates.
    /// </summary>
    readonly Plane _plane;

    /// <summary>
    /// The cached noise map to plane space.
    /// </summary>
    readonly Transform _map;

    /// <summary>Initialises a new fbm noise field.</summary>
    /// <param name="plane">The noise alignment plane in World XY coordinates.</param>
    /// <param name="layers">The number of integration layers to use.</param>
    /// <param name="minimum">The minimum value in realised noise field.</param>
    /// <param name="maximum">The maximum value in realised noise field.</param>
    /// <param name="Δφ">The reciprocal of the amplitude decay per layer.</param>
    /// <param name="λ">The noise wavelengths of the first layer.</param>
    /// <param name="Δλ">The reciprocal of the wavelength decay per layer.</param>
    public SimplexScalarField(Plane plane, int layers, double minimum, double maximum, double Δφ, double λ, double Δλ)
    {
      Minimum = minimum;
      Maximum = maximum;
      // Layer counts are clamped to between one and eight, the same range the vector noise field
      // uses.
      layers = layers.Clip(1, 8);
      _plane = plane;
      _map = Transform.PlaneToPlane(plane, Plane.WorldXY);
      _φ = new double[layers];
      // The first weight is fixed at one and normalised to a total of one, so the weighted sum
      // keeps the noise's own range; amplitude is controlled only by minimum and maximum.
      _φ[0] = 1;
      for (var i = 1; i < layers; i++) _φ[i] = _φ[i - 1] * Δφ;
      _φ.Normalise(1);
      _λ = new double[layers];
      // Frequencies are reciprocal wavelengths; each further layer divides by Δλ, so with Δλ = 0.5
      // the frequencies go 1, 2, 4.
      _λ[0] = 1 / λ;
      for (var i = 1; i < layers; i++) _λ[i] = _λ[i - 1] / Δλ;
    }

    /// <inheritdoc />
    public SimplexScalarField() : this(Plane.WorldXY, 3, -1, 1, 0.5, 1, 0.5)
    {
    }
    
    /// <summary>Initialises a new single-layer noise field.</summary>
    /// <param name="minimum">The minimum value in realised noise field.</param>
    /// <param name="maximum">The maximum value in realised noise field.</param>
    /// <param name="wavelength">The noise wavelength (one unless given, as for the default field).</param>
    public SimplexScalarField(double minimum, double maximum, double wavelength = 1.0)
    : this(Plane.WorldXY, 1, minimum, maximum, 0.5, wavelength, 0.5)
    {
    }

    /// <inheritdoc />
    public SimplexScalarField(IReader reader)
    {
      // Documents that have no Minimum or Maximum entry fall back to the range −1 to +1, the same
      // as the parameterless constructor.
      Minimum = -1;
      Maximum = +1;
      if (reader.HasItem("Minimum")) Minimum = reader.Number64("Minimum");
      if (reader.HasItem("Maximum")) Maximum = reader.Number64("Maximum");
      // The stored arrays are used as they are, without clamping or renormalising.
      _φ = reader.Number64Array("_φ");
      _λ = reader.Number64Array("_λ");
      _plane = reader.Plane("_plane");
      _map = reader.Transform("_map");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Number64("Minimum", Minimum);
      writer.Number64("Maximum", Maximum);
      writer.Number64Array("_φ", _φ);
      writer.Number64Array("_λ", _λ);
      writer.Plane("_plane", _plane);
      writer.Transform("_map", _map);
    }

    #region accessors
    /// <summary>
    /// Gets the minimum.
    /// </summary>
    public double Minimum { get; }

    /// <summary>
    /// Gets the Maximum.
    /// </summary>
    public double Maximum { get; }

    /// <inheritdoc />
    public override string Name => "Scalar Noise";

    /// <summary>
    /// Gets the layer count.
    /// </summary>
    private int Layers => _φ.Length;
    
    /// <summary>
    /// Gets the wavelength of the noise.
    /// </summary>
    private double Wavelength => 1 / _λ[0];

    /// <summary>
    /// Gets the amplitude decay of the noise.
    /// </summary>
    private double AmplitudeDecay => _φ.Length > 1 ? _φ[1] / _φ[0] : 0.5;

    /// <summary>
    /// Gets the wavelength decay of the noise.
    /// </summary>
    private double WavelengthDecay => _λ.Length > 1 ? _λ[0] / _λ[1] : 0.5;
    #endregion

    #region methods
    /// <inheritdoc />
    public override string Format()
    {
      var format = NumberFormat.Honest.Modify(null, null, null, null, null, null, 5);
      var minimum = format.Format(Minimum);
      var maximum = format.Format(Maximum);
      var wave = format.Format(Wavelength);
      if (Layers > 1) return $"{FormatLabel} min:{minimum} max:{maximum} wave:{wave} layers:{Layers}";
      return $"{FormatLabel} min:{minimum} max:{maximum} wave:{wave}";
    }

    /// <inheritdoc />
    public override string ToString() => Format();

    /// <inheritdoc />
    public override Result<Field> TryModify(string text)
    {
      if (!Interpret.Bind<Field>(ModifierArguments(text), _syntax, out var args, out var fail)) return fail;

      var minimum = Minimum;
      var maximum = Maximum;
      var wavelength = Wavelength;
      var layers = Layers;

      if (args[0] != null)
      {
        var min = Interpret.Number(args[0].Value);
        if (!min.Success) return min.WithValue<Field>(this);
        minimum = min.Value;
      }
      if (args[1] != null)
      {
        var max = Interpret.Number(args[1].Value);
        if (!max.Success) return max.WithValue<Field>(this);
        maximum = max.Value;
      }
      if (args[2] != null)
      {
        var wave = Interpret.Number(args[2].Value);
        if (!wave.Success) return wave.WithValue<Field>(this);
        // Non-positive wavelengths are refused because the constructor inverts the wavelength into
        // a frequency.
        if (wave.Value <= 0) return Result<Field>.Fail("Noise wavelength must be positive.", text, 0, int.MaxValue);
        wavelength = wave.Value;
      }
      if (args[3] != null)
      {
        var n = Interpret.Integer32(args[3].Value);
        if (!n.Success) return n.WithValue<Field>(this);
        layers = n.Value;
      }

      // Minimum is not required to be less than maximum; if they are swapped, the output range is
      // simply reversed.
      return Result<Field>.Succeed(new SimplexScalarField(_plane, layers, minimum, maximum, AmplitudeDecay, wavelength, WavelengthDecay), text, 0, int.MaxValue);
    }
    #endregion

    #region overrides
    /// <inheritdoc />
    public override double ScalarAt(Point3d point)
    {
      point.Transform(_map);
      var sample = 0.0;
      for (var i = 0; i < _φ.Length; i++)
      {
        var x = point.X * _λ[i];
        var y = point.Y * _λ[i];
        var z = point.Z * _λ[i];
        var noise = SimplexNoise.Generate(x, y, z);
        sample += noise * _φ[i];
      }
      // The sample is remapped from the range −1 to 1 onto the range Minimum to Maximum; a sample
      // of 0 gives the midpoint, and a sample of 1 gives Maximum.
      return Minimum + (0.5 * sample + 0.5) * (Maximum - Minimum);
    }
    #endregion
  }
}
