/*
 * Read-only monospaced text area used as an output terminal; it appends text and raises events
 * when error text is added or the text is cleared. Font zoom is relative to the starting size. It
 * is driven by Ctrl with the mouse wheel or with the = and - keys, and sizes outside the 4 to 72
 * point range are ignored.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Font = Eto.Drawing.Font;

namespace RhinoCodeEditor.Controls
{
  class Terminal : PureTextArea, ITerminal, IThemeable
  {
    protected float m_fontSize;

    public event EventHandler<MouseEventArgs> ContextMenu;

    public event TerminalEventHandler ErrorTextAdded;

    public event TerminalEventHandler TextCleared;

    public Terminal(float fontSize = 0f)
    {
      // A non-positive size falls back to 12 points on Mac and 9 elsewhere.
      m_fontSize = fontSize > 0f ? fontSize : RhinoCode.TargetOS == TargetOS.Mac ? 12 : 9;
      ReadOnly = true;
      Font = new Font("Courier New", m_fontSize);
    }

    public bool HasText
    {
      get { return !string.IsNullOrWhiteSpace(Text); }
    }

    public float Zoom
    {
      // Zoom is the current size divided by the starting size; for example, 13.5 / 9 = 1.5.
      get => this.Font.Size / m_fontSize;
      set => ZoomFont(m_fontSize * value);
    }

    public void Write(string text)
    {
      if (string.IsNullOrEmpty(text)) { return; }
      Text += text;
    }

    public void WriteLine(string text)
    {
      Text += text + Environment.NewLine;
    }

    public void WriteError(string text)
    {
      Text += text + Environment.NewLine;
      ErrorTextAdded?.Invoke(this);
    }

    public void CopyText()
    {
      // With no selection, the whole text is copied.
      if (string.IsNullOrWhiteSpace(this.SelectedText))
      {
        Clipboard.Instance.Text = Text;
        return;
      }

      Clipboard.Instance.Text = this.SelectedText;
    }
    
    public void ClearText()
    {
      this.Text = String.Empty;
      TextCleared?.Invoke(this);
    }

    //
    // Event handlers
    //

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Only the right button pressed alone matches. The event is marked handled before the base
      // runs, and then ContextMenu is raised.
      if (e.Buttons == MouseButtons.Alternate)
      {
        e.Handled = true;
        base.OnMouseDown(e);
        ContextMenu?.Invoke(this, e);
        return;
      }

      base.OnMouseDown(e);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);
      if (Keyboard.Modifiers.HasFlag(Keys.Control))
      {
        if (e.Delta.Height != 0f) { ZoomStep(e.Delta.Height > 0f); }
      }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      if (e.Modifiers.HasFlag(Keys.Control))
      {
        bool zoomIn = Keys.Equal == e.Key;
        bool zoomOut = Keys.Minus == e.Key;
        if (zoomIn || zoomOut) { ZoomStep(zoomIn); }
      }
    }

    void ZoomStep(bool up)
    {
      // Each step moves the size by size/(size+1) points of the starting size; for example, 0.9
      // for a 9 point start.
      float fraction = m_fontSize / (m_fontSize + 1f);
      float adjust = up ? fraction : -fraction;
      ZoomFont(Font.Size + adjust);
    }

    void ZoomFont(float size)
    {
      // Out-of-range sizes are dropped, leaving the font unchanged.
      if (size > 4f && size < 72f)
      {
        Font = Font.WithSize(size);
      }
    }

    #region ITerminal Members

    Font ITerminal.Font
    {
      get => Font;
      set => Font = value;
    }

    #endregion
  }
}
