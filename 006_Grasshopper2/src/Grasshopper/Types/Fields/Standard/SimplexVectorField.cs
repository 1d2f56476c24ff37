/*
 * Produces a 3D vector noise field. Each component is a layered sum of scalar simplex noise, read
 * at a differently transformed copy of the query point. Per layer, the _λ array scales the sample
 * coordinates and the _φ array weights the result. The query point is first mapped from the
 * field's plane into world XY, so the pattern moves with the plane. The fixed maps from MapA and
 * MapB shift the x and y samples to other positions in the same noise, while z samples the mapped
 * point directly.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions.Standard;

namespace Grasshopper.Types.Fields.Standard
{
  [IoId("00000000-a381-419c-9afd-8a1933307dc2")]
  public class SimplexVectorField : VectorField
  {
    /// <summary>
    /// One weight per layer.
    /// </summary>
    private readonly double[] _φ;
    /// <summary>
    /// One coordinate scale per layer.
    /// </summary>
    private readonly double[] _λ;
    
    private readonly Plane _plane;
    /// <summary>
    /// Maps the field plane onto world XY. It is stored and read back as is, not recomputed from
    /// _plane.
    /// </summary>
    private readonly Transform _map;
    
    private static readonly Transform _mapA = MapA();
    private static readonly Transform _mapB = MapB();
    
    public SimplexVectorField() : this(Plane.WorldXY, 3, 1.0, 0.5, 1.0, 0.5) { }
    public SimplexVectorField(Plane plane, int layers, double φ, double Δφ, double λ, double Δλ)
    {
      // Between 1 and 8 octaves are kept.
      layers = layers.Clip(1, 8);

      _plane = plane;
      _map = Transform.PlaneToPlane(plane, Plane.WorldXY);
      
      // Weights form a geometric series before Normalise runs. With the defaults φ = 1 and Δφ =
      // 0.5 over 3 layers this gives 1, 0.5, 0.25.
      _φ = new double[layers];

      _φ[0] = φ;

      for (var i = 1; i < layers; i++)
        _φ[i] = _φ[i - 1] * Δφ;
      
      _φ.Normalise(φ);

      _λ = new double[layers];

      // Scales start at 1/λ and are divided by Δλ per layer. With λ = 1 and Δλ = 0.5 they are 1, 2
      // and 4, so each layer samples finer detail.
      _λ[0] = 1.0 / λ;

      for (var i = 1; i < layers; i++)
        _λ[i] = _λ[i - 1] / Δλ;
    }
    
    public SimplexVectorField(IReader reader)
    {
      _φ = reader.Number64Array("_φ");
      _λ = reader.Number64Array("_λ");
      _plane = reader.Plane("_plane");
      _map = reader.Transform("_map");
    }
    
    public override void Store(IWriter writer)
    {
      writer.Number64Array("_φ", _φ);
      writer.Number64Array("_λ", _λ);
      writer.Plane("_plane", _plane);
      writer.Transform("_map", _map);
    }

    //--------------------------------------------------------------------------------------------//
    
    public override string Name => "Vector Noise";
    
    public override Vector3d VectorAt(Point3d point)
    {
      point.Transform(_map);

      var pointA = point;
      var pointB = point;
      var pointC = point;
      
      pointA.Transform(_mapA);
      pointB.Transform(_mapB);

      var x = SampleScalar(pointA);
      var y = SampleScalar(pointB);
      var z = SampleScalar(pointC);

      return new Vector3d(x, y, z);
    }

    /// <summary>
    /// Sums the simplex noise over all layers, using each layer's coordinate scale and weight.
    /// </summary>
    private double SampleScalar(Point3d point)
    {
      var accumulator = 0.0;
      
      for (var i = 0; i < _φ.Length; i++)
      {
        var x = point.X * _λ[i];
        var y = point.Y * _λ[i];
        var z = point.Z * _λ[i];
        var noise = SimplexNoise.Generate(x, y, z);
        
        accumulator += noise * _φ[i];
      }
      
      return accumulator;
    }
    
    /// <summary>
    /// Combines a change of basis with a translation into one transform that is applied to the
    /// x-component sample point.
    /// </summary>
    private static Transform MapA()
    {
      var map = Transform.ChangeBasis(
        Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
        new Vector3d(0.615117, -0.217457, -0.757855),
        new Vector3d(0.520828, 0.833703, 0.183512),
        new Vector3d(0.59192, -0.507594, 0.626083));

      return Transform.Translation(62.128645, -25.166095, 3.946882) * map;
    }

    private static Transform MapB()
    {
      var map = Transform.ChangeBasis(
        Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
        new Vector3d(-0.293315, -0.511723, -0.807531),
        new Vector3d(0.218409, 0.786477, -0.577712),
        new Vector3d(0.930733, -0.345823, -0.118921));

      return Transform.Translation(-81.664582, 59.326598, -41.00548) * map;
    }
  }
}
