/*
 * Builds a developable loft between two rail curves with RhinoCommon's CreateDevelopableLoft.
 * CurveBroker converts both inputs, which are then turned into NURBS curves. The density is either
 * the optional input, clamped to 3..1000, or is derived from the rails' control point counts and
 * orders. An empty result is an error. Several fragments cause a warning, and only the first
 * fragment is output.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-f311-4923-8574-0743b6f23483")]
    [Author("ObleDor")]
    public sealed class DevelopableSurface : Component
    {
        public DevelopableSurface()
            : base(new Nomen("Developable Surface", "Create a developable surface between two rail curves. Developable surfaces can be unrolled to a planar sheet without any stretching.", "Surface", "Freeform", 5, (Rank)21))
        {
        }

        public DevelopableSurface(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curve A", "Ca", "First rail curve.");
            inputs.AddCurve("Curve B", "Cb", "Second rail curve.");
            // The requirement cast makes density optional, and the bool returned by GetItem later
            // tells Process whether a value was supplied.
            inputs.AddInteger("Density", "Ds", "Optional density override.", new UiInteger(10, 1, 100), Access.Item, (Requirement)2);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Developable Surface", "Sf", "Developable surface between the two rail curves.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object ca);
            access.GetItem(1, out object cb);
            bool set = access.GetItem(2, out int density);

            NurbsCurve a = CurveBroker.ToRhinoCurve(ca)?.ToNurbsCurve();
            NurbsCurve b = CurveBroker.ToRhinoCurve(cb)?.ToNurbsCurve();

            // A user density is brought into the range 3..1000. Otherwise the larger of the two
            // derived values is used.
            if (set)
                access.RectifyDomain(ref density, (3, 1000), "density");
            else
                density = Math.Max((a.Points.Count / a.Order) + 3, (b.Points.Count / b.Order) + 3);

            // The two false arguments keep both rails in their given direction.
            Brep[] breps = Brep.CreateDevelopableLoft(a, b, false, false, density);

            if (breps.IsNullOrEmpty())
            {
                access.AddError("Developable surface failure.", "A developable surface could not be constructed between the input curves for unknown reasons.");
                return;
            }

            // On a fragmented result the first fragment is output. This differs from the edge
            // components, which pick the fragment by area.
            if (breps.Length > 1)
            {
                access.AddWarning("Developable surface failure.", "The developable surface between the input curves was fragments. Only the first fragment will be outputted.");
                access.SetItem(0, breps[0]);
                return;
            }

            access.SetItem(0, breps[0]);
        }
    }
}
