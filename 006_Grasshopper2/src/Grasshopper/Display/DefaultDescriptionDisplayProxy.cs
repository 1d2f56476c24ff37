using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using Grasshopper;

namespace Grasshopper.Display
{
  /// <summary>
  /// Default proxy for a generic IPear that calculates a description using an assistant.
  /// </summary>
  public sealed class DefaultDescriptionDisplayProxy<T> : IDisplayProxy
  {
    /// <summary>
    /// The assistant found for T is cached in a static field shared by all proxies of that T; a
    /// failed lookup is not cached and is tried again next time.
    /// </summary>
    static private LazyStrings PearToString(Pear<T> pear)
    {
      var assistant = _assistant;
      if (assistant == null)
      {
        assistant = TypeAssistantServer.Find<T>();
        if (assistant != null)
        {
          _assistant = assistant;
        }
      }

      if (assistant != null)
      {
        return assistant.DescribeLazyBoth(pear, null, null);
      }
      // Without an assistant an empty pear reads as "Null" followed by the lower-case singular
      // name of T.
      if (pear.IsEmpty)
      {
        return new LazyStrings("Null " + Naming.Format<T>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), null);
      }
      return new LazyStrings(pear.Item.ToString(), null);
    }
    private static ITypeAssistant<T> _assistant;

    /// <summary>
    /// Creates a new display proxy using a default assistant if there is one.
    /// </summary>
    public DefaultDescriptionDisplayProxy(Pear<T> pear)
      : this(pear, PearToString(pear))
    {
    }

    /// <summary>
    /// Crates a new display proxy.
    /// </summary>
    public DefaultDescriptionDisplayProxy(Pear<T> pear, string primary, string secondary = null)
      : this(pear, new LazyStrings(primary, secondary))
    {
    }

    /// <summary>
    /// Crates a new display proxy.
    /// </summary>
    public DefaultDescriptionDisplayProxy(Pear<T> pear, LazyStrings description)
    {
      Value = pear;
      // A null description is rejected here, but null primary and secondary strings are passed on
      // unchecked.
      Description = description ?? throw new ArgumentNullException(nameof(description));
    }

    #region IDisplayProxy
    public Height Height => Height.Compact;
    #endregion

    /// <summary>
    /// Gets the backing IPear.
    /// </summary>
    public Pear<T> Value { get; }

    /// <summary>
    /// Gets the lazy string collection to be displayed in the Eto.Drawing.Context.
    /// </summary>
    public LazyStrings Description { get; }

    public string Subscript { get; set; }

    #region IDisplayProxy
    void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
    {
      // The subscript uses the same contrast colour as the text at 30 percent alpha, so it reads
      // as secondary.
      using (SolidBrush fore = new SolidBrush(background.Contrast(0.80f)), sub = new SolidBrush(background.Contrast(0.80f).WithA(0.30f)))
      {
        Description.Draw(context, font, frame.Inner, fore, sub, out RectangleF _1, out RectangleF _2);

        if (!string.IsNullOrWhiteSpace(Subscript))
        {
          var bounds = frame.Inner;
          // The subscript band is 5 units tall and starts 3 units above the bottom of the inner
          // frame, so it overlaps the bottom padding by 2 units.
          bounds.Y = bounds.Bottom - 3.0f;
          bounds.Height = 5.0f;

          DrawSubscript(context, Subscript, font, sub, bounds, TextAlignment.Left);
        }
      }
    }
    #endregion

    private void DrawSubscript(Context context, string text, Font font, SolidBrush fill, RectangleF bounds, TextAlignment alignment)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        return;
      }

      var textSize = font.MeasureString(text);

      float horzMod = 1.0f;
      float vertMod = 1.0f;

      // Each scale factor is the ratio needed to fit that axis; the smaller one is used so the
      // text fits on both.
      if (textSize.Width > bounds.Width)
      {
        horzMod = bounds.Width / textSize.Width;
      }

      if (textSize.Height > bounds.Height)
      {
        vertMod = bounds.Height / textSize.Height;
      }

      // Bail if we have to shrink the label too much...
      float shrink = Math.Min(horzMod, vertMod);
      // Text that would appear smaller than 5 screen units after zoom is skipped, for example a
      // size 10 font at zoom 1 shrunk below 0.5.
      if (shrink * font.Size * context.Zoom < 5.0f)
      {
        return;
      }

      // Shrinking by less than 1 percent is ignored so the font is not resized for no visible
      // gain.
      if (shrink < 0.99)
      {
        // We should compensate for shrinking...
        textSize *= shrink;
        font = font.Resize(font.Size * shrink);
      }

      context.Graphics.DrawTextInFrame(font, fill, text, bounds, alignment);
    }
  }
}
