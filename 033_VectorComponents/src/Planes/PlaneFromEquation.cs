/*
 * Builds a plane from the four coefficients of Ax+By+Cz+D = 0 and outputs it. Only the point set
 * and the normal come from the inputs, so the in-plane axes are whatever the Plane constructor
 * picks.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo.Actions;

namespace VectorComponents.Planes
{
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-3966-42eb-8cf3-4d9198cb21d1")]
    public sealed class PlaneFromEquation : Component
    {
        public PlaneFromEquation() :
    base(
    new Nomen("Plane From Equation"
    , "Create a plane out of linear plane equation parameters: Ax+By+Cz+D = 0."
    , "Vector"
    , "Plane"
    , 10
    , Rank.Obscure
    , null))
        {
        }
        public PlaneFromEquation(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumber("A-parameter", "A", "A-parameter of plane equation.").Set(0);
            inputs.AddNumber("B-parameter", "B", "B-parameter of plane equation.").Set(0);
            inputs.AddNumber("C-parameter", "C", "C-parameter of plane equation.").Set(1);
            inputs.AddNumber("D-parameter", "D", "D-parameter of plane equation.").Set(0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane from equation.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double a);
            access.GetItem(1, out double b);
            access.GetItem(2, out double c);
            access.GetItem(3, out double d);

            // The defaults 0,0,1,0 describe z = 0 and give a plane through the world origin with
            // normal +Z. Scaling all four numbers by the same nonzero factor describes the same
            // point set.
            var plane = new Plane(a, b, c, d);
            access.SetItem(0, plane);
        }
    }
}
