/*
 * Renders a vertical, centred stack of toggleable category rows and reports when the user changes
 * which are selected. Selection state lives in the supplied IOptions, where entry i pairs an
 * option with its selected flag; _frames and _uxEdges are parallel arrays indexed the same way.
 * Every draw first re-runs Layout to place the frames, then paints each row. The mouse handlers
 * hit-test against the frames from the most recent draw, so before the first draw every frame is
 * empty and no click or dwell matches. Clicks toggle the option, repaint and raise
 * SelectionChanged.
 */
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.ContentBrowser
{
  internal sealed class CategoryList : Flex.FlexControl
  {
    /// <summary>
    /// Row rectangles, one per option, sized once from the option count at construction and
    /// rewritten by Layout on every draw.
    /// </summary>
    private readonly global::Eto.Drawing.Rectangle[] _frames;
    /// <summary>
    /// Animated hover-edge strength per row, starting settled at 0; DrawCategory draws an outline
    /// only while the animated value is above 0 and uses it as the colour blend fraction.
    /// </summary>
    private readonly Animated<float>[] _uxEdges;

    public CategoryList(IOptions categories)
    {
      this.AllowPan = false;
      this.AllowZoom = false;
      this.AllowDrop = false;
      this.BackgroundColor = OsColours.WindowBackground.MoveTo(global::Eto.Drawing.SystemColors.ControlText, 0.1f, true);
      this.Options = categories;

      _frames = new global::Eto.Drawing.Rectangle[this.Options.Count];
      _uxEdges = new Animated<float>[this.Options.Count];
      _uxEdges.SetAll(Animators.Finished(0f, Duration.Fast, Motion.Linear));

      IdealWidth = this.ComputeIdealWidth();
      this.Width = this.IdealWidth;

      this.Draw += this.DrawHandler;
      this.MouseDown += this.MouseDownHandler;
      this.MouseDwell += this.MouseDwellHandler;
      this.MouseMove += this.MouseMoveHandler;
      this.MouseLeave += this.MouseLeaveHandler;
    }

    public IOptions Options { get; }

    public int IdealWidth { get; }

    /// <summary>
    /// Width is 35 plus the widest name rounded up, plus label and frame padding. For example, a
    /// widest name of 80.2 px gives 35 + 81 + 5 + 5 = 126.
    /// </summary>
    private int ComputeIdealWidth()
    {
      if (this.Options.Count == 0)
      {
        return 0;
      }

      var font = OsFonts.Label();
      var nameWidth = 0;
      for (var i = 0; i < this.Options.Count; i++)
      {
        var measure = font.MeasureString(this.Options[i].Item1.Nomen.Name);
        nameWidth = Math.Max(nameWidth, (int)Math.Ceiling(measure.Width));
      }

      return 35 + nameWidth + CategoryList.LabelPadding + CategoryList.FramePadding;
    }

    public event EventHandler SelectionChanged;

    /// <summary>
    /// Lazy iterator, so each enumeration reads the current flags from Options rather than a
    /// snapshot.
    /// </summary>
    public IEnumerable<Option> SelectedCategories
    {
      get
      {
        for (var i = 0; i < this.Options.Count; ++i)
        {
          var selected = this.Options[i];
          if (selected.Item2)
          {
            yield return selected.Item1;
          }
        }
      }
    }

    /// <summary>
    /// Shows a tooltip for the first frame under the pointer. Rows that cannot be selected get a
    /// fixed explanation that depends on whether they are currently on or off, instead of their
    /// info text.
    /// </summary>
    private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
    {
      for (var i = 0; i < _frames.Length; i++)
      {
        if (_frames[i].Contains(e.ControlPoint))
        {
          var category = this.Options[i].Item1;
          var selected = this.Options[i].Item2;

          if (category.Selectable)
          {
            Frame.Show(category.Icon, category.Nomen.Name, category.Nomen.Info, false, false);
          }
          else
          {
            if (selected)
            {
              Frame.Show(category.Icon, category.Nomen.Name, "This category cannot be manually deselected", false, false);
            }
            else
            {
              Frame.Show(category.Icon, category.Nomen.Name, "This category cannot be manually selected", false, false);
            }
          }

          return;
        }
      }
    }

    /// <summary>
    /// Only selectable rows toggle. A click on a non-selectable row just lets the loop continue,
    /// and since frames do not overlap, nothing happens. Invalidate comes before the event so the
    /// repaint is queued with the new state.
    /// </summary>
    private void MouseDownHandler(object sender, global::Eto.Forms.MouseEventArgs e)
    {
      for (var i = 0; i < this.Options.Count; i++)
      {
        if (_frames[i].Contains(e.Location))
        {
          var category = this.Options[i].Item1;
          var selected = this.Options[i].Item2;
          if (category.Selectable)
          {
            if (selected)
            {
              this.Options.Deselect(category.Nomen.Name);
            }
            else
            {
              this.Options.Select(category.Nomen.Name);
            }

            this.Invalidate();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            return;
          }
        }
      }
    }

    private void MouseMoveHandler(object sender, global::Eto.Forms.MouseEventArgs e)
    {
      for (var i = 0; i < this.Options.Count; i++)
      {
        if (this.Options[i].Item1.Selectable)
        {
          // Pushes 1 for the hovered selectable row and 0 for every other selectable row.
          // Non-selectable rows are never touched, so they never show an edge.
          _uxEdges[i] += _frames[i].Contains(e.Location) ? 1 : 0;
        }
      }

      this.Invalidate();
    }

    private void MouseLeaveHandler(object sender, global::Eto.Forms.MouseEventArgs e)
    {
      // Pushes 0 into every row, including non-selectable ones, so all hover edges fade once the
      // pointer leaves the control.
      for (var i = 0; i < _uxEdges.Length; i++)
      {
        _uxEdges[i] += 0;
      }

      this.Invalidate();
    }

    private void Layout()
    {
      if (this.Options.Count == 0)
      {
        return;
      }

      // Total stack height, centred vertically with integer division. For example, 3 rows give
      // 3·24 + 2·5 = 82; in a 200 px control, top = 100 − 41 = 59.
      var bounds = CategoryList.FrameHeight * _frames.Length + (_frames.Length - 1) * CategoryList.FramePadding;
      var top = this.Height / 2 - bounds / 2;

      for (var i = 0; i < _frames.Length; ++i)
      {
        // X,                             Top,                         width
        _frames[i] = new global::Eto.Drawing.Rectangle(CategoryList.FramePadding, top, this.Width - 2 * CategoryList.FramePadding, CategoryList.FrameHeight);
        top += CategoryList.FrameHeight + CategoryList.FramePadding;
      }
    }

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      Layout();
      for (var i = 0; i < this.Options.Count; ++i)
      {
        var category = this.Options[i].Item1;
        var selected = this.Options[i].Item2;
        var uxEdge = e.Graphics.ControlContext.Animate(_uxEdges[i]);

        DrawCategory(e.Graphics.ControlContext, category, _frames[i], selected, uxEdge);
      }
    }

    /// <summary>
    /// Selected rows get a rounded fill in the plain window background, which stands out against
    /// the control's tinted background, and stronger text contrast. Unselected rows use the control
    /// background with weaker contrast.
    /// </summary>
    private void DrawCategory(Context context, Option category, global::Eto.Drawing.RectangleF frame, bool selected, float uxEdge)
    {
      var background = this.BackgroundColor;
      var foreground = background.Contrast(0.3f);

      if (selected)
      {
        background = OsColours.WindowBackground;
        foreground = background.Contrast(0.6f);

        using var highlightPath = frame.ToRoundedRectangle(FrameRadius);
        context.Graphics.FillPath(background, highlightPath);
      }

      // The left square cell, as wide as the frame is tall, holds the icon centred at 20×20; the
      // remainder is the label area.
      frame.SplitHorizontal(frame.X + FrameHeight, out var icon, out var label);

      icon = global::Eto.Drawing.RectangleF.FromCenter(icon.Center, new global::Eto.Drawing.SizeF(IconSize, IconSize));
      label = label.AdjustSides(-FramePadding, 0);

      if (category.Icon != null)
      {
        var iconContext = new UI.Icon.IconContext(context, icon, background);
        category.Icon.Draw(iconContext);
      }

      var font = OsFonts.Label();
      context.Graphics.DrawTextInFrame(font, foreground, category.Nomen.Name, label, global::Eto.Forms.TextAlignment.Left);

      if (uxEdge > 0)
      {
        var edge = background.MoveTo(foreground, uxEdge, true);
        using var drawPath = frame.ToRoundedRectangle(FrameRadius);
        context.Graphics.DrawPath(edge, drawPath);
      }
    }

    private const int FrameRadius = 3;
    private const int LabelPadding = 5;
    private const int FramePadding = 5;
    private const int FrameHeight = 24;
    private const int IconSize = 20;
  }
}
