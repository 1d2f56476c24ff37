/*
 * Wraps an input field in the library MetricField type, which by its description maps each vector
 * to its length. A scalar input only raises a warning, and the field is still built and output.
 */
using System;
using Rhino.Geometry;

using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;

namespace VectorComponents.Fields
{
    [IoId("00000000-f1d5-4154-b85f-407b2929337e")]
    [Author("ObleDor")]
    sealed public class MetricField : Component
    {
        public MetricField()
          : base(
            nomen: new Nomen(
              name: "Metric Field",
              info: "Create a scalar field from a vector field by measuring the vector magnitudes.",
              chapter: "Vector",
              section: "Field",
              slot: 5,
              rank: Rank.Normal
            )
          )
        {
        }

        public MetricField(IReader reader)
          : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs
              .AddField("Field", "Fl", "Vector field to operate on.")
              .Set(Vector3d.ZAxis);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Scalar Field", "Fl", "Scalar field mapping to the length metric of the underlying vector field.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);

            if (field.Type == FieldType.Scalar)
                access.AddWarning("Scalar Field Input", "The Metric Field type is designed to operate on vector fields, not scalar fields.");

            // Fully qualified because this component class shares its name with the library field
            // type.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.MetricField(field));
        }
    }
}
