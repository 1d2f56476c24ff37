/*
 * A link label whose width stays as set while its height is recomputed to fit its word-wrapped
 * text plus vertical padding, each time the padding, text, font or size changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RhinoSplash
{
  class AutoGrowLinkLabel : LinkLabel
  {
    /// <summary>
    /// Set while a resize is running, so the SizeChanged raised by assigning ClientSize does not
    /// re-enter ResizeLabel.
    /// </summary>
    bool m_Growing;

    public AutoGrowLinkLabel ()
    {
      AutoSize = false;
    }

    public sealed override bool AutoSize
    {
      get { return base.AutoSize; }
      set { base.AutoSize = value; }
    }

    void ResizeLabel ()
    {
      if (m_Growing)
        return;
      try
      {
        m_Growing = true;
        // Width is held at the current client width and height left unbounded, so the measured
        // height reflects wrapping at that width.
        Size preferredSize = new Size(ClientSize.Width, Int32.MaxValue);
        preferredSize = TextRenderer.MeasureText(Text, Font, preferredSize, TextFormatFlags.WordBreak);
        ClientSize = new Size(ClientSize.Width, preferredSize.Height + Padding.Vertical);
      }
      finally
      {
        m_Growing = false;
      }
    }

    protected override void OnPaddingChanged (EventArgs e)
    {
      base.OnPaddingChanged(e);
      ResizeLabel();
    }

    protected override void OnTextChanged (EventArgs e)
    {
      base.OnTextChanged(e);
      ResizeLabel();
    }

    protected override void OnFontChanged (EventArgs e)
    {
      base.OnFontChanged(e);
      ResizeLabel();
    }

    protected override void OnSizeChanged (EventArgs e)
    {
      base.OnSizeChanged(e);
      ResizeLabel();
    }
  }
}
