/*
 * Wraps a field and a deforming vector field into a DeformationField. Process only reads the two
 * inputs and combines them; it does no sampling itself.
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
	[IoId("00000000-3927-420c-8cf2-cd2a1c914ba8"), Author("ObleDor")]
	public sealed class DeformerField : Component
	{
		public DeformerField() : base(new Nomen("Deform Field", "Deform a field with another field.", "Vector", "Field", 5, Rank.Normal))
		{
		}

		public DeformerField(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			// The defaults are a point charge at the origin deformed by a simplex vector field.
			inputs.AddField("Field", "Fl", "Field to deform.", Access.Item).Set(new PointChargeField(new[] { Point3d.Origin }));
			inputs.AddField("Deformer", "Df", "Deforming vector field.", Access.Item).Set(new SimplexVectorField());
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("Field", "Fl", "Deformed field.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Field? field);
			access.GetItem(1, out Field? deformer);

			// The argument order is the deformed field first and the deformer second; swapping
			// them changes which field bends which.
			access.SetItem(0, new DeformationField(field, deformer));
		}
	}
}
