/*
 * Wraps the library's normal-direction field as a component. Process reads a shape of any type and
 * a falloff function, then outputs one field built from them, with no checks of its own.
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
    [IoId("00000000-646A-46E7-991C-0923CF36F158")]
    [Author("ObleDor")]
    public sealed class NormalField : Component
    {
        public NormalField() : base(new Nomen("Normal Field", "Create a field out of the normal directions of a shape.", "Vector", "Field", 3, Rank.Normal, null))
        {
        }
        
        public NormalField(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // A generic input lets planes, surfaces or any other object reach the field unchanged.
            // Its position must match index 0 in Process.
            inputs.AddGeneric("Shape", "Sh", "Shape for normal directions. The most common types include planes and surfaces.", Access.Item, Requirement.MustExist);
            inputs.AddFunction("Falloff Function", "Ff", "Magnitude falloff as a function of distance.", Access.Item, Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Normal Field", "Fl", "Field representing the normal directions of the base shape.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object shape);
            access.GetItem(1, out Function func);

            // The fully qualified name is needed because this component class is also called
            // NormalField, so the bare name would resolve to the component itself. The function is
            // passed first, then the shape.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.NormalField(func, shape));
        }
    }
}
