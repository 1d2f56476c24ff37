using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// The sketch's <b>documentation figure</b> editor: a script box beside a preview of the figure it
/// renders — the sketch solved through the script's steps (see <see cref="SketchFigureScript"/>) and
/// played back step by step.
/// </summary>
internal sealed class SketchFigureForm : Form
{
    public SketchFigureForm(Func<Sketch> sketch, string script)
    {
        _sketch = sketch ?? throw new ArgumentNullException(nameof(sketch));
        Title = "Documentation Figure";
        ShowInTaskbar = false;
        Minimizable = false;
        Resizable = true;
        Size = new Size(1000, 520);
        MinimumSize = new Size(600, 300);

        _text = new TextArea
        {
            Text = script ?? string.Empty,
            // A plain monospaced view: no tabs, no soft wrap.
            Font = StandardFonts.Mono(),
            AcceptsTab = false,
            Wrap = false
        };
        _text.TextChanged += TextChangedHandler;
        _problems = new Label { TextColor = OpenColor.Red8, Wrap = WrapMode.Word };
        var hint = new Label
        {
            Text = Hint,
            TextColor = SystemColors.DisabledText,
            Wrap = WrapMode.Word
        };
        _preview = new Drawable { BackgroundColor = SystemColors.Control };
        _preview.Paint += PaintHandler;

        // Latest-wins solving, off the UI thread, started once edits settle.
        _settle = new UITimer { Interval = 0.3 };
        _settle.Elapsed += (_, _) =>
        {
            _settle.Stop();
            Refresh();
        };
        // The animation's own clock: each step is displayed for its own time, so the holds and eased
        // moves play at their real wall-clock beats rather than one frame-rate's worth.
        _player = new UITimer();
        _player.Elapsed += PlayHandler;

        var entry = new TableLayout
        {
            Spacing = new Size(4, 4),
            Rows =
            {
                new TableRow(_text) { ScaleHeight = true },
                _problems,
                hint
            }
        };
        Content = new Splitter
        {
            Orientation = Orientation.Horizontal,
            Position = 380,
            FixedPanel = SplitterFixedPanel.Panel1,
            Panel1 = new Panel { Content = entry, Padding = new Padding(6) },
            Panel2 = _preview
        };

        Shown += (_, _) => Refresh();
        Closed += (_, _) =>
        {
            _solving?.Cancel();
            _settle.Stop();
            _player.Stop();
        };
    }

    /// <summary>The script the user typed. Assigning replaces the box — and draws the result.</summary>
    public string Script
    {
        get => _text.Text ?? string.Empty;
        set
        {
            // An equal value skips the assignment, so TextChanged does not fire and no redraw is
            // queued.
            if (Script == (value ?? string.Empty))
            {
                return;
            }

            _text.Text = value ?? string.Empty;
        }
    }

    /// <summary>Raised whenever the script text changes, before the redraw is queued.</summary>
    public event EventHandler? ScriptChanged;

    /// <summary>The sketch changed under the figure: queues a redraw once edits settle.</summary>
    public void SketchUpdated()
    {
        // Stop then Start restarts the 0.3 s wait, so a burst of edits solves once, 0.3 s after
        // the last.
        _settle.Stop();
        _settle.Start();
    }

    void TextChangedHandler(object? sender, EventArgs e)
    {
        ScriptChanged?.Invoke(this, EventArgs.Empty);
        SketchUpdated();
    }

    void Refresh()
    {
        // The earlier solve is cancelled, so its result is dropped when it returns late.
        _solving?.Cancel();
        var solving = new CancellationTokenSource();
        _solving = solving;
        // The sketch and script are read here on the UI thread, and the background solve gets only
        // these values.
        var sketch = _sketch();
        var script = SketchFigureScript.Parse(Script);
        var token = solving.Token;
        Task.Run(() => SketchFigureFrames.Solve(sketch, script, token), token).ContinueWith(
            task => Application.Instance.AsyncInvoke(() =>
            {
                // A superseded solve or a closed window discards the result.
                if (token.IsCancellationRequested || IsDisposed)
                {
                    return;
                }

                if (task.IsFaulted)
                {
                    var error = task.Exception?.GetBaseException();
                    Logger.Add(error, nameof(SketchFigureForm) + "." + nameof(Refresh));
                    // A failed solve still shows the parse problems, along with the failure
                    // message.
                    Present(script, null, error?.Message);
                }
                else if (!task.IsCanceled)
                {
                    Present(script, task.Result, null);
                }
            }), TaskScheduler.Default);
    }

    void Present(SketchFigureScript script, SketchFigureFrames? frames, string? failure)
    {
        var problems = script.Problems.ToList();
        if (frames is not null)
        {
            problems.AddRange(frames.Problems);
        }

        if (failure is not null)
        {
            problems.Add(failure);
        }

        _problems.Text = string.Join("\n", problems);
        _player.Stop();
        _script = script;
        if (frames is null)
        {
            _views = [];
            _timeline = [];
        }
        else
        {
            _views = frames.Views(script.Size, 16, Painter.SketchFigureFont,
                Colors.White, Colors.Black);
            _timeline = frames.Timeline;
        }

        _step = 0;
        // Playback restarts at step 0 so each new result plays from the start.
        Play();
        _preview.Invalidate();
    }

    void Play()
    {
        // A timeline of zero or one step is drawn as it stands, with no timer.
        if (_timeline.Length < 2)
        {
            return;
        }

        // Each step's time sets the delay before the next step, held at no less than 1 ms; 1200
        // gives 1.2 s.
        _player.Interval = Math.Max(1, _timeline[_step].Millis) / 1000.0;
        _player.Start();
    }

    void PlayHandler(object? sender, EventArgs e)
    {
        _player.Stop();
        if (_timeline.Length < 2)
        {
            return;
        }

        // The step wraps to 0 after the last, so the figure loops.
        _step = (_step + 1) % _timeline.Length;
        _preview.Invalidate();
        Play();
    }

    void PaintHandler(object? sender, PaintEventArgs e)
    {
        if (_script is null || _timeline.Length == 0 || _views.Length == 0)
        {
            return;
        }

        // The frame fitted to the area, aspect kept, centred, and white behind it — the image's own
        // background, so the figure reads as it will land in the manual.
        var size = _script.Size;
        // 12 is the margin on every side, so 24 comes off each dimension.
        var area = new RectangleF(12, 12, _preview.Width - 24, _preview.Height - 24);
        if (area.Width < 1 || area.Height < 1)
        {
            return;
        }

        // The smaller scale fits both sides: a 500 by 300 frame in a 1000 by 300 area scales by 1.
        float scale = Math.Min(area.Width / size.Width, area.Height / size.Height);
        float left = area.Center.X - scale * size.Width / 2;
        float top = area.Center.Y - scale * size.Height / 2;
        var graphics = e.Graphics;
        using (graphics.SaveTransformState())
        {
            graphics.TranslateTransform(left, top);
            graphics.ScaleTransform(scale);
            var frame = new RectangleF(0, 0, size.Width, size.Height);
            // Clipped, so the sketch's own half-stroke cannot spill past the frame.
            graphics.SetClip(frame);
            graphics.Clear(Colors.White);
            SketchPainter.Draw(Context.CreateFromGraphics(graphics, Colors.White),
                _views[_timeline[_step].View], out _, out _);
            graphics.ResetClip();
            graphics.DrawRectangle(new Color(0f, 0f, 0f, 0.3f), frame); // the page boundary
        }
    }

    const string Hint = "size 500 300  ·  hold 0.5  ·  move Corner to (4, 2.5) over 1.2 ease  ·  "
        + "move (6, 3) to (4, 2.5) over 1.2  ·  move Span to 60 over 1  ·  bounce over 0.8 ease";

    readonly Func<Sketch> _sketch;
    readonly TextArea _text;
    readonly Label _problems;
    readonly Drawable _preview;
    readonly UITimer _settle;
    readonly UITimer _player;
    CancellationTokenSource? _solving;
    SketchFigureScript? _script;     // what was last drawn, for the frame's size
    SketchView[] _views = [];
    (int View, int Millis)[] _timeline = [];
    int _step;
}
