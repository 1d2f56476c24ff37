/*
 * Holds an immutable palette of seven shades, addressed by ShadeKind or chosen for a document
 * object from its activity, preview and selection. Every palette passes through the private
 * constructor's check for exactly seven non-null entries. That covers palettes built from shades,
 * edited through With, Fade or Interpolate, or read from storage. The two default factories derive
 * selected variants by moving an apex toward lime and overlay variants by adding a translucent
 * solid overlay.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper.UI.Skinning
{
	public sealed class Shades : IStorable
	{
		private readonly Shade[] _array;

		private const string IoPaletteKey = "palette";

		private static Shades CreateDefaultLit()
		{
			var overlayColour = OpenColor.Flat6.WithA(0.6f);
			var overlay = FillDescription.Solid(overlayColour);

			var normal = new Shade(OpenColor.Flat3);
			var disabled = new Shade(OpenColor.Flat5);
			var hidden = normal.WithOverlay(overlay);

			var normalSelected = new Shade(OpenColor.Flat3.MoveTo(OpenColor.Lime3, 0.8F));
			var disabledSelected = new Shade(OpenColor.Flat5.MoveTo(OpenColor.Lime5, 0.7F));
			var hiddenSelected = normalSelected.WithOverlay(overlay);

			return new Shades(
				normal,
				disabled,
				hidden,
				normalSelected,
				disabledSelected,
				hiddenSelected,
				new Shade(OpenColor.Pink8));
		}

		private static Shades CreateDefaultDim()
		{
			var overlayColour = OpenColor.Flat5.WithA(0.7F);
			var overlay = FillDescription.Solid(overlayColour);

			var hidden = new Shade(OpenColor.Flat6.MoveTo(OpenColor.Flat7, 0.5F));
			var disabled = new Shade(OpenColor.Flat6);
			var normal = hidden.WithOverlay(overlay);

			var hiddenSelected = new Shade(hidden.Apex.MoveTo(OpenColor.Lime9, 0.4F));
			var disabledSelected = new Shade(disabled.Apex.MoveTo(OpenColor.Lime9, 0.4F));
			var normalSelected = hiddenSelected.WithOverlay(overlay);

			return new Shades(
				hidden,
				disabled,
				normal,
				hiddenSelected,
				disabledSelected,
				normalSelected,
				new Shade(OpenColor.Pink6));
		}

		/// <summary>
		/// Parameters fill slots 0 to 6 in the order listed, and the ShadeKind indexer relies on
		/// that order.
		/// </summary>
		public Shades(Shade normal, Shade hidden, Shade disabled, Shade normalSelected, Shade hiddenSelected, Shade disabledSelected, Shade tentative)
			: this(new Shade[] { normal, hidden, disabled, normalSelected, hiddenSelected, disabledSelected, tentative })
		{
		}
		private Shades(Shade[] array)
		{
			this._array = array ?? throw new ArgumentNullException(nameof(array));

			if (this._array.Length != 7)
				throw new ArgumentException("Shade array must contain seven elements.");

			for (int i = 0; i < this._array.Length; i++)
				if (this._array[i] == null)
					throw new ArgumentException("Shade array may not contain null elements.");
		}

		/// <summary>
		/// Both factories use only Shade and colour helpers, never these static fields, so their
		/// initialisation order doesn't matter.
		/// </summary>
		public static readonly Shades DefaultLit = CreateDefaultLit();

		public static readonly Shades DefaultDim = CreateDefaultDim();

		public Shade this[ShadeKind kind]
		{ get { return this._array[(int)kind]; } }

		public Shade this[IDocumentObject documentObject]
		{ get { return this[documentObject, documentObject.Selected]; } }

		public Shade this[IDocumentObject documentObject, bool selected]
		{
			get
			{
				if (documentObject == null) throw new ArgumentNullException(nameof(documentObject));
				// Activity and preview come from the founding object. The one-argument indexer
				// instead reads selection from the object it was given.
				documentObject = documentObject.FoundingObject;

				// Dormant takes precedence over preview, so a dormant object gets a disabled shade
				// even when visible. Otherwise a visible object maps to normal and any other
				// preview to hidden.
				if (documentObject.Activity == ObjectActivity.Dormant)
					return selected ? this[ShadeKind.DisabledSelected] : this[ShadeKind.Disabled];
				if (documentObject.Preview == ObjectPreview.Visible)
					return selected ? this[ShadeKind.NormalSelected] : this[ShadeKind.Normal];
				return selected ? this[ShadeKind.HiddenSelected] : this[ShadeKind.Hidden];
			}
		}

		public Shades With(ShadeKind kind, Shade shade)
		{
			int index = (int)kind;
			// Returns the same instance when the slot already holds that shade by ==.
			if (this._array[index] == shade) return this;

			var array = this._array.Duplicate();
			array[index] = shade;
			return new Shades(array);
		}

		public Shades Fade(float factor)
		{
			if (factor.Equals(1F)) return this;
			var array = new Shade[this._array.Length];
			for (int i = 0; i < this._array.Length; i++)
				array[i] = this._array[i].Fade(factor);
			return new Shades(array);
		}

		public Shades Interpolate(Shades other, float factor)
		{
			// Exactly 0 and 1 return the existing palettes. In between, each slot blends with the
			// same slot of other.
			if (factor.Equals(0)) return this;
			if (factor.Equals(1)) return other;

			var array = new Shade[this._array.Length];
			for (int i = 0; i < array.Length; i++)
				array[i] = this._array[i].Interpolate(other._array[i], factor);
			return new Shades(array);
		}

		public void Store(IWriter writer)
		{
			// The reading constructor reuses this key and the private constructor's checks, so a
			// stored palette must hold seven non-null shades to load.
			writer.StorableArray(IoPaletteKey, this._array);
		}

		public Shades(IReader reader)
			: this(reader.StorableArray<Shade>(IoPaletteKey))
		{
		}
	}
}
