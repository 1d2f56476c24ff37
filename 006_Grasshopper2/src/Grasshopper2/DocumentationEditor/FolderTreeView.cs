/*
 * Draws a list of folder rows as coloured rounded labels, each indented by its depth and joined to
 * its parent by an elbow line. Rows that carry states get extra labels in a column shared by all
 * such rows. Show replaces the rows, lays out every label once into FolderLabel rectangles, and
 * sets MinimumSize so an enclosing scroller can scroll; painting and hit-testing both read those
 * rectangles. Resting the mouse on a label with no button pressed schedules a tooltip giving the
 * folder's name, whether it exists and its shortened path. Moving off, pressing, leaving or
 * unloading hides the tooltip through HideTooltip, which resets _hovered and _dwell together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.DocumentationEditor
{
  // The folder structure as a tree, each folder indented beneath its parent. A folder that
  // exists is blue, one that would be created is yellow.
  internal sealed class FolderTreeView : Drawable
  {
    /// <summary>
    /// Each label is 22 high, centred in a 28-high row, which leaves 3 px above and below.
    /// </summary>
    const int RowHeight = 28;
    const int LabelHeight = 22;
    const int LabelPadding = 6;   // space on either side of the text
    const int LabelRadius = 4;
    const int Margin = 10;
    const int Indent = 14;        // from each row to its children
    const int StateGap = 6;
    /// <summary>
    /// Longest tooltip path before ShortenStart trims its leading folders.
    /// </summary>
    const int TooltipPathLength = 64;

    static readonly TimeSpan DwellDelay = TimeSpan.FromMilliseconds(200);

    static Color ExistsColour => OpenColor.Create(OpenColor.Family.Blue, 6);
    static Color CreatedColour => OpenColor.Create(OpenColor.Family.Yellow, 6);

    FolderRow[] _rows = new FolderRow[0];
    FolderLabel[] _labels = new FolderLabel[0];
    DelayedMethod? _dwell;
    FolderLabel? _hovered;

    public FolderTreeView() { }

    public void Show(FolderRow[] rows)
    {
      // A null argument is treated as no rows.
      _rows = rows ?? new FolderRow[0];
      _labels = Layout(_rows);
      // The labels were just replaced, so a tooltip still open for an old label would describe the
      // wrong folder.
      HideTooltip();

      // The widest label extends rightwards from its indent, so it decides how wide the tree is.
      float width = 0;
      foreach (var label in _labels)
        width = Math.Max(width, label.Bounds.Right);
      // For example, three rows give a height of 3 * 28 + 2 * 10 = 104, and the width is the
      // rightmost label edge plus 10.
      MinimumSize = new Size((int)Math.Ceiling(width + Margin), _rows.Length * RowHeight + Margin * 2);
      Invalidate();
    }

    /// <summary>
    /// Target rows are bold, which changes the measured width, so layout and painting both get
    /// their font from here.
    /// </summary>
    static Font NameFont(FolderRow row) => StandardFonts.Sans(FontSize.Normal,
      row.Target ? FontStyle.Bold : FontStyle.None);

    static Font StateFont => StandardFonts.Sans(FontSize.Normal, FontStyle.None);

    static float LabelWidth(Font font, string text) =>
      font.MeasureString(text).Width + LabelPadding * 2;

    /// <summary>
    /// The top is 10 + rowIndex * 28 + 3. For example, row 2 starts at y = 69.
    /// </summary>
    static RectangleF LabelBounds(float x, int rowIndex, float width) =>
      new RectangleF(x, Margin + rowIndex * RowHeight + (RowHeight - LabelHeight) / 2f,
        width, LabelHeight);

    static FolderLabel[] Layout(FolderRow[] rows)
    {
      var labels = new List<FolderLabel>();
      // The state column starts past the widest name among rows that have states, plus 12, so
      // state labels line up across rows. For example, a depth-1 name measuring 80 gives 10 + 14 +
      // 80 + 12 = 116.
      float stateColumn = 0;
      foreach (var row in rows)
        if (row.States != null)
          stateColumn = Math.Max(stateColumn, Margin + row.Depth * Indent + LabelWidth(NameFont(row), row.Name));
      stateColumn += StateGap * 2;

      for (int i = 0; i < rows.Length; i++)
      {
        var row = rows[i];
        var font = NameFont(row);
        int x = Margin + row.Depth * Indent;
        labels.Add(new FolderLabel(LabelBounds(x, i, LabelWidth(font, row.Name)),
          row.Name, font, row.Name, row.Path, row.Exists));

        if (row.States == null)
          continue;
        float stateX = stateColumn;
        for (int s = 0; s < row.States.Length; s++)
        {
          string text = row.States[s].ToString();
          float width = LabelWidth(StateFont, text);
          // StatePaths is optional, but StateExists is indexed like States. Without a path, the
          // tooltip title falls back to the state text.
          string? path = row.StatePaths?[s];
          labels.Add(new FolderLabel(LabelBounds(stateX, i, width), text, StateFont,
            NameOfPath(path) ?? text, path, row.StateExists[s]));
          stateX += width + StateGap;
        }
      }
      return labels.ToArray();
    }

    // The folder's own name, as the tooltip titles it.
    static string? NameOfPath(string? path)
    {
      if (string.IsNullOrWhiteSpace(path))
        return null;
      // Trailing separators are trimmed first, because GetFileName of a path ending in a separator
      // returns an empty string. For example, "C:\Docs\Terms\" gives "Terms".
      return Path.GetFileName(path!.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }

    FolderLabel? LabelAt(PointF point)
    {
      // Returns the first label in layout order whose rectangle holds the point, or null over
      // empty space.
      foreach (var label in _labels)
        if (label.Bounds.Contains(point))
          return label;
      return null;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      var g = e.Graphics;
      g.Clear(ProjectWell.WellColour);

      // The lines are drawn before the labels so the bubbles cover the line ends.
      using (var line = new Pen(ProjectWell.WellColour.Contrast(0.4f), 1f))
        for (int i = 0; i < _rows.Length; i++)
        {
          var row = _rows[i];
          if (row.Depth == 0)
            continue;
          int x = Margin + row.Depth * Indent;
          // The corner lies halfway into the parent's indent. For example, depth 2 in row 3 gives
          // x = 38 and corner = 31, with a vertical line from y = 94 (the row top) to 108 (the row
          // middle).
          float corner = x - Indent / 2f;
          float bottom = Margin + i * RowHeight + RowHeight / 2f;

          // An elbow joining the bubble to its parent's bubble: down the shared line, then
          // straight to the bubble's middle.
          g.DrawLine(line, corner, bottom - RowHeight / 2f, corner, bottom);
          g.DrawLine(line, corner, bottom, x, bottom);
        }

      foreach (var label in _labels)
      {
        var colour = label.Exists ? ExistsColour : CreatedColour;
        using (var path = label.Bounds.ToRoundedRectangle(LabelRadius))
          g.FillPath(colour, path);
        // The text colour is derived from the fill, so it stays readable on both blue and yellow.
        g.DrawTextInFrame(label.Font, colour.Contrast(0.85f), label.Text, label.Bounds, TextAlignment.Center);
      }
      base.OnPaint(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // While a button is held, the hit is null, so dragging hides any tooltip.
      var hit = e.Buttons == MouseButtons.None ? LabelAt(e.Location) : null;
      // Staying on the same label keeps the pending timer, so the tooltip is not restarted on
      // every mouse move.
      if (hit == _hovered)
        return;
      HideTooltip();
      _hovered = hit;
      if (_hovered != null)
        _dwell = new DelayedMethod(ShowTooltip, DwellDelay, int.MaxValue, startImmediately: true);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      HideTooltip();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      HideTooltip();
    }

    protected override void OnUnLoad(EventArgs e)
    {
      HideTooltip();
      base.OnUnLoad(e);
    }

    void ShowTooltip()
    {
      // Reads _hovered when the timer fires; it may have been cleared since, in which case nothing
      // is shown.
      var label = _hovered;
      if (label == null)
        return;
      string text = label.Exists
        ? "This folder already exists."
        : "This folder does not exist yet. It will be created when the project is activated.";
      UI.Tooltip.Frame.Show((IIcon)null, label.FolderName, text,
        new LazyStrings((LazyString)FolderPreviewForm.ShortenStart(label.Path ?? string.Empty, TooltipPathLength), null),
        false, false);
    }

    void HideTooltip()
    {
      _dwell?.Stop();
      _dwell = null;
      // The shared tooltip frame is hidden only when this view had a hovered label, so leaving the
      // tree otherwise does not touch it.
      if (_hovered != null)
        UI.Tooltip.Frame.Hide();
      _hovered = null;
    }

    /// <summary>
    /// An immutable record of one drawn bubble: bounds for painting and hit-testing, text and font
    /// for drawing, and name, path and existence for the tooltip.
    /// </summary>
    sealed class FolderLabel
    {
      public FolderLabel(RectangleF bounds, string text, Font font, string folderName, string? path, bool exists)
      {
        Bounds = bounds;
        Text = text;
        Font = font;
        FolderName = folderName;
        Path = path;
        Exists = exists;
      }

      public RectangleF Bounds { get; }
      public string Text { get; }
      public Font Font { get; }
      public string FolderName { get; }
      public string? Path { get; }
      public bool Exists { get; }
    }
  }
}
