using System.Collections.Generic;

namespace Grasshopper2.Data {
  /// <summary>
  /// Aggregates sites. Mostly relevant to twigs, but also used when constructing stencils.
  /// </summary>
  internal sealed class StencilAggregator {
    private readonly List<Path> _paths = new List<Path>();

    /// <summary>
    /// Provides a list of paths which are considered to be "complete". That is, all the paths that we have aggregated thusfar.
    /// </summary>
    public Paths Paths { get { return new Paths(_paths); } }
    /// <summary>
    /// Get the number of items contained in each path. Must have the same length as the <see cref="Paths"/> property.
    /// </summary>
    public readonly List<int> Lengths = new List<int>();

    /// <summary>
    /// Ensures a path is in this aggregator, adds it if it isn't.
    /// </summary>
    public void Ensure(Path path) {
      // Paths are only compared with the most recent entry, so an aggregator keeps one entry per
      // run of identical paths and not per distinct path.
      if (_paths.Count == 0) {
        _paths.Add(path);
        Lengths.Add(0);
        return;
      }

      // A path that returns after a different path gets a second entry, so Paths may hold
      // duplicates unless callers feed paths grouped together.
      if (_paths[_paths.Count - 1] != path) {
        _paths.Add(path);
        Lengths.Add(0);
      }
    }

    /// <summary>
    /// Increments a certain path, and ensures the path is in the sequence.
    /// </summary>
    public void Increment(Path path) {
      // A new path starts with length 1, which counts the item that caused it to be added.
      if (_paths.Count > 0 && _paths[_paths.Count - 1] == path) {
        Increment();
        return;
      }

      _paths.Add(path);
      Lengths.Add(1);
    }

    /// <summary>
    /// Increments the last known path by one element.
    /// </summary>
    public void Increment() {
      // With no path yet, the increment is dropped silently and nothing is counted.
      if (Lengths.Count > 0)
        Lengths[Lengths.Count - 1]++;
    }
  }
}
