using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Types.Constraints;

internal sealed class SketchPanel : FlexControl
{
	/// <summary>
	/// The window background lifted slightly towards the control text colour.
	/// </summary>
	internal static Color BackgroundColour => OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.04f, true);

	private const float Margin = 12f;
	private const float Gap = 4f;
	private const float ButtonHeight = 24f;
	private const float ButtonInset = 8f;
	private const float TitleHeight = 18f;
	private const float SectionGap = 14f;
	private const float RowHeight = 20f;

	private readonly SketchCanvas _canvas;
	private readonly SketchButtonSection[] _sections = SketchButtons.CreateSections();
	private readonly SketchButtonSection[] _outputSections = SketchButtons.CreateOutputSections();
	private Row[] _rows = Array.Empty<Row>();
	private SketchButton? _hover;
	private SketchButton? _recording;
	private RectangleF _linkFrame;
	private bool _hoverLink;
	private Form? _constraintWindow;
	private RectangleF _rowsTitle;
	private int _more;
	private RectangleF _moreFrame;
	private string? _hoverCode;

	public SketchPanel(SketchCanvas canvas)
	{
		_canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
		// Repaint whenever the canvas state changes.
		_canvas.StateChanged += (sender, e) => Invalidate();

		AllowPan = false;
		AllowZoom = false;
		AllowDrop = false;
		MouseDwellDelay = DefaultDwellDelay;
		BackgroundColor = BackgroundColour;

		// Width must be set before Layout, because Layout measures from Width. IdealHeight adds
		// room for the degrees of freedom line and the bottom margin.
		IdealWidth = ComputeIdealWidth();
		Width = IdealWidth;
		IdealHeight = (int)Math.Ceiling(Layout() + LabelFont.MeasureString("Xg").Height + Margin);

		Draw += DrawHandler;
		MouseDown += MouseDownHandler;
		MouseMove += MouseMoveHandler;
		MouseLeave += MouseLeaveHandler;
		MouseDwell += MouseDwellHandler;
		MouseDoubleClick += MouseDoubleClickHandler;
		KeyDown += KeyDownHandler;
		LostFocus += (sender, e) => StopRecording();
	}

	public int IdealWidth { get; private set; }
	public int IdealHeight { get; }

	/// <summary>
	/// The button sections for the current mode: component outputs mode has its own.
	/// </summary>
	private SketchButtonSection[] Sections => _canvas.OutputMode ? _outputSections : _sections;

	private static Font LabelFont => OsFonts.Label();
	private static Font TitleFont => OsFonts.Label(OsFonts.Label().Size * 0.85f);

	/// <summary>
	/// The widest panel needed to show every button's shortcut to its right, so a new
	/// (possibly longer, user defined) shortcut simply widens the panel.
	/// </summary>
	private int ComputeIdealWidth()
	{
		var font = LabelFont;
		var widest = 0f;
		// Both mode button sets are measured, so switching to output mode never needs a wider
		// panel.
		foreach (var button in _sections.Concat(_outputSections).SelectMany(s => s.Buttons))
			widest = Math.Max(widest, font.MeasureString(button.Name).Width + font.MeasureString(button.Shortcut).Width);
		var buttonWidth = widest + 2f * ButtonInset + Margin;
		// Two button columns plus the gap, with ButtonHeight spare on the right, so Layout's width
		// (Width - ButtonHeight) divides back into exactly two buttons. For example, a widest name
		// plus shortcut of 100 gives a button width of 100 + 16 + 12 = 128 and a panel width of 24
		// + 256 + 4 = 284.
		return (int)Math.Ceiling(ButtonHeight + 2f * buttonWidth + Gap);
	}

	private float Layout()
	{
		var width = Width - ButtonHeight;
		var buttonWidth = (width - Gap) / 2f;
		var y = Margin;
		foreach (var section in Sections)
		{
			section.TitleFrame = new RectangleF(Margin, y, width, TitleHeight);
			y += TitleHeight;
			for (var i = 0; i < section.Buttons.Length; i++)
			{
				var x = Margin + (i % 2) * (buttonWidth + Gap);
				section.Buttons[i].Frame = new RectangleF(x, y, buttonWidth, ButtonHeight);
				// Rows hold two buttons, so y advances after the right-hand button, or after a
				// lone last button when the count is odd.
				if (i % 2 == 1 || i == section.Buttons.Length - 1)
					y += ButtonHeight + Gap;
			}

			// The last row already added Gap, so this tops it up to SectionGap rather than adding
			// both.
			y += SectionGap - Gap;
		}

		LayoutRows(y);
		return y;
	}

	private SketchButton? ButtonAt(PointF point) => Sections.SelectMany(s => s.Buttons).FirstOrDefault(button => button.Frame.Contains(point));

	private bool IsEnabled(SketchButton button)
	{
		if (button.Tool != null)
			return true;
		if (button.Kind != null)
			return _canvas.CanConstrain(button.Kind.Value);
		if (button.Action != null)
			return _canvas.CanAct(button.Action.Value);
		return false;
	}

	/// <summary>
	/// This compares against the canvas tool, so the outline follows tool changes made by shortcuts
	/// as well.
	/// </summary>
	private bool IsActive(SketchButton button) => button.Tool != null && button.Tool == _canvas.Tool;

	private void MouseDownHandler(object? sender, MouseEventArgs e)
	{
		if (e.Buttons == MouseButtons.Alternate)
		{
			e.Handled = true; // Otherwise context menu.
			RightClick(ButtonAt(e.Location));
			return;
		}

		if (e.Buttons != MouseButtons.Primary)
			return;

		e.Handled = true;
		// A left click anywhere cancels a pending shortcut recording before it does anything else.
		StopRecording();
		if (_linkFrame.Contains(e.Location))
		{
			ShowConstraints();
			return;
		}

		// A row names the code under the cursor, selecting its entities on the canvas.
		if (RowAt(e.Location) is { } row)
		{
			_canvas.SelectCode(row.Code);
			return;
		}

		// A disabled button swallows the click without acting.
		if (ButtonAt(e.Location) is not { } button || !IsEnabled(button))
			return;

		if (button.Tool != null)
			_canvas.Tool = button.Tool.Value;
		else if (button.Kind != null)
			_canvas.Constrain(button.Kind.Value);
		else
			_canvas.Act(button.Action!.Value);
		_canvas.Focus(); // So shortcuts keep working after a click.
	}

	private void MouseMoveHandler(object? sender, MouseEventArgs e)
	{
		var hoverLink = _linkFrame.Contains(e.Location);
		if (hoverLink != _hoverLink)
		{
			_hoverLink = hoverLink;
			Cursor = hoverLink ? Cursors.Pointer : Cursors.Default;
			Invalidate();
		}

		// A code row under the cursor tells the canvas, which then highlights
		// that code's entities until the cursor moves away.
		var code = RowAt(e.Location)?.Code;
		// The comparison is ordinal because codes are matched exactly. The canvas is told only
		// when the hovered code actually changes.
		if (!string.Equals(code, _hoverCode, StringComparison.Ordinal))
		{
			_hoverCode = code;
			_canvas.HighlightedCode = code;
			Invalidate();
		}

		var button = ButtonAt(e.Location);
		if (ReferenceEquals(button, _hover))
			return;
		_hover = button;
		Invalidate();
	}

	private void MouseLeaveHandler(object? sender, MouseEventArgs e)
	{
		// The canvas highlight is cleared only when one was set, so leaving the panel does not
		// disturb a highlight set elsewhere.
		if (_hoverCode != null)
		{
			_hoverCode = null;
			_canvas.HighlightedCode = null;
		}

		_hover = null;
		_hoverLink = false;
		Cursor = Cursors.Default;
		Invalidate();
	}

	/// <summary>
	/// Opens the constraint table in its own window, or brings it to the front when it
	/// is already open. The table window closes together with the panel's window.
	/// </summary>
	private void ShowConstraints()
	{
		if (_constraintWindow != null)
		{
			_constraintWindow.BringToFront();
			return;
		}

		var panel = ParentWindow;
		_constraintWindow = SketchConstraintTable.ShowWindow(_canvas, panel);
		// The reference is cleared on close, so the next click opens a fresh window instead of
		// raising a closed one.
		_constraintWindow.Closed += (s, args) => _constraintWindow = null;
		if (panel != null)
			panel.Closed += (s, args) => _constraintWindow?.Close();
	}

	private void MouseDwellHandler(object? sender, MouseDwellEventArgs e)
	{
		if (RowAt(e.ControlPoint) is { } row)
		{
			UI.Tooltip.Frame.Show(
				SketchButtons.CodeIcon,
				row.Code,
				"A component output class. Click to select all relevant entities, or double click to rename it.");
			return;
		}

		if (ButtonAt(e.ControlPoint) is not { } button)
			return;
		// The header leaves out the brackets when a button has no shortcut.
		var header = button.Shortcut.Length == 0 ? button.Name : $"{button.Name} ({button.Shortcut})";
		UI.Tooltip.Frame.Show(button.Icon, header, button.Info, button.Selections);
	}

	/// <summary>
	/// Fills in the rows under the output summary, from <paramref name="y"/> down some
	/// way above the foot of the panel where the degrees of freedom link goes. When
	/// there are more codes than fit, the rest collapse into a "+N more" line.
	/// </summary>
	private void LayoutRows(float y)
	{
		_rows = Array.Empty<Row>();
		_more = 0;
		if (!_canvas.OutputMode)
			return;

		var width = Width - ButtonHeight;
		_rowsTitle = new RectangleF(Margin, y, width, TitleHeight);
		y += TitleHeight;

		var all = _canvas.OutputSummary();
		// The bottom stops above the degrees of freedom line drawn at the foot, using the same
		// "Xg" height as that line.
		var bottom = Height - Margin - LabelFont.MeasureString("Xg").Height - Gap;
		// This is clamped at zero so a panel too short for any row never produces a negative count
		// for Take.
		var fit = Math.Max(0, (int)Math.Floor((bottom - y) / RowHeight));
		// When the codes overflow, one fitting line is given up to the "+N more" line. For
		// example, with fit = 5 and 7 codes, 4 rows are shown and the fifth line reads "+3 more".
		// With 5 codes, all 5 are shown and there is no such line.
		var shown = all.Length <= fit ? all.Length : Math.Max(0, fit - 1);

		_rows = all.Take(shown)
		           .Select((row, i) => new Row(row.Code, row.Measure, row.Count, new RectangleF(Margin, y + i * RowHeight, width, RowHeight)))
		           .ToArray();
		_more = all.Length - shown;
		_moreFrame = new RectangleF(Margin, y + shown * RowHeight, width, RowHeight);
	}

	private Row? RowAt(PointF point) => _rows.FirstOrDefault(row => row.Frame.Contains(point));

	private void MouseDoubleClickHandler(object? sender, MouseEventArgs e)
	{
		if (e.Buttons != MouseButtons.Primary || RowAt(e.Location) is not { } row)
			return;

		e.Handled = true;
		// This is paired with EndValueEdit in the editor callbacks below.
		_canvas.BeginValueEdit(); // The rename is one history step, however long it takes to type.

		// An inline editor over the row.
		var rectangle = Map(row.Frame, CoordinateSystem.Control, CoordinateSystem.Content);
		var editor = new InlineEditor(
			this,
			rectangle,
			row.Code,
			text => _canvas.PreviewRename(row.Code, text),
			() => _canvas.EndValueEdit(false),
			false,
			true);
		// Closing the editor always ends the value edit with true. The cancel callback ends it
		// with false.
		editor.Closed += (s, args) => _canvas.EndValueEdit(true);
		editor.Show();
	}

	/// <summary>
	/// The rows under the output summary: the title, one row per code, and a line saying
	/// how many more there are when they do not all fit, or that there are none yet.
	/// The row under the cursor is highlighted.
	/// </summary>
	private void DrawRows(Graphics g, Color ink)
	{
		if (!_canvas.OutputMode)
			return;

		g.DrawTextInFrame(TitleFont, ink.WithA(0.5f), "OUTPUTS", _rowsTitle, TextAlignment.Left);
		foreach (var row in _rows)
		{
			if (string.Equals(row.Code, _hoverCode, StringComparison.Ordinal))
			{
				using var path = row.Frame.ToRoundedRectangle(4f);
				g.FillPath(ink.WithA(0.07f), path);
			}

			var inset = row.Frame.AdjustSides(-ButtonInset, 0);
			g.DrawTextInFrame(LabelFont, ink, row.Code, inset, TextAlignment.Left);

			var plural = row.Count == 1 ? string.Empty : "s";
			// Kind is null when a code mixes kinds, and that case is drawn in red instead of as a
			// count.
			var description = row.Kind is { } kind ? $"{row.Count} {kind.ToString().ToLowerInvariant()}{plural}" : "mixed kinds";
			g.DrawTextInFrame(LabelFont, row.Kind is null ? OpenColor.Red8 : ink.WithA(0.45f), description, inset, TextAlignment.Right);
		}

		var more = _more > 0
			? $"+{_more} more"
			: _rows.Length == 0 ? "No codes yet" : null;
		if (more != null)
			g.DrawTextInFrame(LabelFont, ink.WithA(0.45f), more, _moreFrame.AdjustSides(-ButtonInset, 0), TextAlignment.Left);
	}

	/// <summary>
	/// Right click on a button starts recording its shortcut: the next key becomes
	/// <paramref name="button"/>'s shortcut (Esc or Del clears it), and a second right
	/// click on the same button resets it. A right click on anything else stops a
	/// pending recording.
	/// </summary>
	private void RightClick(SketchButton? button)
	{
		if (button == null)
		{
			StopRecording();
			return;
		}

		// A second right click on the recording button restores the default shortcut instead of
		// waiting for a key.
		if (ReferenceEquals(button, _recording))
		{
			SketchShortcuts.Current.Reset(button.Id);
			ShortcutsChanged();
			StopRecording();
			return;
		}

		_recording = button;
		// Recording needs keyboard focus, so losing focus stops it through the LostFocus handler.
		Focus(); // Keys must come here while recording.
		Invalidate();
	}

	private void StopRecording()
	{
		if (_recording == null)
			return;
		_recording = null;
		Invalidate();
	}

	private void KeyDownHandler(object? sender, KeyEventArgs e)
	{
		// When not recording, keys pass through to the canvas, so canvas shortcuts also work while
		// this panel has focus.
		if (_recording == null)
		{
			_canvas.HandleKey(e);
			return;
		}

		e.Handled = true;
		// A lone modifier press is swallowed so that a combination like Ctrl+K can still be
		// recorded.
		if (SketchShortcuts.IsModifier(e.Key))
			return;

		// A plain H ends recording without changing the shortcut.
		if (e.KeyData == Keys.H)
		{
			StopRecording();
			return;
		}

		if (e.KeyData == Keys.Escape || e.KeyData == Keys.Delete)
		{
			// Esc or Del clears the shortcut.
			SketchShortcuts.Current.Set(_recording.Id, Keys.None);
			ShortcutsChanged();
			StopRecording();
			return;
		}

		// A reserved key is ignored and recording stays active, waiting for another key.
		if (SketchShortcuts.IsReserved(e.KeyData))
			return;

		SketchShortcuts.Current.Set(_recording.Id, e.KeyData);
		ShortcutsChanged();
		StopRecording();
	}

	/// <summary>
	/// The panel widens when a shortcut no longer fits.
	/// </summary>
	private void ShortcutsChanged()
	{
		IdealWidth = ComputeIdealWidth();
		// The panel only ever grows here. A shorter shortcut leaves the current width alone.
		if (Width < IdealWidth)
			Width = IdealWidth;
		Invalidate();
	}

	private void DrawHandler(object? sender, ControlDrawEventArgs e)
	{
		// Layout is redone on every paint, so frames follow the current Width, the current mode
		// and the current output codes. Hit testing between paints uses the frames from the last
		// paint.
		Layout();
		var g = e.Graphics.Control;
		var ink = SystemColors.ControlText;

		using (var pen = new Pen(ink.WithA(0.15f)))
			g.DrawLine(pen, new PointF(0.5f, 0), new PointF(0.5f, Height)); // Divides it from the canvas.

		foreach (var section in Sections)
		{
			g.DrawTextInFrame(TitleFont, ink.WithA(0.5f), section.Title.ToUpperInvariant(), section.TitleFrame, TextAlignment.Left);
			foreach (var button in section.Buttons)
				DrawButton(g, button, ink);
		}

		DrawRows(g, ink);

		var freedom = _canvas.Freedom;
		var text = freedom == 1 ? "1 degree of freedom left" : $"{freedom} degrees of freedom left";
		// The link frame comes from the measured text, so clicks and hover only register over the
		// text that was actually drawn.
		_linkFrame = g.DrawAnchoredText(LabelFont, ink.WithA(_hoverLink ? 0.85f : 0.55f), text,
			TextAnchor.LowerLeft, new PointF(Margin, Height - Margin));
		if (_hoverLink)
		{
			using var pen = new Pen(ink.WithA(0.85f));
			g.DrawLine(pen, new PointF(_linkFrame.Left, _linkFrame.Bottom - 1.5f), new PointF(_linkFrame.Right, _linkFrame.Bottom - 1.5f));
		}
	}

	/// <summary>
	/// An orange outline marks the active tool; a dashed orange outline marks the
	/// button whose shortcut is being recorded.
	/// </summary>
	private void DrawButton(Graphics g, SketchButton button, Color ink)
	{
		var enabled = IsEnabled(button);
		var active = IsActive(button);
		// A disabled button shows no hover outline.
		var hover = enabled && ReferenceEquals(button, _hover);
		var recording = ReferenceEquals(button, _recording);

		using (var path = button.Frame.ToRoundedRectangle(4))
		{
			g.FillPath(OsColours.WindowBackground.WithA(enabled ? 1 : 0.5f), path);
			if (recording)
			{
				using var pen = new Pen(OpenColor.Orange6, 2) { DashStyle = new DashStyle(0, 2f, 1.5f) };
				g.DrawPath(pen, path);
			}
			else
			{
				using var pen = new Pen(active ? OpenColor.Orange6 : ink.WithA(hover ? 0.4f : 0.18f), active ? 2 : 1);
				g.DrawPath(pen, path);
			}
		}

		var inset = button.Frame.AdjustSides(-ButtonInset, 0);
		g.DrawTextInFrame(LabelFont, ink.WithA(enabled ? 1 : 0.35f), button.Name, inset, TextAlignment.Left);
		g.DrawTextInFrame(LabelFont, ink.WithA(enabled ? 0.45f : 0.2f), button.Shortcut, inset, TextAlignment.Right);
	}

	/// <summary>
	/// One output code row: the code, its kind (none when mixed), how many entities
	/// carry it, and where it is drawn.
	/// </summary>
	private sealed class Row(string code, SketchOutputKind? kind, int count, RectangleF frame)
	{
		public string Code { get; } = code;
		public SketchOutputKind? Kind { get; } = kind;
		public int Count { get; } = count;
		public RectangleF Frame { get; } = frame;
	}
}
