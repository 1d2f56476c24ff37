/*
 * Extends IAttributes for parameters with optional inlet and outlet points; its Owner hides the
 * base Owner.
 */
using Eto.Drawing;
using Grasshopper.Parameters;

namespace Grasshopper.Doc
{
    public interface IParameterAttributes : IAttributes
    {
        bool HasInlet { get; }
        bool HasOutlet { get; }

        PointF Inlet { get; }
        PointF Outlet { get; }

        IParameter Owner { get; }
    }
}
