using System;
using System.Collections.Generic;

using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// Value displays tell the user about the data items it represents. For example, display height
  /// determines how much space a value requires on the canvas. Overall, value displays are quite flexible
  /// things -- they can support a lot of different scenarios.
  /// This is a specialized display which draws itself in the default way: a text string with an icon.
  /// It supports additional detail ranges, which are highlighted automatically.
  /// </summary>
  public sealed class DefaultValueDisplay<T> : IValueDisplay
  {
    /// <summary>
    /// One assistant per closed generic type T, shared by every display of that type and looked up
    /// lazily on first description.
    /// </summary>
    static ITypeAssistant<T> _assistant;
    List<(int start, string fragment, string detail)> _ranges;
    Font _measuredFont;
    (float offset, float length)[] _measures;
    float _textHeight;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultValueDisplay"/> class.
    /// </summary>
    public DefaultValueDisplay(Pear<T> pear) : this(pear, PearToString(pear))
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultValueDisplay"/> class.
    /// </summary>
    public DefaultValueDisplay(Pear<T> pear, string primary, string secondary = null) :
      this(pear, new LazyStrings(primary, secondary))
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultValueDisplay"/> class.
    /// </summary>
    public DefaultValueDisplay(Pear<T> pear, LazyStrings description)
    {
      Value = pear;
      Description = description ?? throw new ArgumentNullException("description");
    }

    static LazyStrings PearToString(Pear<T> pear)
    {
      // Read the static field once into a local so a concurrent write cannot change it between the
      // null check and the use.
      var assistant = _assistant;
      if (assistant is null)
      {
        assistant = TypeAssistantServer.Find<T>();
        // A failed lookup is not cached, so later calls retry the server each time until an
        // assistant is found.
        if (assistant != null)
          _assistant = assistant;
      }

      if (assistant != null)
        return assistant.DescribeLazyBoth(pear);
      else if (pear is null)
        return new LazyStrings("Null " + Naming.Format<T>());
      else
        return new LazyStrings(pear.Item.ToString());
    }

    #region Properties
    /// <summary>
    /// Gets the value display height.
    /// </summary>
    public DisplayHeight Height => DisplayHeight.Compact;

    /// <summary>
    /// Gets the associated value.
    /// </summary>
    public Pear<T> Value { get; }

    /// <summary>
    /// Gets the description wrapper.
    /// This is just a wrapper around primary and secondary strings.
    /// The display will show either primary or secondary, depending which is available and
    /// the amount of space available.
    /// </summary>
    public LazyStrings Description { get; }

    /// <summary>
    /// Adds a detail with a highlighted portion of the main description.
    /// This will tell the drawing process to accompany the highlight with the specified detail.
    /// </summary>
    /// <param name="start">The string (character) index where the interesting range starts.</param>
    /// <param name="fragment">The fragment at the start index.</param>
    /// <param name="detail">The accompanying detail.</param>
    public void AddDetail(int start, string fragment, string detail)
    {
      // Invalid details are silently dropped rather than thrown, so callers can add ranges without
      // validating them first.
      if (start < 0) return;
      if (string.IsNullOrEmpty(fragment)) return;
      if (string.IsNullOrWhiteSpace(detail)) return;
      // Allocated on first use only; most displays never have details, and a null list means
      // nothing to highlight.
      if (_ranges is null) _ranges = new List<(int start, string fragment, string detail)>(3);
      _ranges.Add((start, fragment, detail));

      // We don't measure right now because the font might not be the one we draw with.
      // Instead we defer high light measurement until the next Draw call.
    }
    #endregion

    void IValueDisplay.Draw(Grasshopper2.Eto.Drawing.Context context, Font font, Color background, ValueDisplayFrame frame)
    {
      using (var primaryBrush = new SolidBrush(background.Contrast(0.8f)))
      using (var detailBrush = new SolidBrush(background.Contrast(0.8f).WithA(0.3f)))
      {
        // Drawing must come first because it yields the bounds of the primary text, which the
        // highlights are positioned against.
        Description.Draw(context, font, frame.Inner, primaryBrush, detailBrush,
          out var primary, out var _);

        RegisterDetails(font, frame, primary);
      }
    }


    #region Details
    void RegisterDetails(Font font, ValueDisplayFrame frame, RectangleF primaryBounds)
    {
      if (_ranges is null)
        return;

      // Highlights are indexed into the primary string, so they are skipped when the secondary
      // string was shown instead.
      var primary = Description.Primary.Display(out var wasPrimary);
      if (!wasPrimary || string.IsNullOrEmpty(primary))
        return;

      // Measurements are cached per font instance; a different font object, even an equal one,
      // triggers a full remeasure.
      if (!ReferenceEquals(font, _measuredFont) || _measures is null || _measures.Length != _ranges.Count)
      {
        MeasureDetails(font, primary);
        _measuredFont = font;
      }

      // Centres the measured text height vertically within the primary bounds, matching how the
      // text itself is drawn.
      float top = primaryBounds.Y + 0.5f * (primaryBounds.Height - _textHeight);
      for (int i = 0; i < _ranges.Count; i++)
      {
        var measure = _measures[i];
        var offset = measure.offset;
        var length = measure.length;
        // NaN marks a range whose fragment did not match the displayed text at its start index.
        if (float.IsNaN(offset))
          continue;

        var bounds = new RectangleF(primaryBounds.X + offset, top, length, _textHeight);
        // Clipping to the primary bounds keeps highlights inside the text area; a range fully
        // outside yields an empty rectangle that the frame discards.
        frame.AddDetail(RectangleF.Intersect(bounds, primaryBounds), _ranges[i].detail);
      }
    }

    void MeasureDetails(Font font, string display)
    {
      _textHeight = font.MeasureString(display).Height;
      _measures = new (float offset, float length)[_ranges.Count];

      for (int i = 0; i < _ranges.Count; ++i)
      {
        var range = _ranges[i];
        int start = range.start;
        string fragment = range.fragment;
        // The fragment must appear exactly, ordinally, at the start index, e.g. start 4 and
        // fragment "abc" need display[4..7] to be "abc"; a truncated or changed description fails
        // the check.
        if (start + fragment.Length > display.Length || string.CompareOrdinal(display, start, fragment, 0, fragment.Length) != 0)
        {
          _measures[i] = (float.NaN, 0f);
        }
        else
        {
          // Offset is the width of the prefix before the fragment, so kerning inside the prefix is
          // taken into account.
          float offset = font.MeasureString(display.Substring(0, start)).Width;
          float length = font.MeasureString(fragment).Width;
          _measures[i] = (offset, length);
        }
      }
    }
    #endregion
  }
}
