namespace Grasshopper2.Geometry.HalfEdges
{
  /// <summary>
  /// A half-edge: its start vertex, its face, and the indices of the next and
  /// previous half-edges.
  /// </summary>
  public class HalfEdge
  {
    public int Vertex, Face, Next, Prev;

    /// <summary>
    /// This constructor marks every index unset with -1.
    /// </summary>
    internal HalfEdge()
    {
      Vertex = -1; Face = -1; Next = -1; Prev = -1;
    }

    internal HalfEdge(int vertex, int face, int next)
    {
      // Prev is left at 0 here, not -1, so it must be set by the caller.
      Vertex = vertex; Face = face; Next = next;
    }

    public static HalfEdge Unset { get => new HalfEdge() { Vertex = -1, Face = -1, Next = -1, Prev = -1 }; }
    /// <summary>
    /// Only Vertex is checked.
    /// </summary>
    public bool IsUnset { get => (Vertex < 0); }
  }
}
