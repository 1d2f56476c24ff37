/*
 * Holds an immutable set of three grip skins and derives new sets from it rather than changing it.
 * Every set goes through the private array constructor, which checks for exactly three non-null
 * entries. This applies whether the set comes from the triple constructor, With, Fade, Interpolate
 * or a stored palette.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper.UI.Skinning
{
	public sealed class GripsSkin : IStorable
	{
		/// <summary>
		/// Slots follow the triple constructor's order: normal, disabled, tentative. Each caller of
		/// the private constructor passes a freshly built array, which is why that constructor can
		/// skip copying.
		/// </summary>
		private readonly GripSkin[] _array;

		private const string IoPaletteKey = "palette";

		/// <summary>
		/// Constructor for triple.
		/// </summary>
		/// <param name="normal">The normal grip skin.</param>
		/// <param name="disabled">The disabled grip skin.</param>
		/// <param name="tentative">The tentative grip skin.</param>
		public GripsSkin(GripSkin normal, GripSkin disabled, GripSkin tentative)
			: this(new GripSkin[] { normal, disabled, tentative })
		{
		}

		/// <summary>
		/// Principal constructor.
		/// <para>Warning: the array will not be duplicated for performance reasons.</para>
		/// </summary>
		private GripsSkin(GripSkin[] array)
		{
			this._array = array ?? throw new ArgumentNullException(nameof(array));

			if (this._array.Length != 3)
				throw new ArgumentException("Grip array must contain three elements.");

			for (int i = 0; i < this._array.Length; i++)
				if (this._array[i] == null)
					throw new ArgumentException("Grip array may not contain null elements.");
		}

		public static readonly GripsSkin DefaultLit = new GripsSkin(
			new GripSkin(OpenColor.Flat0, OpenColor.Flat9, 3, 2),
			new GripSkin(OpenColor.Flat3, OpenColor.Flat6, 3, 2),
			new GripSkin(OpenColor.Blue3, OpenColor.Blue8, 2, 2));
		
		public static readonly GripsSkin DefaultDim = new GripsSkin(
			new GripSkin(OpenColor.Flat7, OpenColor.Flat5, 3, 2),
			new GripSkin(OpenColor.Flat6, OpenColor.Flat5, 3, 2),
			new GripSkin(OpenColor.Blue7, OpenColor.Blue3, 2, 2));
		
		/// <summary>
		/// Casts kind straight to an index, so GripKind values must match the slot order. A value
		/// outside 0 to 2 throws IndexOutOfRangeException.
		/// </summary>
		public GripSkin this[GripKind kind]
		{ get { return this._array[(int)kind]; } }

		public GripsSkin With(GripKind kind, GripSkin gripSkin)
		{
			int index = (int)kind;
			// Returns the same instance when the slot already holds that skin by ==, so an edit
			// that changes nothing allocates nothing.
			if (this._array[index] == gripSkin) return this;

			var array = this._array.Duplicate();
			array[index] = gripSkin;
			return new GripsSkin(array);
		}

		public GripsSkin Fade(float factor)
		{
			if (factor.Equals(1f)) return this;
			var array = new GripSkin[this._array.Length];
			for (int i = 0; i < this._array.Length; i++)
				array[i] = this._array[i].Fade(factor);
			return new GripsSkin(array);
		}

		public GripsSkin Interpolate(GripsSkin other, float factor)
		{
			// Exactly 0 returns this and exactly 1 returns other. Any other factor blends slot by
			// slot, normal with other's normal and so on.
			if (factor.Equals(0)) return this;
			if (factor.Equals(1)) return other;

			var array = new GripSkin[this._array.Length];
			for (int i = 0; i < array.Length; i++)
				array[i] = this._array[i].Interpolate(other._array[i], factor);
			return new GripsSkin(array);
		}

		public void Store(IWriter writer)
		{
			// The reading constructor uses the same key and the same checks, so a stored palette
			// without exactly three non-null entries fails to load.
			writer.StorableArray(IoPaletteKey, this._array);
		}

		public GripsSkin(IReader reader)
			: this(reader.StorableArray<GripSkin>(IoPaletteKey))
		{
		}
	}
}
