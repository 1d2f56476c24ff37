/*
 * The base for modal dialogs. It records whether the dialog was submitted or cancelled, and it
 * sets Styles as its style provider. It registers named "dialogs.*" layout, input and label styles
 * that subclasses can apply to their controls by name. It also caps the dialog size at the screen
 * working area and closes the dialog on Escape.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Themes;
using System;

namespace RhinoCodeEditor.Dialogs
{
  public abstract class BaseDialog : Dialog, IThemeable
  {
    /// <summary>
    /// Starts as true, so a dialog closed by Escape or by the window frame, without Submit, reads
    /// as cancelled.
    /// </summary>
    public bool Canceled { get; private set; } = true;

    public BaseDialog(Window window)
    {
      Owner = window;

      // Naming Styles as the provider lets child controls pick up the string styles registered
      // below.
      StyleProvider = Styles;

      this.UseRhinoStyle();

      #region Styles
      Styles.Add<TableLayout>("dialogs.tableContent", ct =>
      {
        ct.Padding = new(10, 10);
        ct.Spacing = new(5, 5);
      });

      Styles.Add<StackLayout>("dialogs.stackContent", cs =>
      {
        cs.Padding = new(10, 10);
        cs.Spacing = 5;
      });

      Styles.Add<TableLayout>("dialogs.tableLayout", t =>
      {
        t.Spacing = new(5, 5);
      });

      Styles.Add<TableLayout>("dialogs.tableLayoutAsItem", t =>
      {
        t.Spacing = new(5, 5);
        t.Padding = new(0, 0, 0, 5);
      });

      Styles.Add<StackLayout>("dialogs.stackLayout", s =>
      {
        s.Spacing = 5;
      });

      Styles.Add<StackLayout>("dialogs.horizStackLayout", s =>
      {
        s.Orientation = Orientation.Horizontal;
        s.HorizontalContentAlignment = HorizontalAlignment.Left;
        s.VerticalContentAlignment = VerticalAlignment.Center;
        s.AlignLabels = true;
        s.Spacing = 5;
      });

      Styles.Add<StackLayout>("dialogs.horizRightStackLayout", s =>
      {
        s.Orientation = Orientation.Horizontal;
        s.HorizontalContentAlignment = HorizontalAlignment.Right;
        s.VerticalContentAlignment = VerticalAlignment.Center;
        s.AlignLabels = true;
        s.Spacing = 5;
      });

      Styles.Add<StackLayout>("dialogs.stackLayoutAsItem", s =>
      {
        s.Spacing = 5;
        s.Padding = new(0, 0, 0, 5);
      });

      Styles.Add<TextBox>("dialogs.textBox", ct =>
      {
        ct.Height = 24;
      });

      Styles.Add<DropDown>("dialogs.dropDown", ct =>
      {
        ct.Height = 24;
      });

      Styles.Add<Button>("dialogs.button", ct =>
      {
        ct.MinimumSize = new(100, 24);
      });

      Styles.Add<Label>("dialogs.leftLabel", ct =>
      {
        ct.TextAlignment = TextAlignment.Left;
        ct.VerticalAlignment = VerticalAlignment.Center;
      });

      Styles.Add<Label>("dialogs.leftTopLabel", ct =>
      {
        ct.TextAlignment = TextAlignment.Left;
        ct.VerticalAlignment = VerticalAlignment.Top;
      });

      Styles.Add<Label>("dialogs.rightLabel", ct =>
      {
        ct.TextAlignment = TextAlignment.Right;
        ct.VerticalAlignment = VerticalAlignment.Center;
      });

      Styles.Add<Label>("dialogs.textNote", ct =>
      {
        ct.TextColor = SystemColors.DisabledText;
        // The default font made one point smaller, used for secondary note text.
        ct.Font = SystemFonts.Default(SystemFonts.Default().Size - 1);
        ct.Wrap = WrapMode.Word;
      });
      #endregion
    }

    /// <summary>
    /// Sets the flag before closing, so that code reading Canceled after the dialog returns sees
    /// the result.
    /// </summary>
    protected virtual void Submit()
    {
      Canceled = false;
      Close();
    }

    protected virtual void Cancel()
    {
      Canceled = true;
      Close();
    }

    /// <summary>
    /// Clamps the requested client size to the screen working area. For example, 1200x900 on a
    /// 1920x1040 area stays 1200x900, while a 1200x1100 request becomes 1200x1040. Convert.ToInt16
    /// rounds the working-area floats and throws OverflowException above 32767. The minimum size is
    /// applied as given, with no clamping.
    /// </summary>
    public void SetSize(Size size, Size minSize)
    {
      var w = Convert.ToInt16(Screen.WorkingArea.Width);
      var h = Convert.ToInt16(Screen.WorkingArea.Height);

      ClientSize = new(Math.Min(size.Width, w), Math.Min(size.Height, h));
      MinimumSize = minSize;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      // Escape is marked handled and closes the dialog without touching Canceled, so the dialog
      // reports as cancelled unless Submit had already run.
      if (e.Key == Keys.Escape) // for now, requested by "Script Editor" experts only!
      {
        e.Handled = true;
        Close();
      }
    }

    /// <summary>
    /// Empty by default so subclasses can override it to restyle their own controls.
    /// </summary>
    public virtual void UpdateTheme() { }
  }
}
