using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// Creates an input field, clipped to a given brep object.
	/// </summary>
	[IoId("00000000-6200-4CA8-9298-E2A74A459C34")]
	public class BrepClippingField : CachedClippingField
	{
		private readonly Brep _region;

		/// <summary>
		/// Initialise a <see cref="BrepClippingField"/> from the specified <see cref="Brep"/>.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="region"></param>
		/// <param name="invert"></param>
		public BrepClippingField(Field field, Brep region, bool invert)
			: base(field, invert, region.GetBoundingBox(true))
		{
			// The brep is duplicated so later edits to the caller's object do not change the clip.
			// The bounds come from the caller's brep before duplication.
			_region = region.DuplicateBrep();
			if (!_region.IsSolid)
				throw new System.ArgumentException("Brep must be closed.");
		}
		/// <summary>
		/// Deserialise a <see cref="BrepClippingField"/> from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public BrepClippingField(IReader reader)
			: base(reader)
		{
			_region = reader.CommonObject("_region") as Brep;
			// A missing or non-brep object fails loudly here. The solid check made in the other
			// constructor is not repeated.
			if (_region == null)
				throw new StorableException("Brep could not be deserialised.");
		}
		/// <summary>
		/// Serialise a <see cref="BrepClippingField"/> to the given serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.CommonObject("_region", _region);
		}

		/// <summary>
		/// Gets the human readable name for this field. This name should be unique to the implementation type.
		/// </summary>
		public override string Name => "Surface Clip";

		/// <summary>
		/// Gets or sets a value indicating if a given point falls within this brep object.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		protected override bool IsInsideExpensive(Point3d point)
		{
			// Zero tolerance and no strict containment, so points on the surface count as inside.
			return _region.IsPointInside(point, 0, false);
		}
	}
}
