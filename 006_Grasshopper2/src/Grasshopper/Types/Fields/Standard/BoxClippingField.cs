using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// Clip produces a region of <see cref="Box"/> shapes.
	/// </summary>
	[IoId("00000000-6A85-4240-A06F-353056132589")]
	public class BoxClippingField : AbstractClippingField
	{
		private readonly Box[] _boxes;
		private readonly BoundingBox _bounds;

		/// <summary>
		/// Initialise a box clipping field from the given <see cref="Box"/>.
		/// </summary>
		public BoxClippingField(Field field, Box region, bool invert)
			: base(field, invert)
		{
			_boxes = new [] { region };
			_bounds = region.BoundingBox;
		}
		/// <summary>
		/// Initialise a box clipping field from the given <see cref="Box"/> array.
		/// </summary>
		public BoxClippingField(Field field, IEnumerable<Box> regions, bool invert)
			: base(field, invert)
		{
			_boxes = regions.ToArray();
			// An empty set is rejected so that _bounds can be seeded from the first box. The
			// single-box constructor needs no such check.
			if (_boxes.Length == 0)
				throw new System.ArgumentException("At least a single region is required.");
			var bounds = _boxes[0].BoundingBox;
			for (int i = 1; i < _boxes.Length; i++)
				bounds.Union(_boxes[i].BoundingBox);
			_bounds = bounds;
		}
		/// <summary>
		/// Deserialise a <see cref="BoxClippingField"/> from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public BoxClippingField(IReader reader)
			: base(reader)
		{
			// On load, the stored bounds are read back and not recomputed from the boxes, so the
			// two must be written together.
			_bounds = reader.BoundingBox("_bounds");
			_boxes = new Box[reader.Integer32("count")];
			for (int i = 0; i < _boxes.Length; i++)
				_boxes[i] = reader.Box(new Name("box", i));
		}
		/// <summary>
		/// Serialise a <see cref="BoxClippingField"/> to the given serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.BoundingBox("_bounds", _bounds);
			writer.Integer32("count", _boxes.Length);
			for (int i = 0; i < _boxes.Length; i++)
				writer.Box(new Name("box", i), _boxes[i]);
		}

		/// <summary>
		/// Gets the human readable name for this field. This name should be unique to the implementation type.
		/// </summary>
		public override string Name => "Box Clip";

		/// <summary>
		/// Gets or sets a value indicating whether or not a given point is within the domain of this field.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		protected override bool IsInside(Point3d point)
		{
			// A cheap bounding-box reject comes before testing each possibly rotated box.
			if (!_bounds.Contains(point))
				return false;

			// The region is the union of the boxes, so the first box that contains the point is
			// enough.
			for (int i = 0; i < _boxes.Length; i++)
				if (_boxes[i].Contains(point, false))
					return true;

			return false;
		}
	}
}
