/*
 * Turns layered simplex noise into a vector field by treating the noise gradient as a potential
 * and combining its parts in a curl. Each point is moved into the frame of a stored plane through
 * _map, evaluated there, and the result is carried back through _back. The constructor turns
 * amplitude, wavelength and their decays into per-layer weight and frequency arrays, and those
 * arrays are what gets stored. TryModify recovers the original parameters from the arrays, so
 * Amplitude, Wavelength and the decay getters must stay consistent with how the constructor fills
 * them.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="CurlNoiseField"/> synthesizes noise by taking the spatial curl of the
  /// noise gradient. If the plane was planar, then the expected result is a planar noise
  /// curl, otherwise it is solid. Planar will act faster.
  /// </summary>
  [IoId("00000000-bd2f-422b-b9af-a8b629302f10")]
  public class CurlNoiseField : VectorField
  {
    /// <summary>
    /// _φ holds each layer's weight and _λ each layer's sampling frequency, the reciprocal of its
    /// wavelength; the constructor sizes both to the layer count.
    /// </summary>
    private readonly double[] _φ, _λ;
    private readonly Plane _plane;
    /// <summary>
    /// _map takes world points into plane-local coordinates and _back takes results back to world
    /// space; both are derived from _plane.
    /// </summary>
    private readonly Transform _map, _back;
    private readonly bool _planar;

    #region Old Noise Methods

    /// <summary>
    /// Fixed factors applied to every potential gradient, one for the 2D branch and one for the 3D
    /// branch.
    /// </summary>
    private const double PlanarScale = 0.41614405908579805;
    private const double SolidScale = 0.2408973329292682;

    /// <summary>
    /// Construct a <see cref="CurlNoiseField"/>.
    /// </summary>
    public CurlNoiseField()
      : this(Plane.WorldXY, false, 3, 1, 0.5, 1, 0.5)
    { }

    /// <summary>
    /// Construct a <see cref="CurlNoiseField"/>.
    /// </summary>
    /// <param name="plane">Default: <see cref="Plane.WorldXY"/>.</param>
    /// <param name="planar">Default: <c>false</c>.</param>
    /// <param name="layers">Default: 3.</param>
    /// <param name="φ">The amplitude. Default: 1.</param>
    /// <param name="Δφ">The amplitude decay. Default: 0.5.</param>
    /// <param name="λ">The wavelength. Default: 1.</param>
    /// <param name="Δλ">The wavelength decay. Default: 0.5.</param>
    public CurlNoiseField(Plane plane, bool planar, int layers, double φ, double Δφ, double λ, double Δλ)
    {
      // Clip bounds the layer count to 1..8 before the arrays are sized, so _φ[0] and _λ[0] below
      // exist.
      layers = layers.Clip(1, 8);
      _plane = plane;
      _planar = planar;
      _map = WorldToPlane(plane);
      _back = PlaneToWorld(plane);

      _φ = new double[layers];
      // Each weight is the previous one times Δφ, so φ=1, Δφ=0.5 and three layers give 1, 0.5,
      // 0.25 before Normalise is applied with φ.
      _φ[0] = φ;
      for (int i = 1; i < layers; i++)
        _φ[i] = _φ[i - 1] * Δφ;
      _φ.Normalise(φ);

      _λ = new double[layers];
      // _λ stores frequencies, not wavelengths: λ=1 and Δλ=0.5 give 1, 2, 4, so each layer samples
      // noise twice as finely as the one before.
      _λ[0] = 1 / λ;
      for (int i = 1; i < layers; i++)
        _λ[i] = _λ[i - 1] / Δλ;
    }

    #endregion

    #region IO

    /// <summary>
    /// Encode <see cref="CurlNoiseField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      // The derived arrays are written instead of the constructor arguments, so decoding restores
      // the exact layers without running the decay loops again.
      writer.Number64Array("_φ", _φ);
      writer.Number64Array("_λ", _λ);
      writer.Plane("_plane", _plane);
      writer.Boolean("_planar", _planar);
    }

    /// <summary>
    /// Decode <see cref="CurlNoiseField"/> from a file.
    /// </summary>
    public CurlNoiseField(IReader reader)
    {
      _φ = reader.Number64Array("_φ");
      _λ = reader.Number64Array("_λ");
      _plane = reader.Plane("_plane");
      _planar = reader.Boolean("_planar");
      // The transforms are not stored; they are rebuilt from the decoded plane.
      _map = WorldToPlane(_plane);
      _back = PlaneToWorld(_plane);
    }

    #endregion

    #region Work methods

    /// <summary>
    /// Get transformation.
    /// </summary>
    private static Transform WorldToPlane(Plane plane)
    {
      // Rows are the plane axes and the last column is minus each axis dotted with the origin, so
      // a point maps to its offsets from the origin along each axis: WorldXY moved to (5,0,0)
      // sends (7,1,0) to (2,1,0).
      Vector3d x = plane.XAxis, y = plane.YAxis, z = plane.ZAxis;
      Point3d po = plane.Origin;
      Transform xf = Transform.Identity;
      xf.M00 = x.X;
      xf.M01 = x.Y;
      xf.M02 = x.Z;
      xf.M03 = -(x.X * po.X + x.Y * po.Y + x.Z * po.Z);
      xf.M10 = y.X;
      xf.M11 = y.Y;
      xf.M12 = y.Z;
      xf.M13 = -(y.X * po.X + y.Y * po.Y + y.Z * po.Z);
      xf.M20 = z.X;
      xf.M21 = z.Y;
      xf.M22 = z.Z;
      xf.M23 = -(z.X * po.X + z.Y * po.Y + z.Z * po.Z);
      return xf;
    }
    
    /// <summary>
    /// Get transformation.
    /// </summary>
    private static Transform PlaneToWorld(Plane plane)
    {
      // Columns are the plane axes and the last column is the origin, which reverses WorldToPlane
      // when the axes are orthonormal.
      Vector3d x = plane.XAxis, y = plane.YAxis, z = plane.ZAxis;
      Point3d po = plane.Origin;
      Transform xf = Transform.Identity;
      xf.M00 = x.X;
      xf.M01 = y.X;
      xf.M02 = z.X;
      xf.M03 = po.X;
      xf.M10 = x.Y;
      xf.M11 = y.Y;
      xf.M12 = z.Y;
      xf.M13 = po.Y;
      xf.M20 = x.Z;
      xf.M21 = y.Z;
      xf.M22 = z.Z;
      xf.M23 = po.Z;
      return xf;
    }
    #endregion

    /// <summary>
    /// True if this noise is evaluated on a plane.
    /// </summary>
    public bool IsPlanar => _planar;

    /// <inheritdoc/>
    public override string Name => _planar ? "Curl Noise 2D" : "Curl Noise 3D";

    private int Layers => _φ.Length;
    
    /// <summary>
    /// Sums the layer weights; TryModify passes this sum back as φ when no new amplitude is given.
    /// </summary>
    private double Amplitude
    {
      get
      {
        double sum = 0;
        for (int i = 0; i < _φ.Length; i++)
          sum += _φ[i];
        return sum;
      }
    }

    /// <summary>
    /// Undoes the 1/λ taken for the first layer.
    /// </summary>
    private double Wavelength => 1 / _λ[0];

    /// <summary>
    /// Recovers the decay ratios from the first two layers: weights 1 and 0.5 give 0.5, and
    /// frequencies 1 and 2 give 0.5. With one layer there is no ratio, so 0.5 is used.
    /// </summary>
    private double AmplitudeDecay => _φ.Length <= 1 ? 0.5 : _φ[1] / _φ[0];

    private double WavelengthDecay => _λ.Length <= 1 ? 0.5 : _λ[0] / _λ[1];

    /// <inheritdoc/>
    public override string Format()
    {
      NumberFormat f = NumberFormat.Honest.Modify(null, null, null, null, null, null, 5);
      string amp = f.Format(Amplitude);
      string wav = f.Format(Wavelength);
      return Layers > 1
        ? $"{FormatLabel} amplitude:{amp} wave:{wav} layers:{Layers}"
        : $"{FormatLabel} amplitude:{amp} wave:{wav}";
    }
    
    /// <inheritdoc/>
    public override string ToString() => Format();

    /// <inheritdoc/>
    public override Result<Field> TryModify(string text)
    {
      // Arguments that are left out bind to null and keep the current value, so setting only the
      // amplitude leaves wavelength and layers unchanged.
      if (!Interpret.Bind(ModifierArguments(text), _syntax, out Argument[] a, out Result<Field> fail))
        return fail;
      double phi = Amplitude;
      double lambda = Wavelength;
      int layers = Layers;

      if (a[0] != null)
      {
        Result<double> result = Interpret.Number(a[0].Value);
        if (!result.Success)
          return result.WithValue<Field>(this);
        phi = result.Value;
      }

      if (a[1] != null)
      {
        Result<double> result = Interpret.Number(a[1].Value);
        if (!result.Success)
          return result.WithValue<Field>(this);
        // The constructor stores the wavelength as 1/λ, so zero and negative values are refused
        // here.
        if (result.Value <= 0)
          return Result<Field>.Fail("Noise wavelength must be positive.", text);
        lambda = result.Value;
      }
      
      if (a[2] != null)
      {
        Result<int> result = Interpret.Integer32(a[2].Value);
        if (!result.Success)
          return result.WithValue<Field>(this);
        // The layer count is not range-checked here; the constructor clips it.
        layers = result.Value;
      }
      
      // Plane, planarity and both decays carry over from this instance, so only amplitude,
      // wavelength and layer count can change.
      return Result<Field>.Succeed(
        new CurlNoiseField(_plane, _planar, layers, phi, AmplitudeDecay, lambda, WavelengthDecay),
        text
      );
    }

    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.Optional("noise amplitude", "amp", "amplitude", "a", "φ"),
      ArgumentSyntax.Optional("noise wavelength", "wave", "wavelength", "w", "λ"),
      ArgumentSyntax.Optional("noise layers", "layers", "octaves", "n"),
    };
    
    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      // Noise is evaluated in plane-local coordinates, so the plane's origin and orientation move
      // and turn the pattern.
      point.Transform(_map);
      Vector3d gradient;
      if (_planar)
      {
        // In 2D the curl is the scaled gradient turned a quarter turn in the plane: a gradient of
        // (1,0) becomes (0,1), and any Z part is dropped.
        Vector3d grad = PotentialGradient(point) * PlanarScale;
        gradient = new Vector3d(-grad.Y, grad.X, 0);
      }
      else
      {
        // In 3D the point is also sampled under two fixed rotate-and-translate maps, which gives
        // three gradient fields that serve as three potential components.
        Point3d a = point, b = point;
        a.Transform(_mapA);
        b.Transform(_mapB);

        Vector3d fa = PotentialGradient(a) * SolidScale;
        Vector3d fb = PotentialGradient(b) * SolidScale;
        Vector3d P = PotentialGradient(point) * SolidScale;

        // The transposed bases turn the two offset gradients back into the local frame before
        // their components are combined in the curl formula.
        fa.Transform(_basisAT);
        fb.Transform(_basisBT);
        gradient = new Vector3d(P.Y - fb.Z, fa.Z - P.X, fb.X - fa.Y);
      }
      gradient.Transform(_back);
      return gradient;
    }
    
    private Vector3d PotentialGradient(Point3d point)
    {
      double x = 0, y = 0, z = 0;
      for (int i = 0; i < _φ.Length; i++)
      {
        // Each layer samples at the point scaled by its frequency and adds the three outputs of
        // SimplexNoise.Generate, weighted by the layer's amplitude.
        double u = point.X * _λ[i], v = point.Y * _λ[i], w = point.Z * _λ[i];
        SimplexNoise.Generate(u, v, w, out double a, out double b, out double c);
        x += a * _φ[i];
        y += b * _φ[i];
        z += c * _φ[i];
      }
      return new Vector3d(x, y, z);
    }

    #region From Cloud Texture Evolution implementation 

    // rotation map A:
    private static readonly Transform _basisA
      = Basis(
        new Vector3d(0.615117, -0.217457, -0.757855),
        new Vector3d(0.520828, 0.833703, 0.183512),
        new Vector3d(0.591920, -0.507594, 0.626083));

    // rotation map B:
    private static readonly Transform _basisB
      = Basis(
        new Vector3d(-0.293315, -0.511723, -0.807531),
        new Vector3d(0.218409, 0.786477, -0.577712),
        new Vector3d(0.930733, -0.345823, -0.118921));
    
    /// <summary>
    /// These fields read _basisA and _basisB, and static initialisers run in textual order, so they
    /// must stay declared after them or they would read a zeroed Transform.
    /// </summary>
    private static readonly Transform _basisAT = _basisA.Transpose();
    private static readonly Transform _basisBT = _basisB.Transpose();
    /// <summary>
    /// The product applies the rotation first and the translation second, so samples A and B come
    /// from rotated, shifted copies of the point.
    /// </summary>
    private static readonly Transform _mapA = Transform.Translation(62.128645, -25.166095, 3.946882) * _basisA;
    private static readonly Transform _mapB = Transform.Translation(-81.664582, 59.326598, -41.00548) * _basisB;

    /// <summary>
    /// Places the three vectors as the rows of the 3x3 part and leaves the translation at zero.
    /// </summary>
    private static Transform Basis(Vector3d x, Vector3d y, Vector3d z)
    {
      Transform xf = Transform.Identity;
      xf.M00 = x.X;
      xf.M01 = x.Y;
      xf.M02 = x.Z;
      xf.M10 = y.X;
      xf.M11 = y.Y;
      xf.M12 = y.Z;
      xf.M20 = z.X;
      xf.M21 = z.Y;
      xf.M22 = z.Z;
      return xf;
    }

    #endregion
  }
}
