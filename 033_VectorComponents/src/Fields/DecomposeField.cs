/*
 * Splits one vector field into three scalar fields, one per coordinate. Process wraps the same
 * input field three times in the library's DecomposeField, with component index 0, 1 and 2, and
 * sends these to the X, Y and Z outputs in that order.
 */
using GrasshopperIO;
using Grasshopper2;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;
using Rhino.Runtime;

namespace VectorComponents.Fields
{
	[IoId("00000000-5b6d-4669-bb09-51aeb0a1221f"), Author("ObleDor")]
	public sealed class DecomposeField : Component
	{
		public DecomposeField() : base(new Nomen("Decompose Field XYZ", "Decompose a vector field into x, y, and z scalar fields.", "Vector", "Field", 6, Rank.Normal))
		{
		}

		public DecomposeField(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			// The simplex vector field default gives all three outputs something to show before an
			// input is wired.
			inputs.AddField("Field", "Fl", "Vector field to decompose into x, y, and z components.", Access.Item).Set(new SimplexVectorField());
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("X Field", "Fx", "Scalar field containing the X component of the vector field.");
			outputs.AddField("Y Field", "Fy", "Scalar field containing the Y component of the vector field.");
			outputs.AddField("Z Field", "Fz", "Scalar field containing the Z component of the vector field.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Field? field);

			// The full namespace is needed because this component class is itself named
			// DecomposeField. The index maps 0 to X, 1 to Y and 2 to Z, matching the output order.
			access.SetItem(0, new Grasshopper2.Types.Fields.Standard.DecomposeField(field, 0));
			access.SetItem(1, new Grasshopper2.Types.Fields.Standard.DecomposeField(field, 1));
			access.SetItem(2, new Grasshopper2.Types.Fields.Standard.DecomposeField(field, 2));
		}
	}
}
