using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Forms;

/// <summary>
/// Provides a simple frame with a title that can draw a frame and or a line and it's label.
/// </summary>
public class NamedFrame : Drawable
{
  public const int Radius = 3;
  public const int HalfLabel = 6;
  public const int FullLabel = 12;

  public NamedFrame(string label, params Control[] controls)
  {
    if (string.IsNullOrWhiteSpace(label))
      label = "(---)";
    else
      label = label.Trim();

    // Top padding of 18 leaves a 12-pixel label strip plus half a label of spacing; the bottom
    // uses only the corner radius.
    Padding = new Padding(HalfLabel, FullLabel + HalfLabel, HalfLabel, Radius);
    LabelText = label;
    // Width is measured once with the shared font, so label text and font cannot change
    // afterwards.
    LabelWidth = Font.MeasureString(label).Width + HalfLabel;
    _layout = new StackLayout
    {
      Spacing = 2,
      Orientation = Orientation.Vertical,
      VerticalContentAlignment = VerticalAlignment.Top,
      HorizontalContentAlignment = HorizontalAlignment.Stretch
    };
    Styling = FrameStyling.Default;
    Content = _layout;

    if (controls != null) AddControls(controls);

    // Height is set from the content after the controls are added and is recomputed when a child
    // changes size.
    Height = FrameHeight;
  }

  private static Font _font;

  private static Font Font
  {
    get
    {
      // The font is computed once and cached for all frames; later setting changes have no effect.
      if (_font is null)
      {
        Settings.Setting<int> userDays = Settings.UserDays;

        if (userDays.Value <= 5) _font = StandardFonts.Sans(FontSize.Normal);
        else if (userDays.Value >= 15) _font = StandardFonts.Sans(FontSize.Small);
        else
        {
          // Between 5 and 15 the size blends linearly: at 10, locked is 0.5 and the font sits
          // halfway between Normal and Small.
          float locked = (userDays.Value - 5) / 10f;
          Font d1 = StandardFonts.Sans(FontSize.Normal);
          Font d2 = StandardFonts.Sans(FontSize.Small);
          _font = d1.Resize((1.0f - locked) * d1.Size + locked * d2.Size);
        }
      }

      return _font;
    }
  }

  private readonly StackLayout _layout;

  /// <summary>
  /// Gets the label text.
  /// </summary>
  public string LabelText { get; }

  /// <summary>
  /// Gets the label measured width, with padding.
  /// </summary>
  private float LabelWidth { get; }

  /// <summary>
  /// Gets the label area, which is occupying the very top empty spot above the frame.
  /// </summary>
  private RectangleF LabelBounds
  {
    get
    {
      return new RectangleF(
        0.5f * Width - 0.5f * LabelWidth,
        0.0f,
        LabelWidth,
        FullLabel
      );
    }
  }

  /// <summary>
  /// Gets the computed frame height.
  /// </summary>
  public int FrameHeight => Padding.Vertical + StackHeight;

  /// <summary>
  /// Gets the preferred height of the content stack.
  /// </summary>
  private int StackHeight => (int)_layout.GetPreferredSize().Height;

  /// <summary>
  /// Gets or sets the current frame styling.
  /// </summary>
  public FrameStyling Styling { get; set; }

  /// <summary>
  /// Gets an enumeration of every control contained within the frame content area.
  /// </summary>
  public IEnumerable<Control> FrameControls => _layout.Controls;

  /// <summary>
  /// Add single or multiple controls to the NamedFrame.
  /// </summary>
  /// <param name="controls">Controls to append.</param>
  public void AddControls(params Control[] controls)
  {
    if (!controls.IsNullOrEmpty())
    {
      foreach (Control item in controls)
      {
        if (item is not null)
        {
          _layout.Items.Add(item);
          // Size changes of children resize the frame, so the handlers must be detached before the
          // children are removed.
          item.SizeChanged += ControlSizeChangedHandler;
        }
      }
    }

    Height = FrameHeight;
  }

  /// <summary>
  /// Replace the entire control stack within the named frame with new controls.
  /// This will remove & dispose all existing content.
  /// </summary>
  /// <param name="controls">New controls to place into the frame.</param>
  public void ReplaceControls(params Control[] controls)
  {
    // A snapshot is used because the items collection is emptied right after.
    foreach (StackLayoutItem item in _layout.Items.ToArrayUnsafe())
      item.Control.SizeChanged -= ControlSizeChangedHandler;

    _layout.RemoveAll();

    AddControls(controls);
  }

  private void ControlSizeChangedHandler(object sender, EventArgs e)
  {
    Height = FrameHeight;
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    RectangleF rect = new RectangleF(0, 0, Width, Height);
    // Insets keep the 1-pixel stroke inside the control; the top inset of 7 puts the border
    // through the middle of the label strip.
    rect = rect.AdjustSides(-1, -7, -2, -2);

    Color paintA = SystemColors.ControlText.WithA(0.40f);
    Color paintB = SystemColors.ControlText.WithA(0.70f);
    RectangleF labelField = LabelBounds;

    if (Styling.HasFlag(FrameStyling.Box))
    {
      using GraphicsPath path = rect.ToRoundedRectangle(Radius);
      e.Graphics.DrawPath(paintA, path);

      if (Styling.HasFlag(FrameStyling.Label))
      {
        using Pen erase = new Pen(BackgroundColor, 3.0f);
        e.Graphics.DrawLine(erase, rect.MiddleTop.Move(-labelField.Width / 2, 0), rect.MiddleTop.Move(+labelField.Width / 2, 0));
      }
    }

    else if (Styling.HasFlag(FrameStyling.Line))
    {
      if (Styling.HasFlag(FrameStyling.Label))
      {
        e.Graphics.DrawLine(paintA, rect.TopLeft.Move(+HalfLabel, 0), rect.MiddleTop.Move(-labelField.Width / 2, 0));
        e.Graphics.DrawLine(paintA, rect.TopRight.Move(-HalfLabel, 0), rect.MiddleTop.Move(+labelField.Width / 2, 0));
      }
      else e.Graphics.DrawLine(paintA, rect.TopLeft.Move(+HalfLabel, 0), rect.TopRight.Move(-HalfLabel, 0));
    }

    if (Styling.HasFlag(FrameStyling.Label))
    {
      // y = 6 is HalfLabel, the vertical centre of the 12-pixel label strip.
      e.Graphics.DrawCenteredText(new PointF(Width * 0.5f, 6.0f), Font, paintB, LabelText);
    }
  }
}
