using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Types.Constraints.Consol;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// The <b>Sketch Editor</b> panel: a canvas that draws a profile into a <see cref="Sketch"/>, beside a
/// side panel, and the documentation figure window the canvas asks for.
/// </summary>
public sealed class SketchEditor : Panel
{
    public SketchEditor() : this(null) { }

    /// <summary>
    /// Opens on <paramref name="sketch"/>. The size is a default the layout may replace, never a floor.
    /// </summary>
    internal SketchEditor(Sketch? sketch)
    {
        Canvas = new SketchCanvas(sketch);
        SidePanel = new SketchPanel(Canvas);
        Canvas.SketchChanged += (_, _) =>
        {
            // The open figure is told first, so its preview redraws once edits settle as the
            // sketch changes.
            _figure?.SketchUpdated();
            SketchChanged?.Invoke(this, EventArgs.Empty);
        };
        Canvas.FigureRequested += (_, _) => ShowFigure();
        // Width is 600 for the canvas plus the side panel, and height is at least 500.
        Size = new Size(600 + SidePanel.IdealWidth, Math.Max(500, SidePanel.IdealHeight));
        Content = new TableLayout
        {
            Spacing = Size.Empty,
            Rows = { new TableRow(new TableCell(Canvas, true), new TableCell(SidePanel)) }
        };
    }

    internal SketchCanvas Canvas { get; }
    internal SketchPanel SidePanel { get; }

    /// <summary>
    /// The smallest size the content needs: room for a canvas beside the side panel.
    /// </summary>
    internal Size MinimumContentSize => new(300 + SidePanel.IdealWidth, SidePanel.IdealHeight);

    /// <summary>
    /// The sketch the canvas edits.
    /// </summary>
    internal Sketch Sketch
    {
        get => Canvas.Sketch;
        set => Canvas.Sketch = value;
    }

    public event EventHandler? SketchChanged;

    SketchFigureForm? _figure;
    string _figureScript = string.Empty;

    /// <summary>
    /// The documentation figure's script, handed on to the figure window while it is open.
    /// </summary>
    internal string FigureScript
    {
        get => _figureScript;
        set
        {
            // Null becomes empty, so the getter never returns null.
            _figureScript = value ?? string.Empty;
            if (_figure is not null)
            {
                _figure.Script = _figureScript;
            }
        }
    }

    /// <summary>
    /// Raised when the figure window's script is edited.
    /// </summary>
    internal event EventHandler? FigureScriptChanged;

    void ShowFigure()
    {
        // Only one figure window exists; asking again brings it forward.
        if (_figure is not null)
        {
            _figure.BringToFront();
            return;
        }

        var figure = new SketchFigureForm(() => Sketch, _figureScript) { Owner = ParentWindow };
        figure.ScriptChanged += (_, _) =>
        {
            // The figure's edits are copied back here, so a reopened window starts from the latest
            // script.
            _figureScript = figure.Script;
            FigureScriptChanged?.Invoke(this, EventArgs.Empty);
        };
        // Clearing on close lets the next request open a new window and stops script pushes to a
        // closed one.
        figure.Closed += (_, _) => _figure = null;
        _figure = figure;
        figure.Show();
    }

    internal void CloseFigure() => _figure?.Close();
}
