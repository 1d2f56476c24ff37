using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Eto.Forms;

using Grasshopper2.Collections;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Data.Meta.Summary
{
  /// <summary>
  /// Base class of any content of a meta summary that supports drawing.
  /// </summary>
  public abstract class SummaryEntryDisplay : ISummaryEntryDisplay
  {
    private int _width;
    private int _height;

    private readonly FormattedText _text;

    #region constructors
    /// <summary>
    /// The suffix lists the fragments after the name: with at most two fragments it is one space
    /// and the joined text, otherwise the list is wrapped in braces.
    /// </summary>
    protected SummaryEntryDisplay(ISummaryEntry entry, IEnumerable<string>? suffixFragments)
    {
      Entry = entry ?? throw new ArgumentNullException(nameof(entry));

      string suffix = string.Empty;
      var buffer = new StringBuilder();
      if (suffixFragments != null)
      {
        // Counter starts at -1 so the first fragment gets no separator and counter ends as the
        // zero-based index of the last fragment read.
        int counter = -1;
        foreach (string fragment in suffixFragments)
        {
          counter++;
          if (counter > 0)
            buffer.Append(", "); //Separator
          // Checked after the separator is appended, so the list is cut once it has passed 200
          // characters and always ends in ", […]".
          if (buffer.Length > 200)
          {
            buffer.Append("[\u2026]"); //Ellipsis
            break;
          }

          buffer.Append(fragment);
        }

        // Counter is 1 for two fragments, so "a, b" still goes without braces; three or more get
        // "{a, b, c}".
        if (counter <= 1)
          suffix = " " + buffer.ToString();
        else
          suffix = " {" + buffer.ToString() + "}";
      }

      // Wrapping is by word with no height limit, so the height depends on the width set later
      // through Width.
      _text = new FormattedText
        {
          Text = string.Format("{0}:{1}", entry.Name, suffix),
          Font = StandardFonts.Mono(FontSize.Normal),
          Alignment = FormattedTextAlignment.Left,
          MaximumHeight = int.MaxValue,
          Wrap = FormattedTextWrapMode.Word,
          Trimming = FormattedTextTrimming.CharacterEllipsis,
          ForegroundBrush = new SolidBrush(SystemColors.ControlText)
        };
    }
    #endregion

    public ISummaryEntry Entry { get; }

    /// <summary>
    /// Get or set the width of this display entry.
    /// This value, computed by the PropertiesDefault during its layout phase will be honored during the tooltip's
    /// drawing phase.
    /// </summary>
    public int Width
    {
      get => _width;
      set
      {
        // MaximumWidth must be set before measuring, otherwise ComputeHeight measures against the
        // old width.
        _width = value;
        _text.MaximumWidth = value;
        _height = ComputeHeight(value);
      }
    }

    /// <summary>
    /// Compute the height that is necessary to draw this display entry.
    /// </summary>
    /// <param name="width">The width to compute a height for.</param>
    /// <returns>The height necessary to draw all text.</returns>
    protected virtual int ComputeHeight(int width)
    {
      var size = _text.Measure();
      return (int)Math.Ceiling(size.Height);
    }

    /// <summary>
    /// Measured anew on every read, under whatever MaximumWidth was last assigned.
    /// </summary>
    protected int LabelWidth =>
      (int)Math.Ceiling(_text.Measure().Width);

    /// <summary>
    /// Get the height that this display entry requires. In order for this to give a stable result, the display entry
    /// must have already been given a width through a call to Width set. However, subclasses may implement this
    /// property for width independent height calculation.
    /// </summary>
    public int Height => _height;

    /// <summary>
    /// Get or set the location that this display entry is allocated.
    /// </summary>
    public Point Location { get; set; }

    /// <summary>
    /// Bounds is only meaningful once both Location and Width have been assigned.
    /// </summary>
    public Rectangle Bounds => new Rectangle(Location, new Size(Width, Height));

    public virtual bool ShowTooltip(PointF location) => false;

    /// <summary>
    /// The SummaryEntryDisplayItem uses a rather complicated mechanic for drawing content, due to the two phase layout
    /// procedure. This should allow for overrides to draw the content. The display entry's bounds are supposed to be
    /// set at the time of being drawn. Once overridden, however, this base should be called after having drawn the
    /// label text, and the remaining bounds for the content should be used in the override drawing process.
    /// </summary>
    public void Draw(Context context, Color back, Color text, Color fill)
    {
      // Remainder of entry's Bounds that exist after having drawn the label.
      // This needs to be passed to the Draw(…) method as context.
      var remainder = Bounds;

      var location = remainder.Location;

      //If the label has text, draw it.
      if (_text != null)
      {
        if (!string.IsNullOrWhiteSpace(_text.Text))
        {
          context.Graphics.DrawText(_text, location);

          // Two pixels of spacing are added below the label before the content area starts.
          int top = location.Y + 2;
          top += (int)Math.Ceiling(_text.Measure().Height);

          // The upper part holding the label is dropped and only the area below is passed to the
          // content override.
          remainder.SplitVertical(top, out _, out remainder);
        }
      }

      // Called even when the label is blank, in which case the override gets the full Bounds.
      Draw(context, remainder, back, text, fill);
    }

    protected abstract void Draw(Context context, Rectangle frame, Color back, Color text, Color fill);
  }
}
