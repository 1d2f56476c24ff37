/*
 * Draws a flat entry field whose border color shows whether the current search term is valid, and
 * holds text and placeholder strings as bindable properties. Text and PlaceholderText store null
 * as empty and notify only on a real change. Setting SearchTermStatus always notifies and
 * invalidates, so the next OnPaint picks the border color from it. Focus goes to the nested text
 * field, and its key presses are re-raised as ButtonDown.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.UI;

using System;

namespace RhinoCodeEditor.Components
{
  public class PackageSpecTextField: BaseDrawable
  {
    #region Properties (Binding & CLR)
    protected readonly TB m_field;

    /// <summary>
    /// This binding looks the property up by name, so it relies on OnPropertyChanged being raised
    /// with nameof(Text).
    /// </summary>
    public BindableBinding<PackageSpecTextField, string> TextBinding
      => new(this, Binding.Property<string>(nameof(Text)));

    protected string m_text;
    public string Text
    {
      get => m_text;
      set
      {
        // Null is stored as empty, so after any assignment Text is never null, and assigning null
        // while it is already empty raises nothing.
        var n = value ?? string.Empty;
        if(m_text != n)
        {
          m_text = n;
          OnPropertyChanged(nameof(Text));
        }
      }
    }

    public BindableBinding<PackageSpecTextField, string> PlaceholderTextBinding
      => new
      (
        this,
        Binding.Property<string>(nameof(PlaceholderText))
      );

    protected string m_placeholder;
    public string PlaceholderText
    {
      get => m_placeholder;
      set
      {
        var n = value ?? string.Empty;
        if(m_placeholder != n)
        {
          m_placeholder = n;
          OnPropertyChanged(nameof(PlaceholderText));
        }
      }
    }

    public BindableBinding<PackageSpecTextField, Result> SearchTermStatusBinding
      => new
      (
        this,
        Binding.Property<Result>(nameof(SearchTermStatus))
      );

    protected Result m_status;
    public Result SearchTermStatus
    {
      get => m_status;
      set
      {
        // Null falls back to Result.Ok, and there is no equality check, so each assignment
        // notifies and schedules a repaint.
        m_status = value ?? Result.Ok;

        OnPropertyChanged(nameof(SearchTermStatus));

        Invalidate();
      }
    }
    #endregion

    #region Events (CLR & Binding)
    public event EventHandler<KeyEventArgs> ButtonDown;
    #endregion

    #region Overrides (BaseDrawable)
    public override void Focus()
    {
      m_field.Focus();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      var graphics = e.Graphics;
      var cr = (Rectangle)e.ClipRectangle;

      graphics.Clear(Theme.ActiveEntryFieldColor);

      // Shrinking by one keeps the outline's right and bottom edges inside the clip: a 200 by 30
      // clip gives a rectangle from 0,0 spanning 199 by 29.
      var r = new Rectangle(0, 0, cr.Width - 1, cr.Height - 1);
      // A successful status draws the normal entry border, and any failed result draws it in the
      // error color.
      var c = SearchTermStatus.Success
        ? Theme.EntryBorderColor
        : Theme.MessageErrorColor;

      graphics.DrawRectangle(c, r);
    }
    #endregion

    private string PlaceholderIfEnabled(string e) => Enabled ? m_placeholder : string.Empty;
    private string PlaceholderIf(bool e) => e ? m_placeholder : string.Empty;
    /// <summary>
    /// Re-raises the field's key event with this control as sender.
    /// </summary>
    private void OnFieldKeyDown(object s, KeyEventArgs e) => ButtonDown?.Invoke(this, e);
    protected class TB: BaseTextBox { }
  }
}
