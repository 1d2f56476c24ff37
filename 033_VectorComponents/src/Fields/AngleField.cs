/*
 * Wraps the library's standard angle field as a component: Process reads two vector fields and a
 * unit toggle, then passes them to the library's AngleField, whose result becomes the single
 * output. Scalar inputs are still accepted, but a warning is raised first.
 */
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using System;

namespace VectorComponents.Fields
{
    [Author("ObleDor"), IoId("00000000-c1d6-4a57-aa75-3e65d634d459")]
    public sealed class AngleField : Component
    {
        public AngleField() : base(new Nomen("Angle Field", "Create a scalar field measuring the angle between two vector fields at every point in space.", "Vector", "Field", 5)) { }
        public AngleField(GrasshopperIO.IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField("Field A", "Fa", "First vector field for angle.").Set(new Vector3d(1.0, 1.0, 1.0));
            inputs.AddField("Field B", "Fb", "Second vector field for angle.").Set(new Vector3d(-1.0, 1.0, 1.0));
            // The boolean picks between AngleKind.Degree (true, the default) and AngleKind.Radian
            // (false) when the field is built below.
            inputs.AddBoolean("Degrees", "Dg", "If true, the angle is measured in degrees.", ("Degrees", "Create a degree scalar field."), ("Radians", "Create a radian scalar field.")).Set(true);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Angle Field", "Fl", "Field measuring the angle between the input fields.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field1);
            access.GetItem(1, out Field field2);
            access.GetItem(2, out bool degrees);
            // The warning does not stop processing, so a scalar input still yields an output
            // field.
            if (field1.Type == FieldType.Scalar || field2.Type == FieldType.Scalar)
                access.AddWarning("Scalar Input", "Scalar fields always point up and thus will probably not yield meaningful angles.");
            // The type is fully qualified because this component class is also named AngleField
            // and would otherwise shadow the library type.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.AngleField(field1, field2, degrees ? AngleKind.Degree : AngleKind.Radian));
        }
    }
}
