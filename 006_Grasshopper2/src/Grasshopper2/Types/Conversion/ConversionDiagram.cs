/*
 * Lays out every type that appears in a conversion table as an end point on a circle, and every
 * conversion as a curved edge between two of them. Create gathers the distinct types, works out a
 * slot, name and icon for each, sorts them by slot and then by label width, and builds end points
 * and edges from that order. At run time the SelectedA and SelectedB end points, together with the
 * hover flags set by Hover, decide what Select picks and NearestConnection finds. They also decide
 * which edges and labels Draw highlights. Draw paints background, edges and end points in that
 * order.
 */
using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Random;
using Grasshopper2.UI.Icon;

using static Grasshopper2.Prose;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Grasshopper2.Types.Conversion;

sealed class ConversionDiagram
{
	#region Resolvers

	/// <summary>
	/// Fixed per-type order is type, slot, name, icon. All four arrays are permuted by the same
	/// sort map so index i keeps describing one type.
	/// </summary>
	public static ConversionDiagram Create(IReadOnlyDictionary<(Type A, Type B), ConversionAction> conversions)
	{
		var types = AllTypes(conversions.Keys);
		var slots = types.Convert(ResolveSlot);
		var names = types.Convert(ResolveName);
		var icons = types.Convert(ResolveIcon);

		var map = SortMap(slots, names);
		types = map.Apply(types);
		slots = map.Apply(slots);
		names = map.Apply(names);
		icons = map.Apply(icons);

		// Each type gets about 30 units of circumference, and the radius follows from that. For
		// example, 12 types give 360, and 360 / 2π gives a radius of 57.
		int n = types.Length * 30;

		var boundary = new CircleF(PointF.Empty, (int)(n / (2 * Math.PI)));

		var endPoints = CreateEndPoints(types, names, icons, slots, boundary);
		var connections = CreateConnections(conversions.Values, endPoints);

		return new ConversionDiagram(boundary, endPoints, connections);
	}

	private static Type[] AllTypes(IEnumerable<(Type A, Type B)> typePairs)
	{
		var hs = new HashSet<Type>();

		foreach (var (a, b) in typePairs)
		{
			hs.Add(a);
			hs.Add(b);
		}

		return hs.ToArray();
	}

	internal static TypeSlot ResolveSlot(Type type)
	{
		if (type == typeof(bool)) { return TypeSlot.Primary; }
		if (type == typeof(Guid)) { return TypeSlot.Primary; }
		if (type == typeof(int)) { return TypeSlot.Primary; }
		if (type == typeof(double)) { return TypeSlot.Primary; }
		if (type == typeof(Angle)) { return TypeSlot.Primary; }
		if (type == typeof(Complex)) { return TypeSlot.Primary; }
		if (type == typeof(BigInteger)) { return TypeSlot.Primary; }
		if (type == typeof(string)) { return TypeSlot.Primary; }
		if (type == typeof(Rhino.Geometry.Interval)) { return TypeSlot.Primary; }

		if (type == typeof(Color)) { return TypeSlot.Secondary; }
		if (type == typeof(Colour.Colour)) { return TypeSlot.Secondary; }
		if (type == typeof(Gradient)) { return TypeSlot.Secondary; }
		if (type == typeof(Field)) { return TypeSlot.Secondary; }
		if (type == typeof(Function)) { return TypeSlot.Secondary; }
		if (type == typeof(DateTime)) { return TypeSlot.Secondary; }
		if (type == typeof(TimeSpan)) { return TypeSlot.Secondary; }
		if (type == typeof(RandomEngine)) { return TypeSlot.Secondary; }
		if (type == typeof(DiscreteDistribution)) { return TypeSlot.Secondary; }
		if (type == typeof(ContinuousDistribution)) { return TypeSlot.Secondary; }

		var assi = TypeAssistantServer.FindByType(type);

		if (assi == null)
		{
			return TypeSlot.NonStandard;
		}

		if (TypeAssistantServer.FindCurveAssistantByType(type) != null) { return TypeSlot.Curves; }
		if (TypeAssistantServer.FindSurfaceAssistantByType(type) != null) { return TypeSlot.Surfaces; }

		if (type == typeof(Rhino.Geometry.Mesh)) { return TypeSlot.Surfaces; }
		if (type == typeof(Rhino.Geometry.MeshFace)) { return TypeSlot.Surfaces; }

		if (assi.ZupportsTransform) { return TypeSlot.Geometry; }
		if (assi.ZupportsBoundingBox) { return TypeSlot.Geometry; }

		return TypeSlot.Exotic;
	}

	internal static string ResolveName(Type type)
	{
		return TypeAssistantServer.FindByType(type)?.Name ??
			Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper);
	}

	/// <summary>
	/// The sort key for each type is 10000 times its slot number plus ten times its label width. So
	/// slot decides the order first, and within a slot narrower labels come first, as long as a
	/// label stays under 1000 units wide. For example, slot 2 with width 45.3 gives 20453.
	/// </summary>
	private static Maths.IndexMap SortMap(TypeSlot[] categories, string[] names)
	{
		var font = StandardFonts.Sans();

		var values = new int[categories.Length];

		for (int i = 0; i < categories.Length; i++)
		{
			values[i] = 10000 * (int)categories[i] + (int)(10 * font.MeasureString(names[i]).Width);
		}

		values.SortMap(out var map);
		return map;
	}

	internal static IIcon ResolveIcon(Type type)
	{
		return TypeAssistantServer.FindByType(type)?.Icon ?? StandardIcons.Parameters.Unknown;
	}

	private static ConversionEndPoint[] CreateEndPoints(Type[] types, string[] names, IIcon[] icons, TypeSlot[] categories, CircleF boundary)
	{
		// The circle is divided into one sector per type plus one empty sector after each slot
		// group, including the gap that wraps from the last group back to the first. For example,
		// slots P,P,S,S,S give 5 + 1 + 1 = 7 sectors of about 51.4° each.
		int n = types.Length + 1;
		for (int i = 1; i < categories.Length; i++)
		{
			if (categories[i] != categories[i - 1])
			{
				n += 1;
			}
		}

		float a = 360F / n;

		int l = -1;
		int t = -1;

		var eps = new ConversionEndPoint[types.Length];
		for (int i = 0; i < types.Length; i++)
		{
			// l is the sector index and t is the position within the current slot. On a slot
			// change l skips one sector to leave a gap, and t restarts at 0. For P,P,S,S,S the
			// types land in sectors 0, 1, 3, 4, 5, so sectors 2 and 6 stay empty.
			t += 1;
			l += 1;

			if (i > 0)
			{
				if (categories[i] != categories[i - 1])
				{
					t = 0;
					l++;
				}
			}

			// Each end point spans half a sector on either side of its centre angle.
			float ang = 360F * l / n;

			var colour = ResolveColour(categories[i], t);

			eps[i] = new ConversionEndPoint(types[i], names[i], icons[i], categories[i], colour, boundary, ang - a / 2, ang + a / 2);
		}

		return eps;
	}

	/// <summary>
	/// Each action either becomes the reverse half of an edge that already runs the other way, or
	/// starts a new edge. Null actions, and actions whose source or target type has no end point,
	/// are dropped. Existing edges are searched linearly.
	/// </summary>
	private static ConversionConnection[] CreateConnections(IEnumerable<ConversionAction> actions, ConversionEndPoint[] endPoints)
	{
		var conns = new List<ConversionConnection>();

		foreach (var action in actions)
		{
			if (action == null) { continue; }

			bool applied = false;

			// Matches only an edge whose source and target are this action's target and source, so
			// a reversed pair shares one curve.
			foreach (var existingConn in conns)
			{
				if (existingConn.Target.Type != action.SourceType) { continue; }
				if (existingConn.Source.Type != action.TargetType) { continue; }

				existingConn.Backwards = action;
				applied = true;
				break;
			}

			if (!applied)
			{
				ConversionEndPoint? source = null, target = null;

				foreach (var ep in endPoints) { if (action.SourceType == ep.Type) { source = ep; break; } }
				foreach (var ep in endPoints) { if (action.TargetType == ep.Type) { target = ep; break; } }

				if (source != null && target != null)
				{
					conns.Add(new ConversionConnection(source, target, action));
				}
			}
		}

		return conns.ToArray();
	}

	private static Color ResolveColour(TypeSlot category, int index)
	{
		// The position within the slot is turned into a shade by Maths.Ping, so neighbouring types
		// in a group differ in shade. The slot picks the colour family. Any other slot gets a
		// fixed red.
		index = Maths.Ping(9 - index, 5, 9);

		switch (category)
		{
			case TypeSlot.Primary: return OpenColor.Create(OpenColor.Family.Lime, index);
			case TypeSlot.Geometry: return OpenColor.Create(OpenColor.Family.Teal, index);
			case TypeSlot.Curves: return OpenColor.Create(OpenColor.Family.Blue, index);
			case TypeSlot.Surfaces: return OpenColor.Create(OpenColor.Family.Cyan, index);
			case TypeSlot.Secondary: return OpenColor.Create(OpenColor.Family.Yellow, index);
			case TypeSlot.Exotic: return OpenColor.Create(OpenColor.Family.Orange, index);

			case TypeSlot.NonStandard: return OpenColor.Create(OpenColor.Family.Pink, index);

			default: return OpenColor.Red8;
		}
	}

	#endregion Resolvers

	public ConversionDiagram(CircleF boundary, ConversionEndPoint[] endPoints, ConversionConnection[] connections)
	{
		Boundary = boundary;
		EndPoints = endPoints;
		Connections = connections;
	}

	private readonly IIcon _iconA = AbstractIcon.FromName("ConversionGraphPrimary");
	private readonly IIcon _iconB = AbstractIcon.FromName("ConversionGraphSecondary");

	public CircleF Boundary { get; }

	public ConversionEndPoint[] EndPoints { get; }
	public ConversionConnection[] Connections { get; }

	public ConversionEndPoint? SelectedA { get; set; }
	public ConversionEndPoint? SelectedB { get; set; }

	/// <summary>
	/// Selection tests. A connection counts as leaving A when its source is A, or, if it is
	/// two-way, when its target is A. SelB mirrors this for arriving at B.
	/// </summary>
	private bool SelA(ConversionEndPoint point) { return point == SelectedA; }
	private bool SelA(ConversionConnection connection)
	{
		if (SelA(connection.Source)) { return true; }
		if (connection.Backwards != null && SelA(connection.Target)) { return true; }
		return false;
	}

	private bool SelB(ConversionEndPoint point) { return point == SelectedB; }
	private bool SelB(ConversionConnection connection)
	{
		if (SelB(connection.Target)) { return true; }
		if (connection.Backwards != null && SelB(connection.Source)) { return true; }
		return false;
	}

	private bool SelAB(ConversionEndPoint point) { return SelA(point) || SelB(point); }
	private bool SelAB(ConversionConnection connection) { return SelA(connection) || SelB(connection); }

	public void UnhoverAll()
	{
		foreach (var conn in Connections) { conn.Hover = false; }
		foreach (var p in EndPoints) { p.Hover = false; }
	}

	/// <summary>
	/// Sets the hover flag on the single nearest edge and the single hit end point, and clears it
	/// on all the others. Returns true only if some flag changed, which tells the caller whether a
	/// redraw is needed.
	/// </summary>
	public bool Hover(PointF point)
	{
		bool changed = false;

		var p2 = NearestConnection(point);
		foreach (var conn in Connections)
		{
			bool h = conn == p2;

			if (h != conn.Hover)
			{
				conn.Hover = h;
				changed = true;
			}
		}

		var p3 = CoincidentEndPoint(point);
		foreach (var p in EndPoints)
		{
			bool h = p == p3;

			if (p.Hover != h)
			{
				p.Hover = h;
				changed = true;
			}
		}

		return changed;
	}

	/// <summary>
	/// A click on an end point sets A or B according to the keyboard-implied mode. A click on an
	/// edge selects its source as A and its target as B. A click on empty space clears both.
	/// </summary>
	public void Select(PointF point)
	{
		var p1 = CoincidentEndPoint(point);

		if (p1 is null)
		{
			var p2 = NearestConnection(point);

			if (p2 == null)
			{
				SelectedA = null;
				SelectedB = null;
				return;
			}

			SelectedA = p2.Source;
			SelectedB = p2.Target;
		}
		else
		{
			switch (KeyboardExtensionMethods.ImpliedSelectionMode())
			{
				case SelectionMode.Promote:
				{
					SelectedA = p1;
					// A and B never stay on the same end point. Setting one to the other's value
					// clears the other.
					if (SelectedA == SelectedB) { SelectedB = null; }
					break;
				}

				default:
				{
					SelectedB = p1;
					if (SelectedA == SelectedB) { SelectedA = null; }
					break;
				}
			}
		}
	}

	/// <summary>
	/// Search radius is 3 units. Once something is selected, only edges touching the selection are
	/// candidates. With no selection, every edge is considered.
	/// </summary>
	public ConversionConnection? NearestConnection(PointF point)
	{
		int index = -1;
		float dist = 3;

		// With both ends selected, only the first edge that links A to B is measured. It is
		// returned if it lies within 3 units, and otherwise nothing is returned.
		if (SelectedA != null && SelectedB != null)
		{
			for (int i = 0; i < Connections.Length; i++)
			{
				if (!SelA(Connections[i]) || !SelB(Connections[i])) { continue; }
				var d = Connections[i].Path.Distance(point);
				if (d > dist) { break; }
				index = i;
				break;
			}
		}
		else if (SelectedA != null)
		{
			for (int i = 0; i < Connections.Length; i++)
			{
				if (!SelA(Connections[i])) { continue; }
				var d = Connections[i].Path.Distance(point);
				if (d < dist)
				{
					dist = d;
					index = i;
				}
			}
		}
		else if (SelectedB != null)
		{
			for (int i = 0; i < Connections.Length; i++)
			{
				if (!SelB(Connections[i])) { continue; }
				var d = Connections[i].Path.Distance(point);
				if (d < dist)
				{
					dist = d;
					index = i;
				}
			}
		}
		else
		{
			for (int i = 0; i < Connections.Length; i++)
			{
				var d = Connections[i].Path.Distance(point);
				if (d <= 3 && d < dist)
				{
					dist = d;
					index = i;
				}
			}
		}

		return index < 0 ? null : Connections[index];
	}

	/// <summary>
	/// End points are tested in array order, so the first hit wins where icons or labels overlap.
	/// </summary>
	public ConversionEndPoint? CoincidentEndPoint(PointF point)
	{
		foreach (var endPoint in EndPoints)
		{
			if (endPoint.Hit(point)) { return endPoint; }
		}

		return null;
	}

	/// <summary>
	/// Edges are painted before end points, so icons and labels sit on top of the curves.
	/// </summary>
	public void Draw(Context context, RectangleF frame)
	{
		DrawBackground(context, frame);
		DrawConnections(context, frame);
		DrawEndPoints(context, frame);
	}

	private void DrawBackground(Context context, RectangleF frame)
	{
		using var brush = new RadialGradientBrush(
			OsColours.WindowBackground, OsColours.WindowBackground.Darken(0.2F),
			PointF.Empty, PointF.Empty, new SizeF(Boundary.Radius * 4, Boundary.Radius * 4));
		context.Graphics.FillRectangle(brush, frame.AdjustSides(5));
	}

	private void DrawConnections(Context context, RectangleF frame)
	{
		// s counts the selected end points. With one, every edge touching it is highlighted. With
		// two, only edges linking A and B are highlighted.
		int s = 0;
		if (SelectedA != null) { s += 1; }
		if (SelectedB != null) { s += 1; }

		foreach (var conn in Connections)
		{
			if (!frame.Intersects(conn.Path.Bounds)) { continue; }

			float hh = conn.HoverFactor(context);
			float hc = Maths.Max(hh, conn.Source.HoverFactor(context), conn.Target.HoverFactor(context));

			bool hl = false;
			if (s == 1) { hl = SelA(conn) || SelB(conn); }
			else if (s == 2) { hl = SelA(conn) && SelB(conn); }

			// Width is 1, or 3 when highlighted, plus up to 2 while hovered. It is multiplied by
			// ZoomInverse so the on-screen thickness stays the same at any zoom.
			float pw = hl ? 3 : 1;
			pw += 2 * hh;
			pw *= context.ZoomInverse;

			var ca = conn.Source.Colour;
			var cb = conn.Target.Colour;

			// Opacity is 1 when highlighted and 0.1 otherwise, raised by the strongest hover among
			// the edge and its two end points, and clipped to 0.1–1. For example, an unhighlighted
			// edge at hover 0.5 gets alpha 0.6 and is desaturated by 0.4.
			float al = hl ? 1.0F : 0.1F;
			al += hc;
			al = al.Clip(0.1f, 1);

			var ca2 = ca.Desaturate(1 - al).WithA(al);
			var cb2 = cb.Desaturate(1 - al).WithA(al);

			using var br = new LinearGradientBrush(ca2, cb2, conn.Source.Location, conn.Target.Location);
			using var pn = new Pen(br, pw);
			context.Graphics.DrawBezier(pn, conn.Path);
		}
	}

	private void DrawEndPoints(Context context, RectangleF frame)
	{
		// Arcs run 16 units inside the boundary, which is the radius where each end point's
		// Location sits.
		var circle = new CircleF(Boundary.Centre, Boundary.Radius - 16);
		var labelFont = StandardFonts.Sans();

		for (int i = 0; i < EndPoints.Length; i++)
		{
			var endPoint = EndPoints[i];

			float t0 = endPoint.Angle0;
			float t1 = endPoint.Angle1;
			var arc = new ArcF(circle, t0, t1 - t0);

			using (var pen = new Pen(endPoint.Colour, 8))
			{
				// A start dot is drawn only for the first end point of a slot group, and every end
				// point draws its end dot. Because of this, dots are not doubled where two arcs in
				// the same group meet.
				if (i == 0 || endPoint.Slot != EndPoints[i - 1].Slot)
				{
					context.Graphics.FillCircle(endPoint.Colour, new CircleF(arc.PointAt(arc.Start), 4));
				}
				context.Graphics.FillCircle(endPoint.Colour, new CircleF(arc.PointAt(arc.Start + arc.Sweep), 4));

				pen.LineCap = PenLineCap.Round;
				context.Graphics.DrawArc(pen, arc);

				IIcon? icon = null;
				if (SelectedA == endPoint) { icon = _iconA; }
				else if (SelectedB == endPoint) { icon = _iconB; }

				if (icon != null)
				{
					var p = endPoint.Location;
					// The selection badge moves 6 units further towards the centre along the
					// radial direction of the end point.
					var q = new SizeF(p.X, p.Y).Unitize();
					p -= 6 * q;
					var cir = new CircleF(p, 8);
					context.Graphics.FillCircle(endPoint.Colour, cir);
					var c = new IconContext(context, cir.Bounds, endPoint.Colour);
					icon.Draw(c);
				}
			}

			float hh = endPoint.HoverFactor(context);
			var b = endPoint.IconBounds;
			var l = endPoint.Label;
			var f = labelFont;

			// Hover scales the icon, label line and font around the icon centre by up to 20%. For
			// example, full hover turns a 24-unit icon into a 28.8-unit one.
			if (hh > 0)
			{
				var cen = b.Center;
				float scale = 1 + 0.2F * hh;
				b = RectangleF.FromCenter(cen, new SizeF(scale * b.Width, scale * b.Height));
				l = new LineF(cen + scale * (l.Start - cen), cen + scale * (l.End - cen));
				f = f.Resize(f.Size * scale);
			}

			if (frame.Intersects(b))
			{
				var iconContext = new IconContext(context, b, context.BackColour);
				endPoint.Icon.Draw(iconContext);
			}

			if (frame.Intersects(l.Bounds))
			{
				using var _ = context.Graphics.SaveTransformState();

				// A label running leftwards is reversed and then rotated by its own angle, so text
				// on the left half of the circle is not drawn upside down.
				if (l.Start.X > l.End.X)
				{
					l = new(l.End, l.Start);
				}

				double angle = Math.Atan2(l.TangentY, l.TangentX);
				angle *= 180 / Math.PI;
				context.Graphics.TranslateTransform(l.Start);
				context.Graphics.RotateTransform((float)angle);

				var colour = endPoint.Colour;
				// Selected labels get a rounded plate in the end point's colour, with the text
				// drawn in a contrasting shade of that colour.
				if (SelAB(endPoint))
				{
					var temp = colour;
					colour = colour.Contrast(0.8F);

					var sz = f.MeasureString(endPoint.Name);
					using var path = new RectangleF(0, -sz.Height / 2, sz.Width, sz.Height).AdjustSides(2).ToRoundedRectangle(2);
					context.Graphics.FillPath(temp, path);
				}

				context.Graphics.DrawAnchoredText(f, colour, endPoint.Name, TextAnchor.CentreLeft, PointF.Empty);
			}
		}
	}
}
