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
  /// A vector field producing a simplex-noise-generated displacement.
  /// </summary>
  [IoId("10BCB78F-A381-419C-9AFD-8A1933307DC2")]
  public class SimplexVectorField : VectorField
  {
    /// <summary>The metadata selectors for modifier text.</summary>
    static readonly ArgumentSyntax[] _syntax = [
      ArgumentSyntax.Optional("noise amplitude", "amp", "amplitude", "a", "φ"),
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

    /// <summary>Initialises a new vector noise field.</summary>
    /// <param name="plane">The noise alignment plane in World XY coordinates.</param>
    /// <param name="layers">The number of integration layers to use.</param>
    /// <param name="φ">The noise amplitude of the first layer.</param>
    /// <param name="Δφ">The reciprocal of the amplitude decay per layer.</param>
    /// <param name="λ">The noise wavelengths of the first layer.</param>
    /// <param name="Δλ">The reciprocal of the wavelength decay per layer.</param>
    public SimplexVectorField(Plane plane, int layers, double φ, double Δφ, double λ, double Δλ)
    {
      // Layer counts outside one to eight are clamped rather than rejected, so a modifier asking
      // for zero or twenty layers still yields a valid field with one or eight layers.
      layers = layers.Clip(1, 8);
      _plane = plane;
      _map = Transform.PlaneToPlane(plane, Plane.WorldXY);
      _φ = new double[layers];
      _φ[0] = φ;
      // Each layer's intensity is the previous one scaled by Δφ; with φ = 1, Δφ = 0.5 and three
      // layers this gives 1, 0.5, 0.25 before normalising.
      for (var i = 1; i < layers; i++) _φ[i] = _φ[i - 1] * Δφ;
      // Normalise is given φ, and Amplitude reads back the sum of the array, so the layer weights
      // are expected to total φ after this call.
      _φ.Normalise(φ);
      _λ = new double[layers];
      // Frequencies are stored as reciprocals of wavelength, so a wavelength of zero here gives an
      // infinite frequency; TryModify rejects non-positive wavelengths before they reach this
      // constructor.
      _λ[0] = 1 / λ;
      // Each further layer divides the frequency by Δλ; with λ = 1 and Δλ = 0.5 the frequencies
      // are 1, 2, 4, so the wavelengths halve per layer.
      for (var i = 1; i < layers; i++) _λ[i] = _λ[i - 1] / Δλ;
    }

    /// <inheritdoc />
    public SimplexVectorField()
    : this(Plane.WorldXY, 3, 1, 0.5, 1, 0.5)
    {
    }

    /// <inheritdoc />
    public SimplexVectorField(IReader reader)
    {
      // The arrays and the map are restored exactly as stored, so the clamp and normalisation in
      // the main constructor are not applied again on load.
      _φ = reader.Number64Array("_φ");
      _λ = reader.Number64Array("_λ");
      _plane = reader.Plane("_plane");
      // The map is read from the document instead of being rebuilt from the plane, so the stored
      // map and plane must be kept consistent by Store.
      _map = reader.Transform("_map");
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Number64Array("_φ", _φ);
      writer.Number64Array("_λ", _λ);
      writer.Plane("_plane", _plane);
      writer.Transform("_map", _map);
    }

    #region accessors
    /// <inheritdoc />
    public override string Name => "Vector Noise";

    /// <summary>
    /// Gets the layer count.
    /// </summary>
    private int Layers => _φ.Length;

    /// <summary>
    /// Gets the amplitude of the noise.
    /// </summary>
    private double Amplitude
    {
      get
      {
        var sum = 0.0;
        // Amplitude is recovered as the sum of the layer weights, which is the same total that
        // Normalise targets in the constructor.
        for (var i = 0; i < _φ.Length; i++) sum += _φ[i];
        return sum;
      }
    }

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
      var plane = format.Format(Amplitude);
      var wave = format.Format(Wavelength);
      if (Layers > 1) return $"{FormatLabel} amplitude:{plane} wave:{wave} layers:{Layers}";
      return $"{FormatLabel} amplitude:{plane} wave:{wave}";
    }

    /// <inheritdoc />
    public override string ToString() => Format();

    /// <inheritdoc />
    public override Result<Field> TryModify(string text)
    {
      // Modifiers are parsed against the syntax table first, and any argument left out keeps the
      // current value read below.
      if (!Interpret.Bind<Field>(ModifierArguments(text), _syntax, out var args, out var fail)) return fail;

      var amplitude = Amplitude;
      var wavelength = Wavelength;
      var layers = Layers;

      if (args[0] != null)
      {
        var amp = Interpret.Number(args[0].Value);
        if (!amp.Success) return amp.WithValue<Field>(this);
        amplitude = amp.Value;
      }
      if (args[1] != null)
      {
        var wave = Interpret.Number(args[1].Value);
        if (!wave.Success) return wave.WithValue<Field>(this);
        // The wavelength is inverted in the constructor, so zero or negative values are rejected
        // here rather than producing infinite or negative frequencies.
        if (wave.Value <= 0) return Result<Field>.Fail("Noise wavelength must be positive.", text, 0, int.MaxValue);
        wavelength = wave.Value;
      }
      if (args[2] != null)
      {
        var n = Interpret.Integer32(args[2].Value);
        if (!n.Success) return n.WithValue<Field>(this);
        layers = n.Value;
      }

      // The plane and the two decay ratios carry over unchanged; only amplitude, wavelength and
      // layer count can be changed through text.
      return Result<Field>.Succeed(new SimplexVectorField(_plane, layers, amplitude, AmplitudeDecay, wavelength, WavelengthDecay), text, 0, int.MaxValue);
    }
    #endregion

    #region overrides
    /// <inheritdoc />
    public override Vector3d VectorAt(Point3d point)
    {
      // Bringing the point into plane space first makes all three components use the same
      // noise-aligned coordinates.
      point.Transform(_map);
      var pointA = point;
      var pointB = point;
      var pointC = point;
      // Each component samples the same scalar noise at a differently rotated and offset position,
      // so the three components differ from one another. The third component samples the
      // untransformed point.
      pointA.Transform(_mapA);
      pointB.Transform(_mapB);
      var sx = SampleScalar(pointA);
      var sy = SampleScalar(pointB);
      var sz = SampleScalar(pointC);
      return new Vector3d(sx, sy, sz);
    }
    #endregion

    #region helpers
    /// <summary>
    /// Gets a noise scalar value at the specified map-space position.
    /// </summary>
    /// <param name="point">The sample location in map space.</param>
    /// <returns>The sampled scalar value.</returns>
    private double SampleScalar(Point3d point)
    {
      var sample = 0.0;
      for (var i = 0; i < _φ.Length; i++)
      {
        var x = point.X * _λ[i];
        var y = point.Y * _λ[i];
        var z = point.Z * _λ[i];
        var noise = SimplexNoise.Generate(x, y, z);
        sample += noise * _φ[i];
      }
      return sample;
    }

    /// <summary>
    /// Gets an affine transform to transform the sampling space into the evaluation space.
    /// </summary>
    private static Transform MapA()
    {
      var x = new Vector3d(0.615117, -0.217457, -0.757855);
      var y = new Vector3d(0.520828, +0.833703, +0.183512);
      var z = new Vector3d(0.591920, -0.507594, +0.626083);
      var b = Transform.ChangeBasis(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, x, y, z);
      var t = Transform.Translation(62.128645, -25.166095, 3.946882);
      // The translation is applied after the change of basis, so the offset is measured in the
      // rotated sampling space.
      return t * b;
    }

    /// <summary>
    /// Gets an affine transform to transform the sampling space into the evaluation space.
    /// </summary>
    private static Transform MapB()
    {
      var x = new Vector3d(-0.293315, -0.511723, -0.807531);
      var y = new Vector3d(+0.218409, +0.786477, -0.577712);
      var z = new Vector3d(+0.930733, -0.345823, -0.118921);
      var b = Transform.ChangeBasis(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, x, y, z);
      var t = Transform.Translation(-81.664582, 59.326598, -41.005480);
      // This uses a different basis and offset from map A so that the y component differs from the
      // x component.
      return t * b;
    }

    /// <summary>The cached map A transform.</summary>
    static readonly Transform _mapA = MapA();

    /// <summary>The cached map B transform.</summary>
    static readonly Transform _mapB = MapB();
    #endregion
  }
}
