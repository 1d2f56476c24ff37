/*
 * Pair a picked object reference with the arc or line read from it. The geometry fields start as
 * Unset until a value is assigned.
 */
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.Commands
{
  public class SelectionPair
  {
    public ObjRef ObjRef;
  }

  public class ArcPair : SelectionPair
  {
    public Arc Arc = Arc.Unset;
  }

  public class LinePair : SelectionPair
  {
    public Line Line = Line.Unset;
  }
}
