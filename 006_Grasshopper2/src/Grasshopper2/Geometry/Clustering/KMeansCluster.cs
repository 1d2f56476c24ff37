using Grasshopper2.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Represents a k-Means cluster.
  /// </summary>
  public class KMeansCluster : IDimensional, IEquatable<KMeansCluster>
  {
    /// <summary>
    /// Indices into ParentSet; order matters, since equality compares them position by position.
    /// </summary>
    private readonly int[] _index;

    #region constructors

    /// <summary>
    /// Constructs a new <see cref="KMeansCluster"/> with a specified parent set, mean and indices.
    /// </summary>
    public KMeansCluster(ISampleSet parentSet, PointN mean, IEnumerable<int> indices)
    {
      ParentSet = parentSet ?? throw new ArgumentNullException(nameof(parentSet));
      if (mean.Dimensionality != parentSet.Dimensionality)
        throw new DimensionalityMismatchException(this, mean);

      Mean = mean;

      // Null indices give an empty cluster rather than an error.
      if (indices is null)
        _index = [];
      else
        _index = indices.ToArray();
    }

    /// <summary>
    /// Constructs a new <see cref="KMeansCluster"/> with a specified parent set, mean and indices.
    /// </summary>
    internal KMeansCluster(ISampleSet parentSet, PointN mean, int[] indices)
    {
      // This overload does no null or dimensionality checks and keeps the given array itself, so
      // the caller must not change it afterwards.
      ParentSet = parentSet;
      Mean = mean;
      _index = indices;
    }

    #endregion constructors

    #region public properties

    /// <summary>
    /// Returns the set that provides the parent items for this cluster.
    /// </summary>
    public ISampleSet ParentSet { get; }

    /// <summary>
    /// Gets the dimensionality of this <see cref="KMeansCluster"/> which is the
    /// dimensionality of the <see cref="ParentSet"/> which provides its items.
    /// </summary>
    public int Dimensionality => ParentSet.Dimensionality;

    /// <summary>
    /// Returns "k-means cluster".
    /// </summary>
    public string Description => "k-means cluster";

    /// <summary>
    /// Returns the number of items which are in this cluster.
    /// </summary>
    public int Count => _index.Length;

    /// <summary>
    /// Returns the mean of the cluster.
    /// </summary>
    public PointN Mean { get; }

    /// <summary>
    /// Returns a set of items which are associated with this cluster.
    /// These are indices in the <see cref="ParentSet"/>.
    /// </summary>
    public IEnumerable<int> Indices
    {
      get
      {
        for (int i = 0; i < _index.Length; i++)
          yield return _index[i];
      }
    }

    #endregion public properties

    #region public methods

    public override bool Equals(object obj)
    {
      return Equals(obj as KMeansCluster);
    }

    public bool Equals(KMeansCluster other)
    {
      if (other is null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      //Quick checks first.
      if (Dimensionality != other.Dimensionality)
        return false;

      // Equal counts are checked first so the element loop below cannot index past the other
      // array.
      if (Count != other.Count)
        return false;

      if (!Mean.Equals(other.Mean))
        return false;

      //Thorough test.
      for (int i = 0; i < _index.Length; i++)
      {
        if (_index[i] != other._index[i])
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Hash comes from the same text as ToString, so clusters equal by Mean and indices hash alike
    /// provided Mean formats consistently.
    /// </summary>
    public override int GetHashCode()
    {
      //Convert to string and use its hash code.
      return ToString().GetHashCode();
    }

    public override string ToString()
    {
      return $"Mean: {Mean} [{string.Join(", ", _index)}]";
    }

    #endregion public methods
  }
}
