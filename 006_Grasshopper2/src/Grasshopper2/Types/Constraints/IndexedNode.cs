/*
 * Pairs a node with its index in the constraint system; Fixed covers Fixed and Origin nodes.
 */
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints;

public class IndexedNode(int index, Node node)
{

  public int Index => index;
  public Node Node => node;

  public bool Fixed => node.Type == NodeType.Fixed || node.Type == NodeType.Origin;
  public Point2d Point => node.Location;
}
