/*
 * Lays out and decorates a component whose inputs and outputs are held in modular lists. Each
 * override first asks GetModularLists for both lists and falls back to the base behaviour until
 * both are available. Visible parameters are laid out through the base helpers using only the
 * visible counts, while hidden ones collapse to a zero-size rectangle at the pivot. Drawing adds a
 * thin category-colour strip inside each visible parameter, plus a notch wherever the category
 * changes between neighbouring visible parameters.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Doc.Attributes
{
	sealed class ModularComponentAttributes : ComponentAttributes
	{
		private ModularList _modularInputs;
		private ModularList _modularOutputs;
		/// <summary>
		/// Sets the notch geometry and also shifts the output colour strip inward from the right
		/// edge.
		/// </summary>
		const int NotchRadius = 4;

		public ModularComponentAttributes(ModularComponent component) : base(component) { }

		/// <summary>
		/// Prefers the cached lists and otherwise reads them from the owner. It caches and returns
		/// true only when both are non-null, so a component whose lists are not ready yet is
		/// queried again on the next call.
		/// </summary>
		private bool GetModularLists(out ModularList input, out ModularList output)
		{
			input = _modularInputs ?? ((ModularComponent)Owner).ModularInputs;
			output = _modularOutputs ?? ((ModularComponent)Owner).ModularOutputs;

			if (input is not null && output is not null)
			{
				_modularInputs = input;
				_modularOutputs = output;
				return true;
			}
			return false;
		}

		protected override void LayoutCentralBox(Font font)
		{
			if (GetModularLists(out var inputs, out var outputs))
				LayoutCentralBox(font, inputs.VisibleCount, outputs.VisibleCount);
			else
				base.LayoutCentralBox(font);
		}

		protected override void LayoutInputParameters(Font font)
		{
			if (GetModularLists(out var inputs, out var _))
			{
				LayoutInputParameters(font, inputs.VisibleParameters, inputs.VisibleCount);

				// Hidden inputs get an empty rectangle at the pivot, so they take up no area and
				// do not keep an earlier position.
				foreach (var hidden in inputs.HiddenParameters)
					if (hidden.Attributes is InputParameterAttributes inputAttributes)
						inputAttributes.AssignBounds(new RectangleF(Pivot, SizeF.Empty));
			}
			else
				base.LayoutInputParameters(font);
		}

		protected override void LayoutOutputParameters(Font font)
		{
			if (GetModularLists(out var _, out var outputs))
			{
				LayoutOutputParameters(font, outputs.VisibleParameters, outputs.VisibleCount);

				foreach (var hidden in outputs.HiddenParameters)
					if (hidden.Attributes is OutputParameterAttributes outputAttributes)
						outputAttributes.AssignBounds(new RectangleF(Pivot, SizeF.Empty));
			}
			else
				base.LayoutOutputParameters(font);
		}

		protected override void DrawForeground(Context context, Skin skin, Capsule capsule, Shade shade)
		{
			if (GetModularLists(out var inputs, out var outputs))
			{
				// Strips are painted before the base foreground, so anything the base draws lands
				// on top of them.
				ColourInputCategories(context, capsule, inputs);

				ColourOutputCategories(context, capsule, outputs);
			}

			base.DrawForeground(context, skin, capsule, shade);
		}

		protected override void DrawForegroundDecorations(Context context, Skin skin, Capsule capsule, Shade shade)
		{
			// Separators appear only once both lists are available; nothing else is drawn here.
			if (GetModularLists(out var inputs, out var outputs))
			{
				DrawInputSeparators(context, shade, inputs);

				DrawOutputSeparators(context, shade, outputs);
			}
		}

		void ColourInputCategories(Context context, Capsule capsule, ModularList input)
		{
			// Returns before any clip is set, so there is nothing to reset.
			if (Owner.Parameters.InputCount == 0)
				return;

			// Clipping to the slab outline trims the strips to the component's shape; the clip is
			// reset once the loop ends.
			using var path = capsule.Slab.ApexPath;
			context.Graphics.SetClip(path);

			foreach (var param in input.VisibleParameters)
			{
				if (ModularList.ResolveColour(param, out var colour))
				{
					var innerBounds = param.Attributes.Bounds;
					// Keeps the parameter's left edge and height, leaving a 3-unit strip along the
					// inside of the input side.
					innerBounds.Width = 3f;
					context.Graphics.FillRectangle(colour, innerBounds);
				}
			}

			context.Graphics.ResetClip();
		}

		void ColourOutputCategories(Context context, Capsule capsule, ModularList output)
		{
			if (Owner.Parameters.OutputCount == 0)
				return;

			using var path = capsule.Slab.ApexPath;
			context.Graphics.SetClip(path);

			foreach (var param in output.VisibleParameters)
			{
				if (ModularList.ResolveColour(param, out var colour))
				{
					var innerBounds = param.Attributes.Bounds;
					// Example: Right = 100 gives X = 97, so the 3-unit strip covers 97 to 100
					// along the output side.
					innerBounds.X = innerBounds.Right - NotchRadius + 1;
					innerBounds.Width = 3f;
					context.Graphics.FillRectangle(colour, innerBounds);
				}
			}

			context.Graphics.ResetClip();
		}

		void DrawInputSeparators(Context context, Shade shade, ModularList input)
		{
			// A category boundary needs at least two visible parameters.
			if (input.VisibleCount <= 1)
				return;

			// Seeding with the first parameter's category means it never gets a notch. Each later
			// parameter whose category differs, by ordinal comparison, from the previous one gets
			// a notch at its top edge.
			ModularList.ResolveCategory(input.VisibleParameters.First(), out var currentCategory);

			foreach (var param in input.VisibleParameters)
			{
				ModularList.ResolveCategory(param, out var category);
				if (!string.Equals(currentCategory, category, StringComparison.Ordinal))
				{
					currentCategory = category;

					var bounds = param.Attributes.Bounds;
					// Example: Left = 10 and Top = 50 give r = 10.49, x = 14.49, t = 49, m = 51, l
					// = 45 and b = 55. The arcs run from (10.49,45) to (14.49,49), down to
					// (14.49,51) and back to (10.49,55), forming a bump that points into the body.
					float r = bounds.Left + 0.49f;
					float x = r + NotchRadius;
					float t = bounds.Top - 1;
					float m = t + 2;
					float l = t - NotchRadius;
					float b = m + NotchRadius;

					using (var path = new GraphicsPath())
					{
						path.AddArc(new PointF(r, l), new PointF(x, t), new SizeF(0, 1));
						path.AddArc(new PointF(x, t), new PointF(x, m), new SizeF(1, 0));
						path.AddArc(new PointF(x, m), new PointF(r, b), new SizeF(-1, 0));
						context.Graphics.FillPath(shade.Edge, path);
					}
				}
			}
		}

		void DrawOutputSeparators(Context context, Shade shade, ModularList output)
		{
			if (output.VisibleCount <= 1)
				return;

			ModularList.ResolveCategory(output.VisibleParameters.First(), out var currentCategory);

			foreach (var param in output.VisibleParameters)
			{
				ModularList.ResolveCategory(param, out var category);
				if (!string.Equals(currentCategory, category, StringComparison.Ordinal))
				{
					currentCategory = category;

					var bounds = param.Attributes.Bounds;
					// Mirror of the input notch: it is anchored on the right edge, and x lies
					// NotchRadius to the left, so the bump points inward from the output side.
					float r = bounds.Right - 0.49f;
					float x = r - NotchRadius;
					float t = bounds.Top - 1;
					float m = t + 2;
					float l = t - NotchRadius;
					float b = m + NotchRadius;

					using (var path = new GraphicsPath())
					{
						path.AddArc(new PointF(r, l), new PointF(x, t), new SizeF(0, 1));
						path.AddArc(new PointF(x, t), new PointF(x, m), new SizeF(-1, 0));
						path.AddArc(new PointF(x, m), new PointF(r, b), new SizeF(1, 0));
						context.Graphics.FillPath(shade.Edge, path);
					}
				}
			}
		}
	}
}
