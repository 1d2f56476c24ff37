/*
 * Reduces a plane to the four coefficients of its implicit equation and outputs them as separate
 * numbers, the reverse of the plane-from-equation component.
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
    [IoIdAttribute("00000000-61d1-4418-968f-d05798c227ed")]
    public sealed class PlaneEquation : Component
    {
        public PlaneEquation() :
    base(
    new Nomen("Plane Equation"
    , "Finds the four parameter linear equation for a plane: Ax+By+Cz+D = 0."
    , "Vector"
    , "Plane"
    , 10
    , Rank.Obscure
    , null))
        {
        }
        public PlaneEquation(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Plane to analyse.").Set(Plane.WorldXY);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("A-parameter", "A", "A-parameter of plane equation.");
            outputs.AddNumber("B-parameter", "B", "B-parameter of plane equation.");
            outputs.AddNumber("C-parameter", "C", "C-parameter of plane equation.");
            outputs.AddNumber("D-parameter", "D", "D-parameter of plane equation.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);

            // A, B and C come from the unit z-axis, and D is minus its dot product with the
            // origin. WorldXY gives 0,0,1,0, and WorldXY moved to z = 3 gives D = -3. The x and y
            // axes leave no trace in the result.
            double[] eq = plane.GetPlaneEquation();
            access.SetItem(0, eq[0]);
            access.SetItem(1, eq[1]);
            access.SetItem(2, eq[2]);
            access.SetItem(3, eq[3]);
        }
    }
}
