/*
 * Turns a mesh into a 3D grid of ushort cells and runs a heat-diffusion simulation on it.
 * CreateFromMesh inflates the mesh's bounding box and fires a vertical line through each grid
 * column. It fills the cells between pairs of sorted intersections with ushort.MaxValue, while
 * empty cells stay 0. SolveHeatDispersion marks filled cells that touch emptiness as 1, then
 * repeatedly blurs the interior values while those boundary cells stay fixed, so heat drains
 * toward the surface. TempAt and GradAt read the grid as a continuous field, with OffsetX/Y/Z
 * translating array indices into world-space multiples of Unit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Shapes;

public sealed class VoxelSpace
{
  /// <summary>
  /// Keeps the passed array as its grid rather than copying it; Count is the total number of cells,
  /// filled or not.
  /// </summary>
  public VoxelSpace(double unitSize, ushort[,,] voxels, int offsetX, int offsetY, int offsetZ)
  {
    Unit = unitSize;
    OffsetX = offsetX;
    OffsetY = offsetY;
    OffsetZ = offsetZ;
    Count = voxels.Length;
    CountX = voxels.GetLength(0);
    CountY = voxels.GetLength(1);
    CountZ = voxels.GetLength(2);
    _grid = voxels;
  }

  public static VoxelSpace CreateFromMesh(Mesh mesh, double unit, CancellationToken token)
  {
    var bbox = mesh.GetBoundingBox(true);

    if (!bbox.IsValid)
      return null;

    // Inflating by one unit adds a margin, so the columns and the outer layer of cells extend past
    // the mesh.
    bbox.Inflate(unit);
    MeshToGrid(mesh, bbox, unit, token, out var grid, out var offsetX, out var offsetY, out var offsetZ);
    return new VoxelSpace(unit, grid, offsetX, offsetY, offsetZ);
  }

  private static void MeshToGrid(Mesh mesh,
                                 BoundingBox bbox,
                                 double unit,
                                 CancellationToken token,
                                 out ushort[,,] grid,
                                 out int ωx,
                                 out int ωy,
                                 out int ωz)
  {
    // Grid extents are the whole-unit indices of the box corners. With unit 1 and X running from
    // −2.3 to 3.7 the indices are −2 and 4, so countX is 7 and ωx is −2, meaning array index 0
    // sits at world X −2.
    var min = PointToIndex(bbox.Min, unit);
    var max = PointToIndex(bbox.Max, unit);

    var countX = max.X - min.X + 1;
    var countY = max.Y - min.Y + 1;
    var countZ = max.Z - min.Z + 1;

    grid = new ushort[countX, countY, countZ];

    for (var x = 0; x < countX; x++)
    for (var y = 0; y < countY; y++)
    for (var z = 0; z < countZ; z++)
      grid[x, y, z] = 0;

    ωx = min.X;
    ωy = min.Y;
    ωz = min.Z;

    for (var x = 0; x < countX; x++)
    for (var y = 0; y < countY; y++)
    {
      token.ThrowIfCancellationRequested();
      VoxelizeColumn(mesh, grid, unit, x, y, ωx, ωy, ωz, bbox.Min.Z, bbox.Max.Z);
    }
  }

  /// <summary>
  /// Math.Round uses banker's rounding by default, so 2.5 units maps to index 2 and 3.5 units to
  /// index 4.
  /// </summary>
  private static (int X, int Y, int Z) PointToIndex(Point3d point, double unit)
  {
    var x = (int)Math.Round(point.X / unit);
    var y = (int)Math.Round(point.Y / unit);
    var z = (int)Math.Round(point.Z / unit);

    return (x, y, z);
  }

  private static Point3d IndexToPoint((int X, int Y, int Z) index, double unit) =>
    new(index.X * unit, index.Y * unit, index.Z * unit);

  private static void VoxelizeColumn(
    Mesh mesh,
    ushort[,,] grid,
    double unit,
    int x, int y,
    int ωx, int ωy, int ωz
    ,
    double minZ,
    double maxZ)
  {
    var globalX = x + ωx;
    var globalY = y + ωy;

    // The column runs through the cell centre at (globalX·unit, globalY·unit), from one unit below
    // the box to one unit above it, so it starts and ends outside the mesh.
    var bottom = IndexToPoint((globalX, globalY, 0), unit);
    var top = bottom;
    bottom.Z = minZ - unit;
    top.Z = maxZ + unit;

    var line = new Line(bottom, top);
    var isects = Intersection.MeshLineSorted(mesh, line, out _);

    // Intersections come back sorted along the line, and consecutive pairs are treated as entry
    // and exit points; an odd trailing point is dropped by the loop bound in SetVoxels.
    if (!isects.IsNullOrEmpty())
      SetVoxels(grid, unit, x, y, ωz, isects);
  }

  private static void SetVoxels(
    ushort[,,] grid,
    double unit,
    int arrayX,
    int arrayY,
    int zOffset,
    Point3d[] intersections)
  {
    for (var i = 0; i < intersections.Length - 1; i += 2)
    {
      if (i + 1 >= intersections.Length)
        break;

      var isectA = PointToIndex(intersections[i], unit);
      var isectB = PointToIndex(intersections[i + 1], unit);
      var from = isectA.Z;
      var to = isectB.Z;

      // Fills every z index from the rounded entry index through the rounded exit index inclusive;
      // indices that fall outside the array after subtracting zOffset are skipped.
      for (var z = from; z <= to; z++)
      {
        var arrayZ = z - zOffset;

        if (arrayZ < 0 || arrayZ >= grid.GetLength(2))
          continue;

        // Filled cells start at the largest ushort value; SetupBoundary later lowers the surface
        // cells to 1.
        grid[arrayX, arrayY, arrayZ] = ushort.MaxValue;
      }
    }
  }

  private readonly ushort[,,] _grid;
  private readonly int OffsetX;
  private readonly int OffsetY;
  private readonly int OffsetZ;
  public double Unit { get; }
  public int Count { get; }
  public int CountX { get; }
  public int CountY { get; }
  public int CountZ { get; }
  /// <summary>
  /// Yields array indices, not world points, of every nonzero cell; pass them to PointAt or TempAt.
  /// </summary>
  public IEnumerable<(int X, int Y, int Z)> All
  {
    get
    {
      for (var x = 0; x < _grid.GetLength(0); ++x)
      {
        for (var y = 0; y < _grid.GetLength(1); ++y)
        {
          for (var z = 0; z < _grid.GetLength(2); ++z)
          {
            if (_grid[x, y, z] > 0)
              yield return (x, y, z);
          }
        }
      }
    }
  }
  /// <summary>
  /// A value above 1 excludes both empty cells and the boundary cells marked by SetupBoundary;
  /// before that call, this yields the same cells as All.
  /// </summary>
  public IEnumerable<(int X, int Y, int Z)> AllInterior
  {
    get
    {
      for (var x = 0; x < _grid.GetLength(0); ++x)
      {
        for (var y = 0; y < _grid.GetLength(1); ++y)
        {
          for (var z = 0; z < _grid.GetLength(2); ++z)
          {
            if (_grid[x, y, z] > 1)
              yield return (x, y, z);
          }
        }
      }
    }
  }
  /// <summary>
  /// With Unit 2 and OffsetX −2, array x 3 gives world X 2.
  /// </summary>
  public Point3d PointAt(int x, int y, int z) => new((x + OffsetX) * Unit, (y + OffsetY) * Unit, (z + OffsetZ) * Unit);

  /// <summary>
  /// Out-of-range indices land in the catch and read as NaN, the same as empty cells; the boundary
  /// value 1 reads as 0.
  /// </summary>
  public double TempAt(int x, int y, int z)
  {
    try
    {
      var value = _grid[x, y, z];
      return value == 0 ? double.NaN : (value - 1) * TauFactor;
    }
    catch
    {
      return double.NaN;
    }
  }

  public double TempAt(Point3d location)
  {
    // Convert world coordinates to continuous grid coordinates
    var x = location.X / Unit - OffsetX;
    var y = location.Y / Unit - OffsetY;
    var z = location.Z / Unit - OffsetZ;

    // Integer voxel indices
    var ix = (int)Math.Floor(x);
    var iy = (int)Math.Floor(y);
    var iz = (int)Math.Floor(z);

    var ax = ix + 1;
    var ay = iy + 1;
    var az = iz + 1;

    // Voxel temperatures at the eight cell corners
    var bzy = TempAt(ix, iy, iz);
    var bzY = TempAt(ix, iy, az);
    var bZy = TempAt(ix, ay, iz);
    var bZY = TempAt(ix, ay, az);
    var Zzy = TempAt(ax, iy, iz);
    var ZzY = TempAt(ax, iy, az);
    var ZZy = TempAt(ax, ay, iz);
    var ZZY = TempAt(ax, ay, az);

    var fx = x - ix;
    var fy = y - iy;
    var fz = z - iz;

    // A NaN at any corner makes the sum NaN, which sends cells next to empty space or the grid
    // edge to the weighted fallback.
    if (double.IsNaN(bzy + bzY + bZy + bZY + Zzy + ZzY + ZZy + ZZY))
      return InterpolateOnBoundary(bzy, bzY, bZy, bZY, Zzy, ZzY, ZZy, ZZY, fx, fy, fz);

    // Linear interpolation along the fractional coordinates
    var yz = bzy * (1 - fx) + Zzy * fx;
    var Yz = bzY * (1 - fx) + ZzY * fx;
    var yZ = bZy * (1 - fx) + ZZy * fx;
    var YZ = bZY * (1 - fx) + ZZY * fx;
    var Z = yz * (1 - fy) + yZ * fy;
    var z_ = Yz * (1 - fy) + YZ * fy;

    return Z * (1 - fz) + z_ * fz;
  }

  private double InterpolateOnBoundary(
    double tA,
    double tB,
    double tC,
    double tD,
    double tE,
    double tF,
    double tG,
    double tH,
    double wx,
    double wy,
    double wz)
  {
    // Holds the accepted corner temperatures, their weights and the running weight sum used by the
    // local Add function.
    var p = (temps: new List<double>(7), weights: new List<double>(7), weight: 0d);
    Add(tA, (1 - wx) * (1 - wy) * (1 - wz));
    Add(tB, (1 - wx) * (1 - wy) * wz);
    Add(tC, (1 - wx) * wy * (1 - wz));
    Add(tD, (1 - wx) * wy * wz);
    Add(tE, wx * (1 - wy) * (1 - wz));
    Add(tF, wx * (1 - wy) * wz);
    Add(tG, wx * wy * (1 - wz));
    Add(tH, wx * wy * wz);

    // When every corner is NaN or has zero weight, the result is 0 rather than NaN.
    if (p.temps.Count == 0)
      return 0;
    if (p.weight == 0)
      return p.temps[0];

    var sum = 0d;
    for (var i = 0; i < p.temps.Count; ++i)
      sum += p.temps[i] * p.weights[i];

    // Renormalizes over the usable corners. At fx = fy = fz = 0.5 each corner weighs 0.125; if
    // only tA and tH are valid, at 0.2 and 0.6, the result is 0.4.
    return sum / p.weight;

    // Skips NaN corners and corners whose trilinear weight is not positive, so a point lying
    // exactly on a valid corner uses only that corner.
    void Add(double τ, double ω)
    {
      if (double.IsNaN(τ) || ω <= 0)
        return;

      p.temps.Add(τ);
      p.weights.Add(ω);
      p.weight += ω;
    }
  }

  /// <summary>
  /// Samples four points stepping inward against the normal, at depths of 0, 0.8, 1.6 and 2.4
  /// units. NaN samples count as 0, and each sample is raised to at least the previous one, so the
  /// sequence never decreases.
  /// </summary>
  public double GradAt(Point3d location, Vector3d normal)
  {
    var d0 = Unit * 0.8;
    var count = 4;
    var ts = new double[count];
    var ds = new double[count];

    for (var j = 0; j < count; ++j)
    {
      var d = d0 * j;
      var p = location - normal * d;
      var t = TempAt(p);

      if (double.IsNaN(t))
        t = 0;
      if (j > 0)
        t = Math.Max(t, ts[j - 1]);

      ts[j] = t;
      ds[j] = d;
    }

    return ComputeNormalizedGradient(ts, ds);
  }

  private double ComputeNormalizedGradient(double[] temperatures, double[] distances)
  {
    var maximumSlope = 0d;

    for (var i = 1; i < temperatures.Length; i++)
    {
      var deltaT = temperatures[i] - temperatures[i - 1];
      var deltaD = distances[i] - distances[i - 1];
      // Slopes are never negative because the samples never decrease, so the result is at least 0.
      maximumSlope = Math.Max(maximumSlope, deltaT / deltaD);
    }

    // Normalize the maximum slope
    var iso = 1d / Unit;
    return Math.Min(maximumSlope / iso, 1);
  }

  /// <summary>
  /// Scales raw cell values into temperatures in TempAt and MeanTemp.
  /// </summary>
  const double TauFactor = 1.5259254737998596e-05;

  /// <summary>
  /// The centre weight plus the six side weights add up to Kernel6Total (700 + 6·50 = 1000), so a
  /// uniform neighbourhood keeps its value.
  /// </summary>
  const uint Kernel6Middle = 700;
  const uint Kernel6Sides = 50;
  const uint Kernel6Total = 1000;

  /// <summary>
  /// SetupBoundary runs first, so the surface cells already hold the fixed value 1 before any blur
  /// pass.
  /// </summary>
  public void SolveHeatDispersion(double targetTemperature, int maximumIterations, CancellationToken token)
  {
    SetupBoundary(token);
    CoolInterior6(targetTemperature, maximumIterations, token);
  }

  private void SetupBoundary(CancellationToken token)
  {
    for (var x = 0; x < CountX; x++)
    for (var y = 0; y < CountY; y++)
    {
      token.ThrowIfCancellationRequested();

      for (var z = 0; z < CountZ; z++)
      {
        if (_grid[x, y, z] == 0)
          continue;

        // Writing 1 in place does not disturb later checks in this loop, because IsBoundaryVoxel
        // only looks for 0.
        if (IsBoundaryVoxel(x, y, z))
          _grid[x, y, z] = 1;
      }
    }
  }

  private bool IsBoundaryVoxel(int x, int y, int z)
  {
    // Filled cells on the array's outer layer count as boundary, since they have no neighbours on
    // one side.
    if (x == 0 || x == (CountX - 1) || y == 0 || y == (CountY - 1) || z == 0 || z == (CountZ - 1))
      return (_grid[x, y, z] > 0);

    // Scans the full 3×3×3 block, so even a diagonal empty neighbour makes the cell a boundary
    // cell.
    for (var i = x - 1; i <= x + 1; i++)
    for (var j = y - 1; j <= y + 1; j++)
    for (var k = z - 1; k <= z + 1; k++)
    {
      if (_grid[i, j, k] == 0)
        return true;
    }

    return false;
  }

  private void CoolInterior6(double targetTemp, int maxIterations, CancellationToken token)
  {
    // Scratch array for ping-pong blurring; the two passes per iteration leave the result back in
    // _grid.
    var target = new ushort[CountX, CountY, CountZ];

    for (var iteration = 0; iteration < maxIterations; iteration++)
    {
      token.ThrowIfCancellationRequested();
      Blur6(_grid, target);
      Blur6(target, _grid);

      // The mean is checked only after iterations 4, 9, 14 and so on.
      if (iteration % 5 == 4)
      {
        var average = MeanTemp(_grid);

        if (average < targetTemp)
          break;
      }
    }
  }

  private void Blur6(ushort[,,] source, ushort[,,] target)
  {
    // The outermost layer of cells is never written by this pass.
    ParallelBudget.For(1, CountX - 1, CancellationToken.None, Each);

    void Each(int x)
    {
      for (var y = 1; y < CountY - 1; y++)
      for (var z = 1; z < CountZ - 1; z++)
      {
        var mid = source[x, y, z];

        // Empty (0) and boundary (1) cells are copied unchanged, so boundary cells act as fixed
        // heat sinks.
        if (mid <= 1)
        {
          target[x, y, z] = mid;
          continue;
        }

        // uint arithmetic holds the worst case of 65535·1000. For example, mid 1000 with one
        // neighbour at 1 and five at 1000 gives (700000 + 50 + 250000) / 1000 = 950.
        var total = (uint)(mid * Kernel6Middle);
        total += source[x - 1, y, z] * Kernel6Sides;
        total += source[x + 1, y, z] * Kernel6Sides;
        total += source[x, y - 1, z] * Kernel6Sides;
        total += source[x, y + 1, z] * Kernel6Sides;
        total += source[x, y, z - 1] * Kernel6Sides;
        total += source[x, y, z + 1] * Kernel6Sides;
        target[x, y, z] = (ushort)(total / Kernel6Total);
      }
    }
  }

  private double MeanTemp(ushort[,,] grid)
  {
    long sum = 0;
    var count = 0;

    // Each x slice sums into local variables and merges once through Interlocked, which keeps the
    // shared totals consistent across parallel slices.
    ParallelBudget.For(0, CountX, CancellationToken.None, Eachx);
    void Eachx(int x)
    {
      long sumTemp = 0;
      var thisCount = 0;

      for (var y = 0; y < CountY; y++)
      {
        for (var z = 0; z < CountZ; z++)
        {
          var temp = grid[x, y, z];

          if (temp > 0)
          {
            sumTemp += temp;
            thisCount++;
          }
        }
      }

      Interlocked.Add(ref sum, sumTemp);
      Interlocked.Add(ref count, thisCount);
    }

    // Averages the raw values of all nonzero cells, boundary cells included; a grid with no filled
    // cells gives 0.
    return count == 0 ? 0 : TauFactor * sum / count;
  }
}
