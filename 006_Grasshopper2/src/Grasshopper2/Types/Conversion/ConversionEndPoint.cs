/*
 * Holds one type's place on the diagram circle: its sector angles, colour and slot, and the
 * geometry derived from the sector's middle angle. That geometry is a 24-unit icon square on the
 * boundary, an edge anchor 16 units inward, and a label line running outward from 16 units past
 * the boundary. Hit testing uses the icon and label, and hover plays a bouncing animation.
 */
using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon;

using Rhino.Geometry;

using System;

namespace Grasshopper2.Types.Conversion;

sealed class ConversionEndPoint
{
	public ConversionEndPoint(Type type, string name, IIcon icon, TypeSlot slot, Color colour, CircleF boundary, float angle0, float angle1)
	{
		Type = type;
		Name = name;
		Icon = icon;
		Slot = slot;
		Colour = colour;

		Angle0 = angle0;
		Angle1 = angle1;

		// The centre direction is taken from the origin. This assumes the boundary circle is
		// centred there, which is how the diagram creates it.
		var p = boundary.PointAt((angle0 + angle1) / 2);

		IconBounds = RectangleF.FromCenter(p, new SizeF(24, 24));

		var font = StandardFonts.Sans();
		float w = font.MeasureString(name).Width;

		var pt2 = p.To2d();
		var unitVec = pt2 - Point2d.Origin;
		unitVec.Unitize();

		var a1 = pt2 - unitVec * 16;
		var a2 = pt2 + unitVec * 16;
		// The label line starts 16 units outside the icon centre and is exactly as long as the
		// name's measured width. The text therefore runs radially outward.
		var a3 = pt2 + unitVec * (16 + w);

		Location = a1.ToPointF();

		Label = new LineF(a2.ToPointF(), a3.ToPointF());
	}

	public Type Type { get; }
	public IIcon Icon { get; }
	public string Name { get; }
	public TypeSlot Slot { get; }

	public Color Colour { get; }

	public float Angle0 { get; }
	public float Angle1 { get; }

	public LineF Label { get; }

	public PointF Location { get; }

	public bool Hit(PointF point)
	{
		// A point hits when it is inside the icon square or within 10 units of the label segment.
		return IconBounds.Contains(point) || Label.ClosestPoint(point, true).Distance(point) < 10;
	}

	public RectangleF IconBounds { get; }

	#region Animation

	Animated<float> _hover = Animators.Finished(0F, Duration.Normal, Motion.Bounce);

	public bool Hover { get => _hover.Value1 == 1F; set => _hover += value ? 1F : 0F; }
	public float HoverFactor(Context context) => context.Animate(_hover);

	#endregion Animation
}
