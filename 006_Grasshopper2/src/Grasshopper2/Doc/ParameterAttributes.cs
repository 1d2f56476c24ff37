/*
 * Base attributes for parameter objects. By default they report both an inlet and an outlet,
 * placed on the left and right edges of Bounds, 10 units below the top; subclasses may override
 * either.
 */
using GrasshopperIO;

using Eto.Drawing;

using Grasshopper2.Parameters;

using Rhino.Geometry;

namespace Grasshopper2.Doc
{
  public abstract class ParameterAttributes<T> : Attributes<T>, IParameterAttributes
    where T : IParameter
  {
    protected ParameterAttributes(T owner)
      : base(owner)
    { }

    #region Overrides
    public virtual bool HasInlet => true;
    public virtual bool HasOutlet => true;

    public virtual PointF Inlet
    {
      get
      {
        var topLeft = new PointF(Bounds.Left, Bounds.Top + 10);
        return topLeft;
      }
    }

    public virtual PointF Outlet
    {
      get
      {
        var topRight = new PointF(Bounds.Right, Bounds.Top + 10);
        return topRight;
      }
    }

    /// <summary>
    /// Exposes the typed owner through the non-generic interface that OCD.MoveParameters relies on.
    /// </summary>
    IParameter IParameterAttributes.Owner => Owner;
    #endregion
  }
}
