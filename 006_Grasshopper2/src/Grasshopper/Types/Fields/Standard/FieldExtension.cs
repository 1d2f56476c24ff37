/*
 * Wraps another field, taking it at construction or reading it back from storage, and writes it
 * under the same "Underlying" key that the reader constructor reads.
 */
using System;

namespace Grasshopper.Types.Fields.Standard
{
	public abstract class FieldExtension : Field
	{
		protected FieldExtension(Field underlying)
		{
			// A null wrapped field is rejected here, when the wrapper is built.
			Underlying = underlying ?? throw new ArgumentNullException(nameof(underlying));
		}
		public Field Underlying { get; }
		
		public FieldExtension(GrasshopperIO.IReader reader)
		{
			Underlying = reader.Storable<Field>("Underlying");
		}
		public override void Store(GrasshopperIO.IWriter writer)
		{
			writer.Storable("Underlying", Underlying);
		}
	}
}
