/*
 * Records how many points, lines, arcs, dimensions and duplicates one simplification pass took out
 * of a sketch, and phrases that as one sentence for the user; Changed tells whether anything was
 * taken.
 */
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Components;
using Grasshopper2.Documentation;
using Grasshopper2.Types.Constraints.Consol;

using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// What one simplification pass removed from a sketch, for saying so.
/// </summary>
internal readonly struct Simplification {
  public Simplification(int points, int lines, int arcs, int dimensions, int duplicates) {
    Points = points;
    Lines = lines;
    Arcs = arcs;
    Dimensions = dimensions;
    Duplicates = duplicates;
  }

  public int Points { get; }

  public int Lines { get; }

  public int Arcs { get; }

  public int Dimensions { get; }

  public int Duplicates { get; }

  public bool Changed {
    get { return Points + Lines + Arcs + Dimensions + Duplicates > 0; }
  }

  public string Describe() {
    string Count(int count, string one, string many) {
      return count == 1 ? "1 " + one : $"{count} {many}";
    }

    // The first three counts read as merged entities and the last two as removed constraints, so 2
    // points, 1 arc and 1 duplicate give "Merge 3 entities, remove 1 constraint."
    int merged = Points + Lines + Arcs;
    int removed = Dimensions + Duplicates;
    if (merged > 0 && removed > 0) {
      return $"Merge {Count(merged, "entity", "entities")}, remove {Count(removed, "constraint", "constraints")}.";
    }

    if (merged > 0) {
      return $"Merge {Count(merged, "entity", "entities")}.";
    }

    if (removed > 0) {
      return $"Remove {Count(removed, "constraint", "constraints")}.";
    }

    // Reached when neither total is above zero.
    return "Sketch is already as simple as it can be.";
  }
}
