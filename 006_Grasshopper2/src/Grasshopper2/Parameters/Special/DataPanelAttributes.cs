/*
 * Draws a resizable canvas panel that shows tabular data in columns inside a capsule with one
 * input plug and one output plug, and lets the user scroll it vertically. Columns arrive through
 * SetNewColumns. Each Draw then shifts cell offsets by the scroll position, finds the rows that
 * fall inside the capsule's inner area, sizes and places the columns, and paints the backgrounds,
 * cells, separators and ruled lines. The scroll position is stored on the owner as VerticalOffset
 * and is clamped against the content height, which comes from the first column alone. While cells
 * are drawn, hover regions carrying detail text are collected; mouse-over picks one of them, and
 * the next Draw shows it as a balloon.
 */
using Eto.Drawing;

using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

using System.Collections.Generic;
using System;
using System.Linq;

namespace Grasshopper2.Parameters.Special;

public sealed class DataPanelAttributes : ResizableAttributes<DataPanelObject>, IParameterAttributes, INestedNavigation, INestedScroller
{
	/// <summary>
	/// Column 0 drives the row offsets, the visible-row range, the content height and the ruled
	/// lines; null or empty shows the empty-panel message instead.
	/// </summary>
	private DataPanelColumn[]? _columns;
	private SlabF _slab;
	/// <summary>
	/// Refreshed from the capsule on every Draw, and used for layout, scroll limits and hit
	/// regions.
	/// </summary>
	private RectangleF _apex;

	/// <summary>
	/// Rebuilt during every Draw from the cells' display details, each clipped to the visible part
	/// of its cell; a default _hotDetail, with null text, means nothing is hovered.
	/// </summary>
	private readonly List<(RectangleF, string)> _details = [];
	private (RectangleF, string) _hotDetail;

	public DataPanelAttributes(DataPanelObject owner)
		: base(owner, new SizeF(64f, 32f), new SizeF(2000f, 2000f))
	{
		// Until the first Draw replaces it with the capsule's inner area, the scroll frame falls
		// back to the full bounds.
		_apex = Bounds;
		Responder.MouseOverHook += DetailMouseOver;
		Responder.MouseLeaveHook += DetailMouseLeave;
	}

	IParameter IParameterAttributes.Owner => Owner;

	public bool HasInlet => true;

	public bool HasOutlet => true;

	public PointF Inlet => Bounds.MiddleLeft;

	public PointF Outlet => Bounds.MiddleRight;

	public override bool ShowTooltipAt(PointF point)
	{
		if (!DefaultTooltipContent(point, out IIcon? icon, out string? head, out string? body, out _, out bool pause, out bool desktop))
			return false;

		Frame.Show(icon, head, body, pause, desktop);

		return true;
	}

	/// <summary>
	/// Only stores the columns and requests a new layout; offsets and frames are computed on the
	/// next Draw.
	/// </summary>
	internal void SetNewColumns(DataPanelColumn[]? columns)
	{
		_columns = columns;
		InvalidateLayout();
	}

	/// <summary>
	/// Takes the first region that contains the pointer, so where regions overlap the earlier one
	/// wins; a repaint happens only when the hovered detail actually changes.
	/// </summary>
	private void DetailMouseOver(ResponseMouseArgs e)
	{
		(RectangleF, string) found = default;

		for (int i = 0; i < _details.Count; i++)
		{
			if (_details[i].Item1.Contains(e.ContentLocation))
			{
				found = _details[i];
				break;
			}
		}

		if (found.Equals(_hotDetail))
			return;

		_hotDetail = found;
		InvalidateDisplay();
	}

	private void DetailMouseLeave()
	{
		if (_hotDetail.Item2 is null)
			return;

		_hotDetail = default;
		InvalidateDisplay();
	}

	/// <summary>
	/// Measured in pixels from the first column's unit count, for example 12 units with a SizeUnit
	/// of 18 gives 216.
	/// </summary>
	private float ContentHeight
	{
		get
		{
			if (_columns.IsNullOrEmpty())
				return 0f;

			return _columns[0].Height * SizeUnit;
		}
	}

	#region INestedNavigation

	RectangleF INestedNavigation.MotionBoundary => Bounds;

	/// <summary>
	/// Vertical panning is offered only while the content is taller than the panel bounds.
	/// </summary>
	MotionType INestedNavigation.MotionTypes => ContentHeight > Bounds.Height ? MotionType.PanVertical : MotionType.None;

	bool INestedNavigation.BeginPan(PointF from, out object? state)
	{
		// The pan state is the clamped offset at the start of the drag, so ContinuePan can work
		// from the total drag distance rather than from increments.
		state = ((INestedScroller)this).ScrollOffsetY;

		return true;
	}

	bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object? state)
	{
		// For example, a start offset of 50 and a downward drag of dy 30 gives 20, so dragging
		// down reveals earlier rows.
		float offset = ((float)state! - dy).Clip(0f, ContentHeight - _apex.Height);

		Owner.VerticalOffset = offset;

		return true;
	}

	bool INestedNavigation.BeginZoom(PointF from, out object? state)
	{
		state = null;
		return false;
	}

	bool INestedNavigation.ContinueZoom(PointF from, float dy, object? state)
	{
		return false;
	}

	#endregion

	#region INestedScroller

	RectangleF INestedScroller.ScrollFrame => _apex;

	/// <summary>
	/// ScrollOffsetX reports NaN and ignores writes, so only the vertical extent here is
	/// meaningful.
	/// </summary>
	SizeF INestedScroller.ScrollContent => new(1f, ContentHeight);

	float INestedScroller.ScrollOffsetY
	{
		get
		{
			float offset = Owner.VerticalOffset;
			// The stored offset can exceed the limit after the panel grows or the content shrinks,
			// so it is clamped on read without being written back. For example, content 216 in a
			// frame of 150 gives a limit of 66, and a stored 100 reads as 66.
			float limit = ((INestedScroller)this).ScrollContent.Height - ((INestedScroller)this).ScrollFrame.Height;

			if (limit <= 0f)
				return 0f;


			return offset.Clip(0f, limit);
		}
		set => Owner.VerticalOffset = value;
	}

	float INestedScroller.ScrollOffsetX
	{
		get => float.NaN;
		set { }
	}

	#endregion

	//
	// Layout and Draw Geometry
	//
	private static int _sizeUnit = -1;
	public static Font PanelFont => StandardFonts.Mono();
	/// <summary>
	/// Row height in pixels, computed once and kept in a static field for every panel: a measured
	/// text height of 15.3 rounds up to 16, plus 2, giving 18.
	/// </summary>
	public static int SizeUnit
	{
		get
		{
			var unit = _sizeUnit;

			if (unit <= 0)
			{
				// Samples a string with both digits and letters, asc- and descenders.
				// The number of pixels is derived from the overall height of this string.
				SizeF text = PanelFont.MeasureString("|(Ýy²_}");
				unit = 2 + (int)Math.Ceiling(text.Height);
				_sizeUnit = unit;
			}

			return unit;
		}
	}

	/// <summary>
	/// The capsule background is drawn first, then the content, then the capsule foreground over
	/// the content so the rim covers any overflow, and the balloon last so it sits on top. The
	/// timing calls bracket only the capsule parts.
	/// </summary>
	public override void Draw(Eto.Drawing.Context context, Skin skin)
	{
		UI.Editor.Instance?.Canvas._capsRendering.Start();

		Shade shade = skin.Shades[Owner];

		Capsule capsule = Capsule.CreateFromOuter(skin.Shape, Bounds);
		capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
		capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

		_slab = capsule.Slab;
		_apex = capsule.Slab.Apex;

		capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
		UI.Editor.Instance?.Canvas._capsRendering.Stop();

		// Emptied here because DrawCell refills it for this frame, and DrawDetailBalloon checks
		// the hot detail against the new list.
		_details.Clear();
		DrawContent(context, capsule.Slab, shade);

		UI.Editor.Instance?.Canvas._capsRendering.Start();
		capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
		UI.Editor.Instance?.Canvas._capsRendering.Stop();

		DrawDetailBalloon(context, shade);
	}

	private void DrawContent(Eto.Drawing.Context context, SlabF shape, Shade shade)
	{
		DataPanelColumn[]? columns = _columns;

		if (columns.IsNullOrEmpty())
		{
			DrawEmptyPanel(context, shape, shade);
			return;
		}

		float verticalOffset = ((INestedScroller)this).ScrollOffsetY;

		// Rows scrolled above the top get negative offsets.
		foreach (var column in columns)
			column.AssignOffsets(-verticalOffset);

		var visibleRows = FindVisibleRows();

		// Layout is redone on every Draw because the column widths depend on the current capsule
		// width, rounded up to whole pixels.
		LayoutColumns(columns, (int)Math.Ceiling(_apex.Width), PanelFont);

		DrawColumBackgrounds(context, columns, shade);
		DrawPathBackgrounds(context, columns[0], visibleRows, shade);
		DrawColumns(context, columns, visibleRows, shade);
		DrawRules(context, visibleRows);
	}

	/// <summary>
	/// The start of the range is the row before the first row with a non-negative offset, so a row
	/// partly scrolled off the top is still drawn. The end is the row before the first row whose
	/// offset reaches the apex height. For example, with SizeUnit 18 and scroll 30 the offsets are
	/// -30, -12, 6 … 96, 114; with height 100 this gives (1, 7). An empty column gives (0, -1).
	/// </summary>
	private (int, int) FindVisibleRows()
	{
		var items = _columns![0]._items;

		int min = 0, max = items.Count - 1;

		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].Offset >= 0f)
			{
				min = Math.Max(0, i - 1);
				break;
			}
		}

		for (int i = min; i < items.Count; i++)
		{
			if (items[i].Offset >= _apex.Height)
			{
				max = Math.Max(min, i - 1);
				break;
			}
		}

		return (min, max);
	}

	/// <summary>
	/// Shows a different message when the owner state has no valid current id. The text is centred
	/// vertically but is never placed above the top of the area when it is taller than the area.
	/// </summary>
	private void DrawEmptyPanel(Eto.Drawing.Context context, SlabF shape, Shade shade)
	{
		RectangleF rectangle = shape!.Apex.AdjustSides(-5f);

		string? body = "This panel contains no data to display.";

		if (Owner.State.CurrentId.IsValid == false)
			body = "Panel contents won't be visible until the file has been computed.";

		var text = new FormattedText
		{
			Alignment = FormattedTextAlignment.Center,
			Font = StandardFonts.Sans(style: FontStyle.Italic),
			ForegroundBrush = new SolidBrush(shade.Text),
			Text = body,
			Wrap = FormattedTextWrapMode.Word,
			Trimming = FormattedTextTrimming.CharacterEllipsis,
			MaximumWidth = rectangle.Width,
			MaximumHeight = rectangle.Height,
		};

		SizeF inside = text.Measure();

		PointF location = rectangle.Location;
		location.Y += 0.5f * rectangle.Height;
		location.Y -= 0.5f * inside.Height;
		location.Y = Math.Max(location.Y, rectangle.Top);

		context.Graphics.DrawText(text, location);
	}

	/// <summary>
	/// For example, with 300 available and two text columns measuring 92 and 52, those columns get
	/// 100 and 60, and two other columns split the remaining 140 into 70 each. The 20 minimum can
	/// push columns past the right edge, and DrawColumns stops at those.
	/// </summary>
	private void LayoutColumns(DataPanelColumn[] columns, float availableWidth, Font font)
	{
		// First run assigns columns with string content predetermined widths, to avoid truncation in large text.
		// Integer columns don't have that constraint, so they are resized to fit the remaining space.

		float backup = availableWidth;
		int variables = 0;

		foreach (var column in columns)
		{
			var text = column.LongestString;

			if (text is null)
			{
				variables++;
				continue;
			}

			float width = font.MeasureString(text).Width + 8f;

			column.Width = width;
			backup -= width;
		}

		float preferred = Math.Max(backup / variables, 20f);
		foreach (var column in columns)
		{
			if (column.LongestString is null)
				column.Width = preferred;
		}

		var area = _apex;
		float offset = area.Left;

		// Frame edges are rounded to whole pixels, but the running offset adds the unrounded
		// widths, so the rounding does not build up across columns.
		for (int i = 0; i < columns.Length; i++)
		{
			float right = offset + columns[i].Width;
			columns[i].Frame = RectangleF.FromSides((float)Math.Round(offset), area.Top, (float)Math.Round(right), area.Bottom);

			offset = right;
		}
	}

	private void DrawColumBackgrounds(Eto.Drawing.Context context, DataPanelColumn[] columns, Shade shade)
	{
		// Only Type and Meta columns get the line motif. Exceptions are logged so that drawing
		// carries on, and the clip is reset afterwards either way.
		context.Graphics.SetClip(_slab.Apex);

		try
		{
			foreach (var column in columns)
			{
				if (column.Type != ColumnType.Type && column.Type != ColumnType.Meta)
					continue;

				var separator = shade.Edge.WithA(0.05f);
				context.Graphics.FillMotif(column.Frame, MotifFlavour.Lines, MotifStrength.Medium, separator);
			}
		}
		catch (Exception ex)
		{
			Logger.Add(ex);
		}

		context.Graphics.ResetClip();
	}

	private void DrawPathBackgrounds(Eto.Drawing.Context context, DataPanelColumn column, (int, int) bracket, Shade shade)
	{
		if (column._items.Count == 0)
			return;

		context.Graphics.SetClip(_slab.ApexPath);

		Color highlight = shade.Edge;

		// Each path row gets a full-width band one SizeUnit tall at its offset, spanning all
		// columns.
		for (int i = bracket.Item1; i <= bracket.Item2; i++)
		{
			var item = column._items[i];

			if (item.Proxy is not DataPanelObject.PathProxy)
				continue;

			var rect = new RectangleF(_apex.Left, _apex.Y + item.Offset, _apex.Width, SizeUnit);

			rect = RectangleF.Intersect(rect, _apex);
			context.Graphics.FillRectangle(highlight, rect);
		}

		context.Graphics.ResetClip();
	}

	private void DrawColumns
	(
		Eto.Drawing.Context context,
		DataPanelColumn[] columns,
		(int, int) visibleRows,
		Shade shade
	)
	{
		// K groups neighbouring columns. A separator is drawn at a column's left edge only when
		// the previous column is not an Index column, and a shadow is added there where K changes,
		// marking the start of a new group. Both are drawn after the column, so they lie on top of
		// it.
		int k = columns[0].K;
		bool prev = false;

		for (int i = 0; i < columns.Length; i++)
		{
			if (columns[i].Frame.X >= _slab.Apex.Right)
				break;

			DrawColumn(context, columns, i, visibleRows, shade);

			if (i > 0 && prev)
			{
				if (columns[i].K != k)
					DrawColumnDropShadow(context, shade, columns[i].Frame);

				DrawColumnSeparator(context, shade, columns[i].Frame);
			}

			prev = columns[i].Type != ColumnType.Index;
			k = columns[i].K;
		}
	}

	private void DrawColumn
	(
		Eto.Drawing.Context context,
		DataPanelColumn[] columns,
		int index,
		(int, int) visibleRows,
		Shade shade
	)
	{
		if (columns[index]._items.Count == 0)
			return;

		var clip = RectangleF.Intersect(_slab.Apex, columns[index].Frame);

		float offset = clip.Top;
		for (int i = visibleRows.Item1; i <= visibleRows.Item2; i++)
		{
			var item = columns[index]._items[i];
			var frame = new RectangleF(clip.Left, offset + item.Offset, clip.Width, item.Height.Units * SizeUnit);

			// A path cell is drawn only in the first column of its K group, and its frame is
			// widened to the right edge of the last following column with the same K.
			if (item.Proxy is DataPanelObject.PathProxy)
			{
				if (index > 0 && columns[index].K == columns[index - 1].K)
					continue;

				for (int n = index + 1; n < columns.Length; n++)
				{
					if (columns[index].K != columns[n].K)
						break;

					frame.Right = columns[n].Frame.Right;
				}
			}

			DrawCell(context, item, frame, RectangleF.Intersect(frame, _slab.Apex), shade);
		}
	}

	private void DrawColumnDropShadow(Eto.Drawing.Context context, Shade shade, RectangleF frame)
	{
		// The shadow runs from the column's left edge, truncated to a whole pixel, to the right
		// edge of the apex, covering the whole rest of the group area.
		int left = (int)frame.Left;
		if (left >= _slab.Apex.Right)
			return;

		context.Graphics.SetClip(_slab.Apex);

		var area = RectangleF.FromSides(left, frame.Y, _slab.Apex.Right, frame.Bottom);

		context.Graphics.DrawInsideShadow(area, ShadowEdge.Left, ShadowSize.Medium);
		context.Graphics.ResetClip();
	}

	private void DrawColumnSeparator(Eto.Drawing.Context context, Shade shade, RectangleF frame)
	{
		int x = (int)frame.Left;
		var line = new LineF(x, frame.Bottom, x, frame.Y);

		context.Graphics.DrawLine(shade.Edge.WithA(0.5f), 1f, line);
	}

	/// <summary>
	/// Path cells draw in the edge colour and all other cells in the apex colour, clipped to their
	/// visible part; drawing errors are logged. Detail regions outside the clip are dropped.
	/// </summary>
	private void DrawCell
	(
		Eto.Drawing.Context context,
		DataPanelCell cell,
		RectangleF frame,
		RectangleF clip,
		Shade shade
	)
	{
		if (cell.Proxy is null)
			return;

		var display = new ValueDisplayFrame(frame);
		using (context.Graphics.SaveTransformState())
		{
			// Some native types like strings (path names) may be too long. Clipping is necessary to avoid overflow.
			context.Graphics.SetClip(clip);

			try
			{
				if (cell.Proxy is DataPanelObject.PathProxy)
					cell.Proxy.Draw(context, PanelFont, shade.Edge, display);
				else
					cell.Proxy.Draw(context, PanelFont, shade.Apex, display);
			}
			catch (Exception ex)
			{
				Logger.Add(ex);
			}

			context.Graphics.ResetClip();
		}

		var details = display.Details;
		if (details is not null)
		{
			foreach (var detail in details)
			{
				var rect = RectangleF.Intersect(detail.Item1, clip);

				if (rect.IsEmpty)
					continue;

				_details.Add((rect, detail.Item2));
			}
		}
	}

	private void DrawDetailBalloon(Eto.Drawing.Context context, Shade shade)
	{
		var (rectangle, body) = _hotDetail;
		if (string.IsNullOrEmpty(body))
			return;

		// A hovered detail that was not collected again in this pass, for example because it was
		// scrolled away, is cleared instead of drawn.
		if (_details.Contains(_hotDetail) == false)
		{
			_hotDetail = default;
			return;
		}

		if (context.Control is null)
			return;

		var graphics = context.Graphics;
		// Pen width, bracket offsets and balloon scale are multiplied by the inverse zoom, so the
		// bracket and balloon keep a constant size on screen at any zoom level.
		float normalization = context.ZoomInverse;

		using (var pen = new Pen(shade.Edge, 2f * normalization))
		{
			graphics.DrawLines(pen, new PointF[]
			{
				new(rectangle.Left - normalization, rectangle.Top + 2f * normalization),
				new(rectangle.Left - normalization, rectangle.Top - normalization),
				new(rectangle.Right + normalization, rectangle.Top - normalization),
				new(rectangle.Right + normalization, rectangle.Top + 2f * normalization),
			});
		}

		using (graphics.SaveTransformState())
		{
			graphics.TranslateTransform(rectangle.MiddleX, rectangle.Top);
			graphics.ScaleTransform(normalization);

			graphics.DrawSolidBalloon(body, shade.Edge, shade.Apex);
		}
	}

	/// <summary>
	/// Rules are placed at the top of each visible row after the first, plus the bottom of the last
	/// visible row. When the first column is an Index column, the rules start at its right edge.
	/// </summary>
	private void DrawRules(Eto.Drawing.Context context, (int, int) visibleRows)
	{
		if (visibleRows.Item2 < visibleRows.Item1)
			return;

		var column = _columns![0];

		List<float> offsets = [];
		for (int i = visibleRows.Item1 + 1; i <= visibleRows.Item2; i++)
		{
			if (column._items[i].Proxy is DataPanelObject.PathProxy)
			{
				i++;
				continue;
			}

			offsets.Add(_apex.Y + column._items[i].Offset);
		}

		offsets.Add(_apex.Y + column._items[visibleRows.Item2].Offset + column._items[visibleRows.Item2].Height.Units * SizeUnit);

		float leftmost = 0f;
		if (_columns[0].Type is ColumnType.Index)
			leftmost = _columns[0].Frame.Right;

		foreach (var line in context.Graphics.DrawRuledPaper(_apex, leftmost, offsets.ToArray()))
		{
		}
	}

}
