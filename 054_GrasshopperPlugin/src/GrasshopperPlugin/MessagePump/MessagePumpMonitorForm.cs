/*
 * A single-instance window, owned by Rhino's main window, that charts MessagePumpMonitor's state
 * live and lets the user start or stop it, reset it, print a report, and set its threshold and
 * sent-message hook. A 0.25 s UI timer drains the monitor's deferred work and invalidates the
 * canvas, and the monitor's EpisodesChanged event also invalidates it. Each paint takes one
 * snapshot and draws a header above a three-by-two grid of panels from it, so all panels show the
 * same moment. Closing the window stops the timer, unsubscribes from the event and clears the
 * static instance, so ShowOrRaise or Toggle later build a new window.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Colour;
using Rhino;
using Rhino.UI;

namespace GrasshopperPlugin.MessagePump;

/// <summary>
/// Window for <see cref="MessagePumpMonitor"/>. Charts the numbers live instead of printing them.
/// </summary>
internal sealed class MessagePumpMonitorForm : Form
{
	/// <summary>
	/// Colour for the starved heading and detail line, the histogram threshold marker and episodes
	/// that are still open.
	/// </summary>
	static readonly Color Alarm = Colors.Crimson;

	/// <summary>
	/// The open window, or null; set in ShowOrRaise and cleared by the Closed handler attached
	/// there.
	/// </summary>
	static MessagePumpMonitorForm? _instance;

	readonly Drawable _canvas;
	readonly UITimer _timer;
	readonly Button _monitorButton;
	readonly NumericStepper _threshold;
	readonly CheckBox _sent;

	public static bool IsOpen => _instance is not null;

	public static void ShowOrRaise()
	{
		if (_instance is null)
		{
			_instance = new MessagePumpMonitorForm();
			// Without this reset, a later ShowOrRaise would try to raise a window that has already
			// been closed.
			_instance.Closed += (_, _) => _instance = null;
			_instance.Show();
		}
		else
		{
			_instance.BringToFront();
		}
	}

	public static void Toggle()
	{
		if (_instance is not null)
			_instance.Close();
		else
			ShowOrRaise();
	}

	MessagePumpMonitorForm()
	{
		_canvas = new Drawable();
		// Eto intervals are in seconds, so the canvas refreshes four times per second.
		_timer = new UITimer { Interval = 0.25 };
		_monitorButton = new Button();
		// Thresholds run from 100 ms to 600000 ms in 100 ms steps.
		_threshold = new NumericStepper { MinValue = 100, MaxValue = 600000, Increment = 100, DecimalPlaces = 0, Width = 90 };
		_sent = new CheckBox { Text = "Count sent messages" };

		Title = "Message Pump Monitor";
		ClientSize = new Size(1080, 860);
		MinimumSize = new Size(700, 500);
		ShowInTaskbar = false;
		Owner = RhinoEtoApp.MainWindowForOwner;

		// A failed Start reports its reason through error, which goes to the command line; the
		// button label is refreshed either way.
		_monitorButton.Click += (_, _) =>
		{
			if (MessagePumpMonitor.IsRunning)
				MessagePumpMonitor.Stop();
			else if (!MessagePumpMonitor.Start(out string? error))
				RhinoApp.WriteLine(error);
			UpdateControls();
		};
		var resetButton = new Button { Text = "Reset" };
		resetButton.Click += (_, _) => MessagePumpMonitor.Reset();
		var reportButton = new Button { Text = "Report to command line" };
		reportButton.Click += (_, _) => MessagePumpMonitor.WriteReport(s => RhinoApp.WriteLine(s));

		// The controls take the monitor's current values before their change handlers are
		// attached, so this setup writes nothing back.
		_threshold.Value = MessagePumpMonitor.ThresholdMs;
		_threshold.ValueChanged += (_, _) => MessagePumpMonitor.ThresholdMs = (int)_threshold.Value;
		_sent.Checked = MessagePumpMonitor.HookSentMessages;
		// Checked is a nullable bool; comparing with true turns an indeterminate state into false.
		_sent.CheckedChanged += (_, _) => MessagePumpMonitor.HookSentMessages = _sent.Checked == true;

		var controls = new StackLayout
		{
			Orientation = Orientation.Horizontal,
			Spacing = 8,
			VerticalContentAlignment = VerticalAlignment.Top,
			Items =
			{
				_monitorButton,
				resetButton,
				reportButton,
				new Label { Text = "Threshold (ms)" },
				_threshold,
				_sent,
			},
		};

		// Paint always redraws the whole canvas from its origin, whatever area was invalidated.
		_canvas.Paint += (_, e) => Draw(e.Graphics, new RectangleF(PointF.Empty, _canvas.Size));

		Content = new TableLayout
		{
			Padding = 8,
			Spacing = new Size(8, 8),
			Rows =
			{
				new TableRow(controls),
				new TableRow(_canvas) { ScaleHeight = true },
			},
		};

		_timer.Elapsed += (_, _) =>
		{
			// Each tick drains first and then invalidates, so the paint that follows takes a
			// snapshot after the drain.
			MessagePumpMonitor.DrainDeferred();
			_canvas.Invalidate();
		};
		MessagePumpMonitor.EpisodesChanged += EpisodesChangedHandler;
		// The timer runs only while the window is shown; Closed stops it.
		Shown += (_, _) => _timer.Start();
		Closed += (_, _) =>
		{
			_timer.Stop();
			// Detaching here leaves the monitor's event with no reference to the closed form.
			MessagePumpMonitor.EpisodesChanged -= EpisodesChangedHandler;
		};

		UpdateControls();
	}

	void EpisodesChangedHandler(object? sender, EventArgs e)
	{
		_canvas.Invalidate();
	}

	void UpdateControls()
	{
		_monitorButton.Text = MessagePumpMonitor.IsRunning ? "Stop monitoring" : "Start monitoring";
	}

	/// <summary>
	/// Refreshing the button label on every paint keeps it right even when the monitor is started
	/// or stopped from elsewhere.
	/// </summary>
	void Draw(Graphics g, RectangleF bounds)
	{
		var fg = SystemColors.ControlText;
		g.FillRectangle(SystemColors.ControlBackground, bounds);
		UpdateControls();

		// One snapshot per paint, passed to every panel, so header and charts agree.
		var s = MessagePumpMonitor.TakeSnapshot(12);

		RectangleF frame = bounds;
		frame.Inflate(-8, -8);
		// The header takes a fixed 74 px; the rest is shared by the chart rows.
		frame.SplitVertical(frame.Top + 74, out var header, out var rest);
		DrawHeader(g, header, s, fg);

		// Three chart rows below the header.
		const int rows = 3;
		// For a 600 px remainder each row is 200 px: the first split is at rest.Top + 200, and the
		// remaining 400 px is split again at its own top + 200.
		float rowHeight = rest.Height / rows;
		rest.SplitVertical(rest.Top + rowHeight, out var top, out var lower);
		lower.SplitVertical(lower.Top + rowHeight, out var middle, out var bottom);

		SplitColumns(top, out var msgs, out var disp);
		SplitColumns(middle, out var wins, out var drivers);
		SplitColumns(bottom, out var hist, out var episodes);

		DrawMessageBars(g, msgs, s, fg);
		DrawDispatcherBars(g, disp, s, fg);

		DrawWindowBars(g, wins, s, fg);
		DrawRedrawDriverBars(g, drivers, s, fg);

		DrawLatencyHistogram(g, hist, s, fg);
		DrawEpisodes(g, episodes, s, fg);
	}

	/// <summary>
	/// Drops 10 px at the bottom as a gap between rows, then halves the width with a 12 px gutter;
	/// a 1000 px row gives columns 0–494 and 506–1000.
	/// </summary>
	static void SplitColumns(RectangleF row, out RectangleF left, out RectangleF right)
	{
		row.Height -= 10;
		row.SplitHorizontal(row.Left + row.Width * 0.5f, out left, out right);
		left.Width -= 6;
		right.X += 6;
		right.Width -= 6;
	}

	static void DrawHeader(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var mono = StandardFonts.Mono();
		var sans = StandardFonts.Sans(default, FontStyle.Bold);
		float y = frame.Top;

		// A PendingSinceMs of zero means no repaint is pending. Example: now 10000, pending since
		// 9200, threshold 500 gives pending 800, so the heading turns to the alarm state.
		long pending = s.PendingSinceMs == 0 ? 0 : s.NowMs - s.PendingSinceMs;
		bool starved = s.Running && pending >= s.ThresholdMs;
		// Time since the pump was last seen, shown only while monitoring.
		long silent = s.Running ? s.NowMs - s.LastPumpMs : 0;
		string heading = s.Running ? "Monitoring the Rhino UI thread" : "Monitor is off";
		if (starved)
			heading += "  -  VIEWPORT REPAINT STARVED";
		g.DrawAnchoredText(sans, starved ? Alarm : fg, heading, TextAnchor.UpperLeft, new PointF(frame.Left, y));
		y += 18;

		string line1 = $"threshold {s.ThresholdMs} ms | retrieved {s.TotalMessages} ({s.RetrievedLastSecond}/s) | sent {s.TotalSent} ({s.TotalSentCrossThread} cross-thread){(s.SentHooked ? "" : ", sent hook off")} | viewports {s.ViewportCount}";
		g.DrawAnchoredText(mono, fg, line1, TextAnchor.UpperLeft, new PointF(frame.Left, y));
		y += 15;

		string line2 = $"last viewport WM_PAINT {(s.LastPaintMs == 0 ? "never" : $"{s.NowMs - s.LastPaintMs} ms ago")} | viewport dirty: {(s.ViewportDirty ? "yes" : "no")}{(s.PendingSinceMs == 0 ? "" : $", pending {pending} ms")} | pump silent {silent} ms | capture: {s.Capture}";
		g.DrawAnchoredText(mono, starved ? Alarm : fg, line2, TextAnchor.UpperLeft, new PointF(frame.Left, y));
		y += 15;

		string line3 = s.DispatcherHooked
			? $"WPF Dispatcher operations {s.DispatcherTotal} ({s.DispatcherLastSecond}/s)"
			: $"WPF Dispatcher probe not attached{(string.IsNullOrEmpty(s.DispatcherError) ? "" : ": " + s.DispatcherError)}";
		g.DrawAnchoredText(mono, fg, line3, TextAnchor.UpperLeft, new PointF(frame.Left, y));
	}

	/// <summary>
	/// The message counts come from the current pending repaint if it has any, otherwise from the
	/// last starvation episode in the array with counts, otherwise from the totals since start.
	/// </summary>
	static void DrawMessageBars(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var counts = s.TopTotal;
		string caption = "All messages retrieved since the monitor started";

		if (s.PendingSinceMs != 0 && s.TopPending.Length > 0)
		{
			counts = s.TopPending;
			caption = $"Retrieved while the current viewport repaint has been pending ({s.NowMs - s.PendingSinceMs} ms)";
		}
		else
		{
			var lastStarvation = s.Episodes.LastOrDefault(e => e.Kind == EpisodeKind.PaintStarved && e.Top.Length > 0);
			if (lastStarvation != null)
			{
				counts = lastStarvation.Top;
				caption = $"Retrieved during the last starvation episode ({lastStarvation.DurationMs(s.NowMs)} ms)";
			}
		}

		var bars = new System.Collections.Generic.List<Bar>(counts.Length);
		// Each (message, count) pair becomes a bar labelled by Win32MessageNames.
		foreach (var (message, count) in counts)
			bars.Add(new Bar { Label = Win32MessageNames.Get(message), Value = count, ValueText = $"{count:N0}" });

		DrawBarList(g, frame, caption, bars, 0.42f, fg, "nothing retrieved yet");
	}

	static void DrawDispatcherBars(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var bars = new System.Collections.Generic.List<Bar>(s.TopDispatcher.Length);
		// The bar length follows the count alone; total run time appears only in the value text.
		foreach (var (name, count, totalMs) in s.TopDispatcher)
			bars.Add(new Bar { Label = name, Value = count, ValueText = $"{count:N0}  {totalMs:N0} ms" });
		string caption = s.DispatcherHooked ? "WPF Dispatcher operations by handler (count, total run time)" : "WPF Dispatcher operations (probe not attached)";
		DrawBarList(g, frame, caption, bars, 0.62f, fg, s.DispatcherHooked ? "no operations yet" : "not available");
	}

	static void DrawWindowBars(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var bars = new System.Collections.Generic.List<Bar>(s.TopWindows.Length);
		foreach (var (name, count) in s.TopWindows)
			bars.Add(new Bar { Label = name, Value = count, ValueText = $"{count:N0}" });
		DrawBarList(g, frame, "Retrieved messages by target window class", bars, 0.55f, fg, "nothing retrieved yet");
	}

	static void DrawRedrawDriverBars(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var bars = new System.Collections.Generic.List<Bar>(s.TopRedrawDrivers.Length);
		foreach (var (name, count) in s.TopRedrawDrivers)
			bars.Add(new Bar { Label = name, Value = count, ValueText = $"{count:N0}" });
		string caption = $"Grasshopper canvas: who asks for redraws ({s.CanvasTimerRedraws} scheduled redraws fired)";
		DrawBarList(g, frame, caption, bars, 0.62f, fg, "no redraw requests recorded");
	}

	/// <summary>
	/// One chart row: Value sets bar length and colour, ValueText is drawn right of the bar.
	/// </summary>
	struct Bar
	{
		public string Label;
		public double Value;
		public string ValueText;
	}

	/// <summary>
	/// A bar chart that wraps its rows in a frame and truncates long labels from the left,
	/// so that a cramped panel keeps the end of each label and its numbers in place.
	/// </summary>
	static void DrawBarList(Graphics g, RectangleF frame, string caption, System.Collections.Generic.List<Bar> bars, float labelFraction, Color fg, string emptyText)
	{
		var sans = StandardFonts.Sans(default, FontStyle.Bold);
		var mono = StandardFonts.Mono();
		g.DrawAnchoredText(sans, fg, caption, TextAnchor.UpperLeft, frame.TopLeft);
		// The caption takes 20 px above the outlined frame.
		frame.Y += 20;
		frame.Height -= 20;
		g.DrawRectangle(fg.WithA(0.25f), frame);

		if (bars.Count == 0)
		{
			g.DrawTextInFrame(mono, fg.WithA(0.6f), emptyText, frame, TextAlignment.Center);
			return;
		}

		// Twelve rows share the frame height.
		float y = Math.Max(10, (frame.Height - 8) / 12);
		float barHeight = Math.Max(6, y - 4);

		// Reserve room for the widest value text to the right of the bars.
		float valueWidth = 0;
		foreach (var bar in bars)
			valueWidth = Math.Max(valueWidth, g.MeasureString(mono, bar.ValueText).Width);

		float labelArea = frame.Width * labelFraction;
		float x = frame.Left + labelArea + 8;
		// Bars span the gap between the label column and the widest value text, with at least 10
		// px.
		float maxLength = Math.Max(10, frame.Right - x - valueWidth - 12);
		double maxValue = 0;
		foreach (var bar in bars)
			maxValue = Math.Max(maxValue, bar.Value);
		// Remapping to at least 1 keeps the colour range non-empty when every value is zero.
		var gradient = StandardGradients.Matter.Remap(0, Math.Max(1, maxValue));

		// Average glyph width from ten W's decides how many label characters fit, with no fewer
		// than 8.
		float charWidth = Math.Max(5, g.MeasureString(mono, "WWWWWWWWWW").Width / 10);
		int labelChars = Math.Max(8, (int)((labelArea - 8) / charWidth));

		float ty = frame.Top + 4;
		// Bars past the twelfth are not drawn.
		for (int i = 0; i < bars.Count && i < 12; i++)
		{
			var bar = bars[i];

			string label = bar.Label;
			// With labelChars 10, "ABCDEFGHIJKLMNOP" becomes "…HIJKLMNOP": the ellipsis plus the
			// last 9 characters.
			if (label.Length > labelChars)
				label = "…" + label.Substring(label.Length - (labelChars - 1));

			float centre = ty + y * 0.5f;
			g.DrawAnchoredText(mono, fg, label, TextAnchor.CentreLeft, new PointF(frame.Left + 4, centre));

			// Lengths scale against the largest value; the 1 px minimum keeps zero-count rows
			// visible.
			float length = maxValue > 0 ? (float)(maxLength * bar.Value / maxValue) : 0;
			RectangleF r = new RectangleF(x, centre - barHeight * 0.5f, Math.Max(1, length), barHeight);
			var colour = gradient.ColourAt(bar.Value);
			g.FillRectangle(colour, r);
			g.DrawRectangle(colour.Darken(0.3f), r);
			g.DrawAnchoredText(mono, fg, bar.ValueText, TextAnchor.CentreLeft, new PointF(r.Right + 4, centre));
			ty += y;
		}
	}

	/// <summary>
	/// How long viewport redraws are postponed. A healthy pump keeps this near zero; the
	/// distribution shows whether stalls are rare-but-catastrophic or constant background.
	/// </summary>
	static void DrawLatencyHistogram(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var sans = StandardFonts.Sans(default, FontStyle.Bold);
		var mono = StandardFonts.Mono();
		g.DrawAnchoredText(sans, fg, $"Viewport dirty to WM_PAINT, ms ({s.PaintWaits.Length} samples)", TextAnchor.UpperLeft, frame.TopLeft);
		frame.Y += 20;
		frame.Height -= 20;
		g.DrawRectangle(fg.WithA(0.25f), frame);

		// At least two samples are needed before a histogram is built.
		if (s.PaintWaits.Length < 2)
		{
			g.DrawTextInFrame(mono, fg.WithA(0.6f), "not enough samples yet", frame, TextAlignment.Center);
			return;
		}

		int[] ms = new int[s.PaintWaits.Length];
		for (int i = 0; i < ms.Length; i++)
			ms[i] = (int)Math.Min(int.MaxValue, Math.Round(s.PaintWaits[i]));

		var hist = Histogram.Create(ms);
		if (hist.BucketCount == 0 || hist.Highest == 0)
		{
			g.DrawTextInFrame(mono, fg.WithA(0.6f), "no histogram", frame, TextAlignment.Center);
			return;
		}

		var plot = frame;
		plot.Inflate(-6, -6);
		// Leaves 16 px under the plot for the axis labels.
		plot.Height -= 16;

		double lower = hist.LowerLimit;
		// Forcing upper to at least lower + 1 keeps range above zero, so X never divides by zero
		// when all samples are equal.
		double upper = Math.Max(hist.UpperLimit, lower + 1);
		double range = upper - lower;

		// X maps a millisecond value linearly across the plot width; Y scales a count so the
		// tallest bucket reaches the plot top.
		float X(double v) => (float)(plot.Left + (v - lower) / range * plot.Width);
		float Y(int c) => plot.Bottom - plot.Height * c / hist.Highest;

		var gradient = StandardGradients.Matter.Remap(0, hist.Highest);
		for (int i = 0; i < hist.BucketCount; i++)
		{
			var bucket = hist[i];
			if (bucket.Count == 0)
				continue;
			var r = RectangleF.FromSides(X(bucket.Lower), Y(bucket.Count), X(bucket.Upper), plot.Bottom);
			// Buckets wider than 2 px lose 1 px on each side so neighbours stay apart.
			if (r.Width > 2)
				r.Inflate(-1, 0);
			var colour = gradient.ColourAt(bucket.Count);
			g.FillRectangle(colour, r);
			g.DrawRectangle(colour.Darken(0.3f), r);
		}

		// The threshold line is drawn only when it falls strictly inside the histogram range.
		if (s.ThresholdMs > lower && s.ThresholdMs < upper)
		{
			float tx = X(s.ThresholdMs);
			using (var pen = new Pen(Alarm.WithA(0.8f), 1) { DashStyle = DashStyles.Dash })
				g.DrawLine(pen, tx, plot.Top, tx, plot.Bottom);
			g.DrawAnchoredText(mono, Alarm, "threshold", TextAnchor.UpperLeft, new PointF(tx + 3, plot.Top));
		}

		if (!double.IsNaN(hist.Mean) && hist.Mean > lower && hist.Mean < upper)
		{
			float mx = X(hist.Mean);
			g.DrawLine(fg.WithA(0.6f), mx, plot.Top, mx, plot.Bottom);
			g.DrawAnchoredText(mono, fg.WithA(0.8f), $"mean {hist.Mean:0}", TextAnchor.UpperRight, new PointF(mx - 3, plot.Top));
		}

		g.DrawLine(fg.WithA(0.5f), plot.Left, plot.Bottom, plot.Right, plot.Bottom);
		// The left axis label is clamped to no less than zero.
		g.DrawAnchoredText(mono, fg, $"{Math.Max(0, hist.Minimum):0}", TextAnchor.UpperLeft, new PointF(plot.Left, plot.Bottom + 2));
		g.DrawAnchoredText(mono, fg, $"{hist.Maximum:0}", TextAnchor.UpperRight, new PointF(plot.Right, plot.Bottom + 2));
		g.DrawAnchoredText(mono, fg, $"max {hist.Maximum:0} ms, median {hist.Median:0} ms", TextAnchor.UpperMiddle, new PointF(plot.MiddleX, plot.Bottom + 2));
	}

	/// <summary>
	/// Lists the most recent episodes first; ongoing ones are drawn in the alarm colour.
	/// </summary>
	static void DrawEpisodes(Graphics g, RectangleF frame, Snapshot s, Color fg)
	{
		var sans = StandardFonts.Sans(default, FontStyle.Bold);
		var mono = StandardFonts.Mono();

		int starvations = 0;
		int blocks = 0;
		foreach (var e in s.Episodes)
			if (e.Kind == EpisodeKind.PaintStarved) starvations++; else blocks++;
		g.DrawAnchoredText(sans, fg, $"Episodes: {starvations} repaint starvations, {blocks} pump blocks", TextAnchor.UpperLeft, frame.TopLeft);
		frame.Y += 20;
		frame.Height -= 20;
		g.DrawRectangle(fg.WithA(0.25f), frame);

		if (s.Episodes.Length == 0)
		{
			g.DrawTextInFrame(mono, fg.WithA(0.6f), "none detected", frame, TextAlignment.Center);
			return;
		}

		// Lines are 15 px apart; a 156 px frame fits (156 − 6) / 15 = 10, so only the last 10
		// episodes are listed.
		int lines = Math.Max(1, (int)((frame.Height - 6) / 15));
		int firstShown = Math.Max(0, s.Episodes.Length - lines);
		float y = frame.Top + 3;
		// Clipping keeps long descriptions inside the frame; it is reset after the loop.
		g.SetClip(frame);
		for (int i = s.Episodes.Length - 1; i >= firstShown; i--)
		{
			var episode = s.Episodes[i];
			var colour = episode.IsOpen ? Alarm : fg;
			g.DrawAnchoredText(mono, colour, MessagePumpMonitor.Describe(episode, s.NowMs, s.StartedMs), TextAnchor.UpperLeft, new PointF(frame.Left + 4, y));
			y += 15;
		}
		g.ResetClip();
	}
}
