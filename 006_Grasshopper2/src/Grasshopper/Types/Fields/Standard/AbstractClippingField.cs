using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// Clips the domain of a given input field in any desired fashion.
	/// </summary>
	public abstract class AbstractClippingField : Field
	{
		private readonly Field _field;
		private readonly bool _invert;
		/// <summary>
		/// Gets or sets a value indicating whether or not a given point is within the domain of this field.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		protected abstract bool IsInside(Point3d point);
		/// <summary>
		/// Initialise an <see cref="AbstractClippingField"/> from the given <see cref="Field"/>.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="invert"></param>
		protected AbstractClippingField(Field field, bool invert)
		{
			// Null is rejected here. The reader constructor does no such check, so a stored null
			// field is not caught there.
			_field = field ?? throw new ArgumentNullException("field");
			_invert = invert;
		}
		/// <summary>
		/// Deserialise an <see cref="AbstractClippingField"/> from its serialised form.
		/// </summary>
		protected AbstractClippingField(IReader reader)
		{
			_field = reader.Storable<Field>("_field");
			_invert = reader.Boolean("_invert");
		}
		public override void Store(IWriter writer)
		{
			writer.Storable("_field", _field);
			writer.Boolean("_invert", _invert);
		}

		/// <summary>
		/// Gets the output type of the input field.
		/// </summary>
		public override FieldType Type => _field.Type;

		/// <summary>
		/// Solve the scalar value of this field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override double ScalarAt(Point3d point)
		{
			// The value is zeroed when IsInside equals _invert. Without inversion, points
			// outside the region become zero and only points inside keep the field value. With
			// inversion, it is the other way round.
			return IsInside(point) == _invert ? 0 : _field.ScalarAt(point);
		}
		/// <summary>
		/// Solve the vectorial value of this field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			return IsInside(point) == _invert ? Vector3d.Zero : _field.VectorAt(point);
		}
	}

	/// <summary>
	/// Caches the results of this field's <see cref="IsInside"/> checks for all previously queried points.
	/// Use <see cref="IsInsideExpensive"/> when implementing derived implementations of <see cref="CachedClippingField"/>.
	/// </summary>
	public abstract class CachedClippingField : AbstractClippingField
	{
		private readonly BoundingBox _bounds;
		/// <summary>
		/// Keyed on exact point equality, so a point that differs only slightly from a cached one
		/// is a miss. The cache is not synchronised.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Point3d, bool> _cache = new System.Collections.Generic.Dictionary<Point3d, bool>();

		/// <summary>
		/// Gets or sets a value indicating if the given point is within the domain of this field.
		/// This check is cached for all previously queried points.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		protected abstract bool IsInsideExpensive(Point3d point);

		/// <summary>
		/// Initialise a <see cref="CachedClippingField"/> from the given input <see cref="Field"/> and <see cref="BoundingBox"/>.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="invert"></param>
		/// <param name="box"></param>
		protected CachedClippingField(Field field, bool invert, BoundingBox box)
			: base(field, invert)
		{
			_bounds = box;
		}

		/// <summary>
		/// Deserialise a <see cref="CachedClippingField"/> from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		protected CachedClippingField(IReader reader)
			: base(reader)
		{
			_bounds = reader.BoundingBox("_bounds");
		}
		/// <summary>
		/// Serialise a <see cref="CachedClippingField"/> to the given serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.BoundingBox("_bounds", _bounds);
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not a given point is within the domain of this field.
		/// Invokes and caches <see cref="IsInsideExpensive"/> results.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		protected sealed override bool IsInside(Point3d point)
		{
			// Points outside the bounds skip both the cache and the expensive test. With _invert
			// set, they therefore always keep the field value.
			if (!_bounds.Contains(point))
				return false;

			if (_cache.TryGetValue(point, out bool check))
				return check;

			check = IsInsideExpensive(point);
			// Instead of evicting entries, the cache is emptied once it reaches one million. The
			// point that triggers the clear is not stored.
			if (_cache.Count < 1000000)
				_cache.Add(point, check);
			else _cache.Clear();

			return check;
		}
	}
}
