/*
 * Builds a point-charge field. Process passes every non-null point of the twig, together with one
 * falloff function, to the library PointChargeField and outputs it.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Fields
{
    [IoId("00000000-3FF0-44B2-B2F6-543E7A91E887")]
    [Author("ObleDor")]
    public sealed class PointField : Component
    {
        public PointField() : base(new Nomen("Point Field", "Create a field based on point charges.", "Vector", "Field", 3, Rank.Normal, null))
        {
        }
        
        public PointField(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // Twig access hands Process the whole list of points at once, so all charges end up in
            // a single field rather than one field per point. The default is a single charge at
            // the origin.
            inputs.AddPoint("Points", "Pt", "Location of point charges.", Access.Twig, Requirement.MustExist).Set(Point3d.Origin);
            inputs.AddFunction("Falloff Function", "Ff", "Charge falloff as a function of distance.", Access.Item, Requirement.MustExist).Set(new ReciprocalFunction(1E-6, 0, 2));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Point Field", "Fl", "Field representing point charge forces.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> pointT);
            access.GetItem(1, out Function falloff);

            // NonNullItems skips empty entries, so only present points become charges.
            access.SetItem(0, new PointChargeField(pointT.NonNullItems, falloff));
        }
    }
}
