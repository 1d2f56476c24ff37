/*
 * Scatters sample points where a scalar field meets an isovalue field inside a box, and turns them
 * into a mesh of small particles. Process first returns early on two constant fields, an empty
 * box, or a given size that is NaN or near zero. It then looks up a cache of point clouds keyed by
 * random seed and algorithm, sample count, box and field instances, and computes and stores a new
 * cloud on a miss. Particle size comes from the input or from a heuristic on box volume and point
 * count. The mesh is tinted from the display gradient pin when the isovalue is constant.
 */
using System.Collections.Concurrent;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Random;
using System.Threading;
namespace VectorComponents.Fields;

/// <summary>
/// Component that samples the isosurface of a scalar field.
/// </summary>
[IoId("00000000-f051-4a0b-bb24-c6566ea9a7ea")]
[Author("ObleDor")]
public sealed class FieldLevelSetSoup : Component, IPinCushion {
    /// <summary>
    /// Holds recently computed point clouds so that a solution with unchanged inputs skips
    /// resampling. Being a concurrent bag, it takes adds and removals from overlapping solutions
    /// without a lock.
    /// </summary>
    private readonly ConcurrentBag<LevelSetCache> _caches = new();

    public FieldLevelSetSoup() : base(new Nomen("Field Soup", 
        "Sample the isosurface of a scalar field at a given transition.", "Vector", "Field", 20)) {
    }
    public FieldLevelSetSoup(IReader reader) : base(reader) {
    }

    protected override void AddInputs(InputAdder inputs) {
      var identity = new Rhino.Geometry.Box(Plane.WorldXY, new Interval(-2.0, +2.0), new Interval(-2.0, +2.0),
      new Interval(+0.0, +1.0));
      inputs.AddField("Field", "Fl", "Scalar field to sample.").Set(new SimplexScalarField(-1.0, +1.0));
      inputs.AddField("Isovalue", "Iv", "Scalar value for isosurface intersection.", new UiNumber(2, 0m, -1m, 1m));
      inputs.AddBox("Box", "Bx", "Sampling volume.").Set(identity).Display = ObjectDisplay.Hidden;
      inputs.AddInteger("Samples", "Ns", "Number of sampling attempts.", new UiInteger(10000, 1, 100000));
      inputs.AddNumber("Size", "Sz", "Optional size of the soup elements.", Access.Item, Requirement.MayBeMissing);
      inputs.AddRandom("Random", "Rd", "Random engine to use during sampling.").Set(RandomEngine.Default);
    }
    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddMesh("Mesh", "Ms", "Hexagonal particles approximating the isosurface of the field.").DrawMeshEdges = false;
    }
    public IEnumerable<Guid> SupportedPins { get { yield return DisplayGradientPin.Id; } }

    protected override void Process(IDataAccess access) {
      access.GetItem(0, out Field scalarField);
      access.GetItem(1, out Field isoField);
      // Two constant fields either agree everywhere or nowhere, so no surface exists to sample.
      // The constants count as coincident when NumbersBetween reports fewer than 64.
      if (scalarField is ConstantScalarField sConst && isoField is ConstantScalarField iConst) {
        if (sConst.Constant.NumbersBetween(iConst.Constant) < 64) {
          access.AddWarning("Coincident Level-Set", "The field and the level set are coincident everywhere.");
        } else {
          access.AddWarning("Disjoint Level-Set", "The field and the level set are disjoint everywhere.");
        }
        return;
      }

      access.GetItem(2, out Rhino.Geometry.Box box);
      if (Math.Abs(box.Volume) < 1.0e-8) {
        access.AddError("Empty Box", "Empty boxes cannot be sampled.");
        return;
      }

      access.GetItem(3, out int samples);
      access.RectifyDomain(ref samples, (1, int.MaxValue), "samples");

      var isSpecified = access.GetItem(4, out double size);
      // A given size that is NaN or within 1e-12 of zero ends the solution with no output and no
      // message. When the size is missing, it is derived further down instead.
      if ((isSpecified && double.IsNaN(size)) || (isSpecified && Math.Abs(size) < 1.0e-12)) {
        // Not an error or warning.
        return;
      }

      access.GetItem(DisplayGradientPin.Id, out Gradient display);

      // This is only a warning, so sampling still goes ahead with the vector field.
      if (scalarField.Type == FieldType.Vector) {
        access.AddWarning("Field Type", "Level sets are not defined on vector fields.");
      }

      access.GetItem(5, out RandomEngine random);
      // Combines the random seed and the algorithm into one integer, so both take part in the
      // cache key. The same integer also seeds PopulateLevelSet.
      var hash = 0;
      hash += Maths.NthPrime(171) * random.Seed;
      hash += Maths.NthPrime(197) * (int)random.Algorithm;

      // Search for existing caches first.
      PointCloud? pointCloud = null;
      var found = false;
      // Searches a snapshot of the bag, so entries added or taken by another solution during the
      // loop do not disturb the search.
      var snapshot = _caches.ToArray();
      foreach (var cache in snapshot) {
        if (!cache.Matches(hash, samples, box, scalarField, isoField)) {
          continue;
        }

        found = true;
        pointCloud = cache.LevelSet;
        break;
      }

      // Compute level set afresh; cache the result.
      if (!found) {
        pointCloud = FieldUtilities.PopulateLevelSet(scalarField, isoField, box, samples, hash, access.Solution.Token);
        var update = new LevelSetCache(hash, samples, box, scalarField, isoField, pointCloud);
        // Once more than 24 clouds are stored, the whole bag is emptied rather than trimmed, and
        // the new entry starts a fresh set.
        if (_caches.Count > 24) {
          while (_caches.TryTake(out var _)) {
            // Discard all previous caches.
          }
        }

        _caches.Add(update);
      }

      // Check if the point cloud has any points at all.
      if (pointCloud == null || pointCloud.Count == 0) {
        access.AddWarning("Empty Level-Set", "No level-set intersection could be found. " +
          "This may be a bug, or it may not exist within the box.");
        return;
      }

      // Heuristic for automatic element size.
      if (!isSpecified) {
        // Interval lengths are negative for decreasing intervals, hence Abs.
        var first = Math.Abs(box.X.Length);
        var second = Math.Abs(box.Y.Length);
        var third = Math.Abs(box.Z.Length);
        Maths.Sort(ref first, ref second, ref third);
        var offset = Maths.Mean(Maths.MeanKind.Geometric, first, second) / 20.0;
        size = Maths.Cbrt(first * second * (third + offset) / pointCloud.Count);
      }

      var mesh = FieldUtilities.Soup(pointCloud, size);
      mesh.RebuildNormals();
      // The gradient colour is looked up at the isovalue only when that is a single constant. Any
      // other isovalue field leaves the mesh without a colour entry.
      if (display is not null && isoField is ConstantScalarField cIsoField) {
        var colour = display.ColourAt(cIsoField.Constant);
        access.SetItem(0, mesh, MetaData.Empty.Add(StandardNames.Display.Colour, colour));
      } else {
        access.SetItem(0, mesh);
      }
    }
    protected override void PopulateDisplay(SolutionData result, DisplayBag bag, CancellationToken token) {
      base.PopulateDisplay(result, bag, token);
    }

    /// <summary>
    /// Stores one computed level set together with the inputs that produced it. Seed holds the
    /// combined hash built in Process, not the raw random seed.
    /// </summary>
    private class LevelSetCache {
      public readonly Rhino.Geometry.Box Box;
      public readonly int Seed;
      public readonly int Samples;
      public readonly Field IsoField;
      public readonly Field ScalarField;
      public readonly PointCloud LevelSet;
      public LevelSetCache(int seed, int samples, Rhino.Geometry.Box box, Field scalarField, Field isoField,
        PointCloud levelSet) {
        Seed = seed;
        Samples = samples;
        Box = box;
        IsoField = isoField;
        ScalarField = scalarField;
        LevelSet = levelSet;
      }
      /// <summary>
      /// The box is compared within 1e-12 and the scalar field by reference, so an equal but newly
      /// created field instance misses the cache. The isovalue field matches by reference or, for
      /// two constants, when NumbersBetween reports fewer than 64.
      /// </summary>
      public bool Matches(int seed, int samples, Rhino.Geometry.Box box, Field scalarField, Field isoField) {
        if ((Seed != seed) || (Samples != samples) || (!Box.EpsilonEquals(box, 1e-12)) ||
          (!ReferenceEquals(ScalarField, scalarField))) {
          return false;
        }

        if (ReferenceEquals(IsoField, isoField)) {
          return true;
        }

        if (IsoField is ConstantScalarField iConst && isoField is ConstantScalarField jConst) {
          return iConst.Constant.NumbersBetween(jConst.Constant) < 64;
        }

        return false;
      }
    }
  }
