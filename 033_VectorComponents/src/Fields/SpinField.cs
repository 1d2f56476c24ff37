/*
 * Builds a spin vortex field around a plane. Process reads the plane and two falloff functions,
 * one over radial distance and one over perpendicular distance, and passes them in that order to
 * the library SpinField.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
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
    [IoId("00000000-5FF1-4293-8865-9BCABCDDD360")]
    [Author("ObleDor")]
    public sealed class SpinField : Component
    {
        public SpinField() : base(new Nomen("Spin Field", "Create a vector spin field.", "Vector", "Field", 3, Rank.Normal, null))
        {
        }
        
        public SpinField(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // The plane's origin is the vortex centre, and the plane also sets the vortex
            // orientation.
            inputs.AddPlane("Plane", "Pl", "Orientation and origin of spin vortex.", Access.Item, Requirement.MustExist).Set(Plane.WorldXY);
            inputs.AddFunction("Radial Falloff", "Rf", "Angular falloff as a function of radial distance.", Access.Item, Requirement.MustExist).Set(1);
            inputs.AddFunction("Perpendicular Falloff", "Pf", "Angular falloff as a function of perpendicular distance", Access.Item, Requirement.MustExist).Set(1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Spin Field", "Fl", "Field representing spinning motion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Function radialFalloff);
            access.GetItem(2, out Function perpFalloff);

            // The full type name is needed because this component is also named SpinField.
            // radialFalloff must come before perpFalloff: both are of type Function, so swapping
            // them would still compile.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.SpinField(plane, radialFalloff, perpFalloff));
        }
    }
}
