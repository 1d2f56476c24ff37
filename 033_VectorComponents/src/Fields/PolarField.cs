/*
 * Builds a vector field from three scalar fields and a flag. One field gives the angle in the XY
 * plane, one the angle from the Z vector and one the magnitude; the flag says whether the angles
 * are degrees or radians. Process reads them in input order and passes all four to the library
 * PolarField.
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
    [IoId("00000000-C3FB-4AA4-A799-E1122A3235A3")]
    [Author("ObleDor")]
    public sealed class PolarField : Component
    {
        public PolarField() : base(new Nomen("Polar Field", "Create a field out of polar angle fields.", "Vector", "Field", 6, Rank.Normal, null))
        {
        }
        
        public PolarField(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField("XY Angle", "XY", "Field encoding the vector angles in the XY plane.", new UiNumber(1, 45m, 0m, 360m), Access.Item, Requirement.MustExist);
            inputs.AddField("Z Angle", "Z", "Field encoding the vector angles with the Z vector.", new UiNumber(1, 45m, 0m, 180m), Access.Item, Requirement.MustExist);
            inputs.AddField("Magnitude", "Ma", "Field encoding the vector magnitudes.", new UiNumber(2, 1m, 0m, 10m), Access.Item, Requirement.MustExist);
            // The two labelled states name the meaning of true and false. The default, true,
            // treats the angle fields as degrees.
            inputs.AddBoolean("Degrees", "Dg", "If true, the angle fields are interpreted as degrees rather than radians.", ("Degrees", "The values of the input fields are treated as degree angles."), ("Radians", "The values of the input fields are treated as radian angles."), Access.Item, Requirement.MustExist).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Field", "Fl", "Polar vector field.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field xyField);
            access.GetItem(1, out Field zField);
            access.GetItem(2, out Field magField);

            access.GetItem(3, out bool degrees);

            // The library type is written in full because the component class shares the name
            // PolarField. Arguments keep the input order: XY angle, Z angle, magnitude, then the
            // flag.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.PolarField(xyField, zField, magField, degrees));
        }
    }
}
