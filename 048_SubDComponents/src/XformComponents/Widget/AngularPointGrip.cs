/*
 * A point grip that slides along an arc supplied by an AngularWidgetComponent for one index and
 * reads and writes that index's angle through the component. The stored value is an angle in
 * radians, relative to the component's start angle and clamped to its interval; the grip's point
 * is the arc evaluated at start angle plus that value. Dragging reverses the mapping: arc
 * parameter, minus the start angle, clamped, then snapped to the slider accuracy. Double-clicking
 * opens a text box that takes the angle in display units. Drawing caches the arc, tick and label
 * geometry per viewport and rebuilds it when that viewport's change counter moves; the angle
 * dimension is rebuilt on every draw.
 */
using Eto.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.UI;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace XformComponents.Widget
{
	/// <summary>
	/// The component owns the arc, interval, start angle, accuracy and display settings, and the
	/// grip asks it for them on every update. So the grip follows component changes without keeping
	/// its own copies.
	/// </summary>
	internal class AngularPointGrip : WidgetGripBase
	{
		/// <summary>
		/// Read on mouse enter, leave and press, when relocating the grip, and to seed the
		/// double-click text; drag and text entry write through the component instead.
		/// </summary>
		private readonly Func<double> m_get_parameter;
		private readonly Action<double> m_set_parameter;
		private AngularWidgetComponent m_component;
		/// <summary>
		/// Last ChangeCounter seen per viewport id; a different counter means the view moved and
		/// the cached parts for that view are stale.
		/// </summary>
		private readonly Dictionary<Guid, uint> viewChangeCounter = new Dictionary<Guid, uint>();
		/// <summary>
		/// Tick and label geometry per viewport id. Entries can be null when the arc was invalid or
		/// off screen at build time; OnDraw skips those.
		/// </summary>
		private readonly Dictionary<Guid, AngularWidgetParts> partsCache = new Dictionary<Guid, AngularWidgetParts>();
    
		/// <summary>
		/// True while the cursor is over the grip, so OnDraw paints arc, ticks, labels and
		/// dimension in the feedback colour.
		/// </summary>
		private bool m_isOverGrip = false;
		/// <summary>
		/// Holds the getter's value after mouse enter, leave or press, but the absolute arc
		/// parameter (start angle plus value) after a drag. The double-click text is built from it.
		/// </summary>
		private double m_dragValue = 0.0;
		/// <summary>
		/// Index into the component's per-grip settings; a negative value makes the update, drag
		/// and mouse-up handlers do nothing.
		/// </summary>
		private int m_currentIndex = -1;
		/// <summary>
		/// Empties both dictionaries, so the next OnDraw in each viewport rebuilds its parts.
		/// </summary>
		public override void ClearPartsCache()
		{
			partsCache.Clear();
			viewChangeCounter.Clear();
		}
		/// <summary>
		/// The base is created at the origin; the real position is set once the arc is known.
		/// </summary>
		public AngularPointGrip(AngularWidgetComponent component, int index, Func<double> getParameter, Action<double> setParameter, Color color)
			: base(Point3d.Origin, color)
		{
			m_component = component;
			m_currentIndex = index;
			m_get_parameter = getParameter;
			m_set_parameter = setParameter;

			// The grip is constrained to the arc first, so that the position set by
			// UpdateGripLocation lies on the constraint.
			Arc dragArc = m_component.GetDragArc(index);
			if (dragArc.IsValid)
			{
				Constrain(dragArc);
			}
			UpdateGripLocation();
		}

		/// <summary>
		/// Maps the stored value to a point on the arc. Example: interval [0, 1.571], getter 2.0,
		/// start angle 0.5: the value clamps to 1.571 and the grip goes to arc parameter 2.071.
		/// </summary>
		public override void UpdateGripLocation()
		{

			if (m_component == null)
				return;

			// A locked component leaves the grip where it is.
			if (m_currentIndex < 0 || m_component.Locked) return;

			Arc dragArc = m_component.GetDragArc(m_currentIndex);
			// An invalid arc parks the grip at the origin; an invalid interval below returns
			// instead and keeps the last location.
			if (!dragArc.IsValid)
			{
				GripLocation = Point3d.Origin;
				return;
			}
			Constrain(dragArc);

			double startAngle = m_component.GetStartAngle(m_currentIndex);

			Interval interval = m_component.GetInterval(m_currentIndex);
			if (!interval.IsValid)
				return;
			double parameterValue = m_get_parameter();
			// Values outside the interval never move the grip past the interval's ends.
			double clampedValue = Math.Max(interval.Min, Math.Min(interval.Max, parameterValue));
			double angularValue = (startAngle + clampedValue);
			GripLocation = dragArc.PointAt(angularValue);
		}

		/// <summary>
		/// Turns a drag position into a value by projecting onto the arc, clamping and snapping,
		/// stores it, and moves the grip to the snapped point rather than to the cursor.
		/// </summary>
		protected override void OnDrag(Point3d newLocation, MouseState mouseState)
		{
			if (m_component == null)
				return;

			if (m_currentIndex < 0 || m_component.Locked)
				return;

			// Without a valid arc the drag falls through to the base behaviour, unconstrained and
			// without setting a value.
			Arc dragArc = m_component.GetDragArc(m_currentIndex);
			if (!dragArc.IsValid)
			{
				base.OnDrag(newLocation, mouseState);
				return;
			}

			double startAngle = m_component.GetStartAngle(m_currentIndex);
			Interval interval = m_component.GetInterval(m_currentIndex);
			var accuracy = m_component.GetAccuracy(m_currentIndex);

			// ClosestParameter gives the absolute arc angle; subtracting the start angle yields
			// the same relative value that UpdateGripLocation adds back.
			double newAngleParam = dragArc.ClosestParameter(newLocation);
			double relativeAngle = newAngleParam - startAngle;

			double clampedValue = Math.Max(interval.Min, Math.Min(interval.Max, relativeAngle));

			// Apply accuracy snapping
			clampedValue = SnapToAccuracy(clampedValue, interval, accuracy, m_component);

			// The value is written before the grip moves, so the component already holds the
			// snapped angle when the base drag runs.
			m_component.SetParameter(m_currentIndex, clampedValue, true);

			m_dragValue = startAngle + clampedValue;
			Point3d snappedLocation = dragArc.PointAt(m_dragValue);

			GripLocation = snappedLocation;
			base.OnDrag(snappedLocation, mouseState);
		}
		/// <summary>
		/// Rounds a radian value to whole display units, then for Even and Odd moves to the nearest
		/// value of the required parity. The result stays inside the interval when the interval
		/// spans at least two units. Other accuracies return the value unchanged.
		/// </summary>
		private static double SnapToAccuracy(double value, Interval interval, GH_SliderAccuracy accuracy, AngularWidgetComponent owner)
		{
			switch (accuracy)
			{
				case GH_SliderAccuracy.Integer:
					return owner.ToRadians(Math.Round(owner.FromRadians(value)));

				// Example: 7.4 display units rounds to 7, which is odd; the value lies above 7, so
				// it becomes 8. With an interval minimum of 9, 8 is raised by two to 10.
				case GH_SliderAccuracy.Even:
					int evenVal = (int)Math.Round(owner.FromRadians(value));
					if ((evenVal & 1) != 0)
						evenVal += value > owner.ToRadians(evenVal) ? 1 : -1;

					double minEven = owner.FromRadians(interval.Min);
					double maxEven = owner.FromRadians(interval.Max);

					if (evenVal < minEven) evenVal += 2;
					if (evenVal > maxEven) evenVal -= 2;

					return owner.ToRadians(evenVal);

				// Example: 6.2 rounds to 6, which is even; the value is at or above 6, so it
				// becomes 7. Unlike the Even case, an exact tie goes upward.
				case GH_SliderAccuracy.Odd:
					int oddVal = (int)Math.Round(owner.FromRadians(value));
					if ((oddVal & 1) == 0)
						oddVal += value >= owner.ToRadians(oddVal) ? 1 : -1;

					double minOdd = owner.FromRadians(interval.Min);
					double maxOdd = owner.FromRadians(interval.Max);

					if (oddVal < minOdd) oddVal += 2;
					if (oddVal > maxOdd) oddVal -= 2;

					return owner.ToRadians(oddVal);

				default:
					return value;
			}
		}
		/// <summary>
		/// The cached drag value is refreshed from the getter on enter, leave and press, so a
		/// double-click after them starts from the stored angle.
		/// </summary>
		protected override void OnMouseEnter(MouseState mouse)
		{
			m_isOverGrip = true;
			m_dragValue = m_get_parameter();
			base.OnMouseEnter(mouse);
		}
		protected override void OnMouseLeave(MouseState mouse)
		{
			m_isOverGrip = false;
			m_dragValue = m_get_parameter();
			base.OnMouseLeave(mouse);
		}
		protected override void OnMouseDown(MouseState mouse)
		{
			m_dragValue = m_get_parameter();
			base.OnMouseDown(mouse);
		}
		/// <summary>
		/// Re-reads the stored value after the drag ends so the grip sits exactly at the point the
		/// component now reports.
		/// </summary>
		protected override void OnMouseUp(MouseState mouse)
		{
			if (m_currentIndex < 0 ||
			  m_component.Locked) return;

			UpdateGripLocation();
			base.OnMouseUp(mouse);
		}
		/// <summary>
		/// Opens an in-view text box at the grip, prefilled with the current angle in display
		/// units, with all text selected when shown. The value is applied in Tb_Closing.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseState mouse)
		{
			if (m_component == null)
				return;
			m_isOverGrip = false;
			var window = RhinoEtoApp.MainWindowForDocument(mouse.View.Document);
			var tb = new DoubleClickTextBox(window, mouse.View.ActiveViewport, GripLocation);
			tb.UseRhinoStyle();
			int digits = m_component.GetDigits(m_currentIndex);
			// After a drag, m_dragValue includes the start angle, so the prefilled text is the
			// absolute arc angle, not the relative value.
			double angleDeg = m_component.FromRadians(m_dragValue);
			// The value is rounded to the component's digits, then printed with at most six
			// optional decimals, so 45.0 shows as "45".
			tb.Text = Math.Round(angleDeg, digits).ToString("0.######");
			tb.Closing += Tb_Closing;
			tb.Shown += (s, e) => { tb.SelectAllText(); };
			tb.Show();
			base.OnMouseDoubleClick(mouse);
		}


		/// <summary>
		/// Text that parses is converted back to radians and stored as the new value, and the grip
		/// moves to match. Unparsable text leaves the value unchanged; the view redraws either way.
		/// </summary>
		private void Tb_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var tb = (DoubleClickTextBox)sender;
			if (double.TryParse(tb.Text, out double val))
			{
				m_component.SetParameter(m_currentIndex, m_component.ToRadians(val), false);
				UpdateGripLocation();
			}
			RhinoDoc.ActiveDoc.Views.Redraw();
		}
		/// <summary>
		/// Draws the arc, ticks and labels from the per-viewport cache, then a dashed start line,
		/// end line and angle dimension built fresh for the current value. Nothing is drawn while
		/// the component is hidden or locked.
		/// </summary>
		protected override void OnDraw(DrawEventArgs args)
		{
			if (m_component == null)
				return;
			if (m_component.Hidden || m_component.Locked)
				return;

			bool recalculateParts = false;

			// Rebuild rules: no cached parts, no stored counter, or a counter different from the
			// viewport's. A view drawn for the first time stores no counter, so its next draw
			// stores one and rebuilds once more.
			if (!partsCache.ContainsKey(args.Viewport.Id))
			{
				recalculateParts = true;
			}
			else if (!viewChangeCounter.ContainsKey(args.Viewport.Id))
			{
				viewChangeCounter[args.Viewport.Id] = args.Viewport.ChangeCounter;
				recalculateParts = true;
			}
			else if (viewChangeCounter[args.Viewport.Id] != args.Viewport.ChangeCounter)
			{
				viewChangeCounter[args.Viewport.Id] = args.Viewport.ChangeCounter;
				recalculateParts = true;
			}

			if (recalculateParts)
			{
				// The null result of GetWidgetParts for an off-screen or invalid arc is cached
				// too, until the view changes.
				partsCache[args.Viewport.Id] = GetWidgetParts(m_currentIndex, args.Viewport, args.Display.DpiScale);
			}

			// The component's grip is recoloured to match the hover state, so grip and widget use
			// one colour.
			Color col = m_isOverGrip ? AppearanceSettings.FeedbackColor : m_component.GetOverrideColor(m_currentIndex);
			var grip = m_component.GetGrip(m_currentIndex);
			if (grip != null)
				grip.GripColor = col;
			
			// Dash length follows the arc size: the dashes are 2% of the radius in world units,
			// e.g. radius 50 gives dashes and gaps of 1 unit. It stays 1 when no valid arc is
			// cached.
			float patternScale = 1;
			foreach (var viewArcs in partsCache)
			{
				if (viewArcs.Key != args.Viewport.Id)
					continue;

				var arc = viewArcs.Value;
				if (arc == null)
					continue;
				_ = arc.DragArc;
				if (arc.DragArc.IsValid)
				{
					args.Display.DrawArc(arc.DragArc, col, 1);
					patternScale = (float)(arc.DragArc.Radius * 0.02);
				}

				if (arc.MajorTicks != null)
					args.Display.DrawLinesNoClip(arc.MajorTicks, col, 1);
				if (arc.MinorTicks != null)
					args.Display.DrawLinesNoClip(arc.MinorTicks, col, 1);
				if (arc.Labels != null)
				{
					foreach (var label in arc.Labels)
					{
						if (args.Display.Viewport.IsVisible(label.GetBoundingBox(false)))
							args.Display.DrawText(label, col);
					}
				}
			}

			var dashPen = new DisplayPen
			{
				Color = col,
				Thickness = 1.5f
			};
			// Because the pattern is measured in world units, dashes scale with the model instead
			// of staying a fixed screen size.
			dashPen.SetPattern(new float[] { patternScale, patternScale });
			dashPen.PatternLengthInWorldUnits = true;

			var angleDimension = GetAngleDimension(m_currentIndex, args.Viewport, args.Display.DpiScale);

			if (angleDimension != null)
			{
				// Coinciding start and end lines mean a zero or full-turn angle; then only the
				// start line is drawn and the dimension is skipped.
				bool linesColinear = AreLinesColinear(angleDimension.StartLine, angleDimension.EndLine);
				if (angleDimension.StartLine != Line.Unset)
					args.Display.DrawLine(angleDimension.StartLine, dashPen);

				if (angleDimension.EndLine != Line.Unset && !linesColinear)
					args.Display.DrawLine(angleDimension.EndLine, dashPen);
				
				if (angleDimension != null && !linesColinear)
					args.Display.DrawAnnotation(angleDimension.AngleDim, col);
			}

			base.OnDraw(args);
		}

		/// <summary>
		/// Tests whether the two segments share both endpoints, in either direction, within
		/// tolerance. Invalid lines never match.
		/// </summary>
		private static bool AreLinesColinear(Line line1, Line line2, double tolerance = 1e-8)
		{
			if (!line1.IsValid || !line2.IsValid)
				return false;

			// Check if both endpoints match (within tolerance)
			bool directMatch = (line1.From.DistanceTo(line2.From) <= tolerance) &&
							  (line1.To.DistanceTo(line2.To) <= tolerance);

			// Check if endpoints match in reverse order
			bool reverseMatch = (line1.From.DistanceTo(line2.To) <= tolerance) &&
							   (line1.To.DistanceTo(line2.From) <= tolerance);

			return directMatch || reverseMatch;
		}

		/// <summary>
		/// Builds an angular dimension from the arc's start point to the current grip point around
		/// the arc centre. Returns null when the component is missing, the arc is invalid, or the
		/// arc's bounding box is not visible.
		/// </summary>
		public RotationAngleDimension GetAngleDimension(int index, RhinoViewport viewport, double dpi)
		{
			var rotationComponent = m_component;
			if (rotationComponent == null)
				return null;
			
			var arcAngles = rotationComponent.GetDragArc(index);
			if (!arcAngles.IsValid)
				return null;

			if (!viewport.IsVisible(arcAngles.BoundingBox()))
				return null;


			var interval = rotationComponent.GetInterval(index);
			double startAngle = rotationComponent.GetStartAngle(index);

			int digits = rotationComponent.GetDigits(index);
			double parameterValue = rotationComponent.GetParameter(index);
			var accuracy = rotationComponent.GetAccuracy(index);
			double ufactor = rotationComponent.GetUiAdjustFactor(index);

			// Text height is set in screen pixels and converted to world size below, so the
			// dimension keeps a steady on-screen size while zooming.
			double dimTextSize = 11 * ufactor;

			double angleParameter = Math.Max(interval.Min, Math.Min(interval.Max, parameterValue));
			double worldAngularValue = startAngle + angleParameter;
			Point3d gripLocation = arcAngles.PointAt(worldAngularValue);

			// Calculate the screen scale to calculate world locations from fixed screen pixal sizes
			double worldToScreenScale = 1;
			// A failed or near-zero pixel scale falls back to 1, which avoids dividing by zero
			// later.
			if (!viewport.GetWorldToScreenScale(arcAngles.MidPoint, out worldToScreenScale) || worldToScreenScale < 1e-6)
			{
				worldToScreenScale = 1;
			}
			var plane = arcAngles.Plane;
			var arcCenter = arcAngles.Center;

			// Calculate radius for arc start line
			double arcStartRadius = arcAngles.Radius * 0.2;
			Vector3d startDir = arcAngles.StartPoint - arcCenter;
			Vector3d endDir = gripLocation - arcCenter;

			// Both angles are measured in the arc plane. endAng is the sweep from the arc start to
			// the grip, wrapped into 0 to 2π; e.g. a grip 30° clockwise of the start gives 330° in
			// radians.
			double startAng = Math.Atan2(startDir * plane.YAxis, startDir * plane.XAxis);
			double endAng = Math.Atan2(endDir * plane.YAxis, endDir * plane.XAxis) - startAng;

			if (endAng < 0)
				endAng += RhinoMath.TwoPI;

			// A small arc of one fifth of the radius spans the sweep and is then rotated onto the
			// start direction; its midpoint fixes where the dimension line is placed.
			var startArc = new Arc(plane, arcCenter, arcStartRadius, endAng);
			startArc.Transform(Transform.Rotation(startAng, plane.Normal, arcCenter));

			var startLine = new Line(arcCenter, arcAngles.StartPoint);

			var endLine = new Line(arcCenter, gripLocation);
			// Both lines run from the centre; the arc midpoint picks the side of the angle that is
			// dimensioned.
			var angularDimension = new AngularDimension(startLine, startLine.To, endLine, endLine.To, startArc.MidPoint);

			// Example: size 11, ufactor 1, 2 pixels per world unit and dpi 1 give a text height
			// and arrow size of 5.5 world units.
			double dimTextScreenSize = dimTextSize / worldToScreenScale * dpi;
			angularDimension.TextHeight = dimTextScreenSize;
			angularDimension.ArrowSize = dimTextScreenSize;
			angularDimension.AngleResolution = digits;
			var angleMode = rotationComponent.AngleMode;
			angularDimension.AngleFormat = angleMode;
			angularDimension.ForceDimensionLineBetweenExtensionLines = true;

			return new RotationAngleDimension(angularDimension, startLine, endLine);
		}

		/// <summary>
		/// Holds the dimension together with the two lines it was built from, so OnDraw can draw
		/// the lines and test them for coincidence.
		/// </summary>
		public class RotationAngleDimension
		{
			public AngularDimension AngleDim;
			public Line StartLine = Line.Unset;
			public Line EndLine = Line.Unset;
			public RotationAngleDimension(AngularDimension angleDim, Line startLine, Line endLine)
			{
				AngleDim = angleDim;
				StartLine = startLine;
				EndLine = endLine;
			}
		}
		/// <summary>
		/// Cached drawing geometry for one viewport: the arc, two tick sets and the label text
		/// entities.
		/// </summary>
		public class AngularWidgetParts
		{
			public Arc DragArc = Arc.Unset;
			public List<Line> MinorTicks;
			public List<Line> MajorTicks;
			public List<TextEntity> Labels;

			public AngularWidgetParts(Arc dragArc, List<Line> minorTicks, List<Line> majorTicks, List<TextEntity> labels)
			{
				DragArc = dragArc;
				MinorTicks = minorTicks;
				MajorTicks = majorTicks;
				Labels = labels;
			}
		}
		/// <summary>
		/// Builds ticks and labels in display units along the clamped interval, picking a label
		/// step whose spacing on screen is at least 100 pixels. Returns null when the component is
		/// missing, the arc is invalid or the arc is off screen.
		/// </summary>
		public AngularWidgetParts GetWidgetParts(int index, RhinoViewport viewport, double dpi)
		{
			var component = m_component;
			if (component == null)
				return null;

			var dragArc = component.GetDragArc(index);
			if (!dragArc.IsValid)
				return null;

			if (!viewport.IsVisible(dragArc.BoundingBox()))
				return null;

			var interval = component.GetInterval(index);
			double startAngle = component.GetStartAngle(index);
			int digits = component.GetDigits(index);
			double currentValue = component.GetParameter(index);
			var accuracy = component.GetAccuracy(index);
			double ufactor = component.GetUiAdjustFactor(index);

			// Lines at labelled positions use the 12-unit length and intermediate ticks the 7-unit
			// length, both in pixels before conversion to world size.
			double minorTickHeight = 12 * ufactor;
			double majorTickHeight = 7 * ufactor;

			// Offset for text size from drag arc
			double txtOffsetSize = 11 * ufactor;

			double clampedValue = Math.Max(interval.Min, Math.Min(interval.Max, currentValue));
			double worldAngularValue = startAngle + clampedValue;

			var gripPoint = dragArc.PointAt(worldAngularValue);
			// Calculate the screen scale to calculate worldlocations from fixed screen pixal sizes
			double worldToScreenScale = 1;
			if (!viewport.GetWorldToScreenScale(dragArc.MidPoint, out worldToScreenScale) || worldToScreenScale < 1e-6)
			{
				worldToScreenScale = 1;
			}

			var plane = dragArc.Plane;
			var arcCenter = dragArc.Center;

			// Screen pixel sizes become world lengths by dividing by pixels per world unit and
			// multiplying by the DPI scale.
			double txtOffsetScreenSize = txtOffsetSize / worldToScreenScale * dpi;

			var angleMode = component.AngleMode;

			var minorTicks = new List<Line>();
			var majorTicks = new List<Line>();
			var textLocations = new List<TextEntity>();

			// Pixels required between labelled ticks along the arc.
			double minTickDistance = 100; // Minimum screen distance between major ticks
			int minorTickDivisions = 5;   // Number of parts each major division is split into
			int decimalPlaces = 0;

			double minAngle = component.FromRadians(interval.Min);
			double maxAngle = component.FromRadians(interval.Max);

			// This starting step applies only when no preferred increment below spans enough
			// pixels.
			double majorTickAngle = digits == 0 ? 1 : Math.Pow(10, -digits);
			
			Func<double, double> cv = component.ToRadians;
			double[] prefAngleIncs = new double[]
			{
				0.001, 0.002, 0.005,
				0.01, 0.02, 0.05,
				0.1, 0.2, 0.5,
				1.0, 2.0, 5.0,
				10.0, 15.0, 30.0, 45.0,
				90.0, 180.0, 360.0
			};

			// Takes the first, smallest preferred increment that spans enough pixels. Example,
			// with ToRadians taking degrees, a radius of 100 and 2 pixels per unit: 30° spans 200
			// × 0.524 ≈ 105 pixels, the first to pass 100, so the step is 30.
			foreach (double prefAngleInc in prefAngleIncs)
			{
				double angleInRad = cv(prefAngleInc);
				double arcLength = dragArc.Radius * angleInRad * worldToScreenScale;
				if (arcLength >= minTickDistance)
				{
					majorTickAngle = prefAngleInc;
					break;
				}
			}
			
			double intervalAngle = maxAngle - minAngle;
			// Caps the tick count at 300. Example: a 0 to 360 interval with step 0.5 needs 720
			// ticks, so the step becomes 1.2, and the reverse scan settles on the largest
			// preferred value not above it, 1.0.
			int sliderTicks = (int)Math.Ceiling(intervalAngle / majorTickAngle);
			const int maxSliders = 300;
			if (sliderTicks > maxSliders)
			{
				majorTickAngle = intervalAngle / maxSliders;
				foreach (double angle in prefAngleIncs.Reverse())
				{
					if (angle <= majorTickAngle)
					{
						majorTickAngle = angle;
						break;
					}
				}
			}

			// adjust major tick angle if needed based on circumference 
			double arcCircumference = dragArc.Radius * Math.Abs(dragArc.Angle) * worldToScreenScale;
			// An arc shorter than 100 pixels gets a step of at least 360, leaving little more than
			// the interval ends as ticks.
			double maxCircumference = 100;
			double maxSegAngle = 360;
			if (arcCircumference < maxCircumference)
				majorTickAngle = Math.Max(majorTickAngle, maxSegAngle);
	    
			// Set the number of decimal places in the text label
			if (accuracy == GH_SliderAccuracy.Even || accuracy == GH_SliderAccuracy.Odd)
				decimalPlaces = 0;
			else if (majorTickAngle >= 1.0)
				decimalPlaces = 0;
			else if (majorTickAngle >= 0.1)
				decimalPlaces = 1;
			else if (majorTickAngle >= 0.01)
				decimalPlaces = 2;
			else if (majorTickAngle >= 0.001)
				decimalPlaces = 3;
			else
				decimalPlaces = 4; // Angles smaller than 0.001 degrees



			var majorTickUnitVals = new List<double>();
			var minorTickUnitVals = new List<double>();
			double epsilon = 1e-8;

			// Labelled values start at the first step multiple at or above the minimum. Example:
			// min −45, max 100, step 30 gives −30, 0, 30, 60, 90, then 100 is appended as the end
			// value.
			double majorTickStart = Math.Ceiling((minAngle - epsilon) / majorTickAngle) * majorTickAngle;
			for (double iAngle = majorTickStart; iAngle <= maxAngle + epsilon; iAngle += majorTickAngle)
			{
				double clampedVal = iAngle;
				if (clampedVal > maxAngle && clampedVal < maxAngle + epsilon) clampedVal = maxAngle;
				if (clampedVal >= minAngle - epsilon && clampedVal <= maxAngle + epsilon)
					majorTickUnitVals.Add(clampedVal);
			}

			// The interval maximum is always present, so the last segment ends at the real end
			// even when it is not a step multiple.
			if (!majorTickUnitVals.Any(x => Math.Abs(x - maxAngle) < epsilon))
				majorTickUnitVals.Add(maxAngle);

			minorTickUnitVals.Clear();
			// Intermediate ticks split each step into five parts; step 30 gives ticks every 6
			// between neighbouring values, excluding both ends.
			double minorInc = majorTickAngle / minorTickDivisions;
			for (int i = 0; i < majorTickUnitVals.Count - 1; i++)
			{
				double majorTickStartAngle = majorTickUnitVals[i];
				double majorTickEndAngle = majorTickUnitVals[i + 1];
				for (double iMinorVal = majorTickStartAngle + minorInc; iMinorVal < majorTickEndAngle - epsilon; iMinorVal += minorInc)
				{
					if (iMinorVal <= maxAngle + epsilon)
						minorTickUnitVals.Add(iMinorVal);
				}
			}
		
			// ensure there is a last last minorTick
			if (majorTickUnitVals.Count >= 2 && minorInc > 0)
			{
				// This pass adds the last segment's intermediate values again; the drawing loop
				// below only skips values that match a labelled tick, not repeats.
				double lastTickStart = majorTickUnitVals[majorTickUnitVals.Count - 2];
				double lastTickEnd = majorTickUnitVals[majorTickUnitVals.Count - 1];

				for (double iMinorVal = lastTickStart + minorInc; iMinorVal < lastTickEnd - epsilon; iMinorVal += minorInc)
				{
					if (iMinorVal <= maxAngle + epsilon)
						minorTickUnitVals.Add(iMinorVal);
				}
			}

			// Each labelled value gets a tick line pointing toward the arc centre and, when labels
			// apply, a text entity outside the arc.
			for(int i = 0; i < majorTickUnitVals.Count; i++)
			{
				double angleUnit = majorTickUnitVals[i];
				double angleValue = cv(angleUnit);
				// Values of a full turn or more, converted to radians, are left out.
				if(Math.Abs(angleValue) >= RhinoMath.TwoPI)
					continue;

				double worldAngularValueTick = startAngle + angleValue;
				Point3d tickPoint = dragArc.PointAt(worldAngularValueTick);
				Vector3d radialDirection = arcCenter - tickPoint;
				if (!radialDirection.Unitize() || radialDirection.IsZero)
					continue;

				// The pixel scale is re-measured at each tick, because perspective views give
				// different scales along the arc.
				if (!viewport.GetWorldToScreenScale(tickPoint, out worldToScreenScale) || worldToScreenScale < 1e-6)
				{
					worldToScreenScale = 1;
				}
				double tickOffsetScreenSize = minorTickHeight / worldToScreenScale * dpi;

				var tickEndPoint = tickPoint + (radialDirection * tickOffsetScreenSize);
				if(component.ShowTicks)
					minorTicks.Add(new Line(tickPoint, tickEndPoint));   

				bool isMajorTick = true;
				// With Even or Odd accuracy, only values of the matching parity get labels; the
				// tick line is kept either way.
				if (accuracy == GH_SliderAccuracy.Even)
				{
					isMajorTick = (((int)Math.Round(angleUnit)) & 1) == 0;
				}
				else if (accuracy == GH_SliderAccuracy.Odd)
				{
					isMajorTick = (((int)Math.Round(angleUnit)) & 1) != 0;
				}

				// The appended end value keeps its label only when IsMultipleOfStep accepts it for
				// the step.
				bool isEndTick = i == majorTickUnitVals.Count - 1;
				bool isValidMajorTick = AngularPointGrip.IsMultipleOfStep(angleUnit, majorTickAngle, majorTickAngle*1e-6);
				if (isEndTick && !isValidMajorTick)
				{
					isMajorTick = false;
				}

				if (!component.ShowLabels)
					isMajorTick = false;

				if (isMajorTick)
				{
					// Tiny magnitudes are forced to 0 so the label never shows a negative zero.
					double angleRounded = Math.Abs(angleUnit) < 1e-8 ? 0 : angleUnit;
					string txt;
					// Decimal degrees get a degree sign and grads a trailing "g"; other modes
					// print a bare number. Each '#' is an optional digit, so with two decimal
					// places 0.05 prints as "0.05" and 30 as "30".
					switch (angleMode)
					{
						case DimensionStyle.AngleDisplayFormat.DegMinSec:
							txt = angleRounded.ToString("0." + new string('#', Math.Max(1, decimalPlaces)));
							break;

						case DimensionStyle.AngleDisplayFormat.DecimalDegrees:
							txt = angleRounded.ToString("0." + new string('#', Math.Max(1, decimalPlaces))) + "°";
							break;

						case DimensionStyle.AngleDisplayFormat.Grads:
							txt = angleRounded.ToString("0." + new string('#', Math.Max(1, decimalPlaces))) + "g";
							break;

						default:
							txt = angleRounded.ToString("0." + new string('#', Math.Max(1, decimalPlaces)));
							break;
					}
					// The label goes outward, opposite the tick; if the outward vector cannot be
					// unitized, the negated inward direction is used.
					var offsetDirection = tickPoint - arcCenter;
					if (!offsetDirection.Unitize() || offsetDirection.IsZero)
						offsetDirection = -radialDirection;

					txtOffsetScreenSize = txtOffsetSize / worldToScreenScale * dpi;
					// Label width is estimated at 0.6 of the text height per character; the offset
					// clears the tick and half that width.
					double txtLength = txt.Length * txtOffsetScreenSize * 0.6;
					
					double offsetValue = tickOffsetScreenSize * 1.1 + txtLength / 2;

					// Labels near the plane's Y direction need less clearance, so the offset
					// scales with |cos| of the angle to the X axis, never below 0.6.
					double angle = Vector3d.VectorAngle(offsetDirection, plane.XAxis);
					double absCosAngle = Math.Max(0.6,Math.Abs(Math.Cos(angle)) );
					
					var offsetPla = new Plane(tickPoint + offsetDirection * (offsetValue * absCosAngle), plane.Normal);
				    var te = new TextEntity
				    {
					    Plane = offsetPla,
					    TextHorizontalAlignment = TextHorizontalAlignment.Center,
					    TextVerticalAlignment = TextVerticalAlignment.Middle,
					    TextOrientation = TextOrientation.InView,
					    TextHeight = txtOffsetScreenSize,
					    PlainText = txt,
					    MaskEnabled = false
				    };
				    textLocations.Add(te);
				}
			}

			// Intermediate ticks are skipped when they coincide with a labelled value or exceed a
			// full turn.
			if (component.ShowTicks)
			{
				foreach (var angleUnit in minorTickUnitVals)
				{
					if (majorTickUnitVals.Any(m => Math.Abs(m - angleUnit) < 1e-8))
						continue;

					double angleValue = cv(angleUnit);
					if (Math.Abs(angleValue) > RhinoMath.TwoPI)
						continue;
					double worldAngularValueTick = startAngle + angleValue;
					Point3d tickPoint = dragArc.PointAt(worldAngularValueTick);
					Vector3d radialDirection = arcCenter - tickPoint;
					if (!radialDirection.Unitize() || radialDirection.IsZero)
						continue;

					if (!viewport.GetWorldToScreenScale(tickPoint, out worldToScreenScale) || worldToScreenScale < 1e-6)
					{
						worldToScreenScale = 1;
					}
					double tickOffsetScreenSize = majorTickHeight / worldToScreenScale * dpi;
					var tickEndPoint = tickPoint + (radialDirection * tickOffsetScreenSize);
					majorTicks.Add(new Line(tickPoint, tickEndPoint));
				}
			}
			// Intermediate ticks fill the parts' MinorTicks field and the ticks at labelled values
			// fill MajorTicks, given the constructor's parameter order.
			return new AngularWidgetParts(dragArc, majorTicks, minorTicks, textLocations);
		}
	}
}
