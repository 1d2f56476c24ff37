/*
 * Supplies the type-assistant operations for MissingData values. Copying returns the instance
 * itself, and describing or formatting uses its message. Sorting, equality and hashing forward to
 * the struct's own members. Show wraps the value in a compact display proxy that draws the message
 * centred in its frame. DebugStop reasons get a transparent background with faint contrasting
 * text; any other reason gets white text on red.
 */
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types.Assistants;

/// <summary>
/// Defines a type assistant for <see cref="MissingData"/> instances.
/// </summary>
public class MissingDataTypeAssistant : TypeAssistant<MissingData>
{
  /// <summary>
  /// Create new instance
  /// </summary>
  public MissingDataTypeAssistant() : base("MissingData")
  {
  }

  /// <inheritdoc/>
  public override MissingData Copy(MissingData instance)
  {
    // MissingData is a readonly struct, so returning it hands back a copy by value.
    return instance;
  }

  /// <inheritdoc/>
  public override string DescribePrimary(Pear<MissingData> pear)
  {
    return pear.Item.Message;
  }

  /// <inheritdoc/>
  public override bool Same(MissingData a, MissingData b)
  {
    // MissingData.Equals treats any two DebugStop instances as equal, whatever their messages.
    return a.Equals(b);
  }

  /// <inheritdoc/>
  public override int Sort(MissingData a, MissingData b)
  {
    return a.CompareTo(b);
  }

  /// <inheritdoc/>
  public override int Hash(MissingData instance)
  {
    return instance.GetHashCode();
  }

  /// <inheritdoc/>
  public override IValueDisplay Show(Pear<MissingData> pear)
  {
    return new Proxy(pear.Item);
  }

  /// <inheritdoc/>
  public override string Format(MissingData instance)
  {
    return instance.Message;
  }

  sealed class Proxy(MissingData value) : IValueDisplay
  {
    readonly MissingData _missing = value;

    public DisplayHeight Height => DisplayHeight.Compact;
    void IValueDisplay.Draw(Eto.Drawing.Context context, Font font, global::Eto.Drawing.Color background, ValueDisplayFrame frame)
    {
      bool debugStop = MissingDataReason.DebugStop == _missing.Reason;

      using var textBrush = debugStop ? new SolidBrush(background.Contrast(0.8f).WithA(0.3f)) : new SolidBrush(Colors.White);
      var bgBrush = debugStop ? Colors.Transparent : OpenColor.Red8;
      context.Graphics.FillRectangle(bgBrush, frame.Outer);

      var textSize = font.MeasureString(_missing.Message);
      // x and y are the spare width and height, and halving them centres the text: an inner width
      // of 100 and text width of 60 gives an offset of 20.
      float x = frame.Inner.Width - textSize.Width;
      float y = frame.Inner.Height - textSize.Height;
      float textX = frame.Inner.TopLeft.X + x / 2f;
      float textY = frame.Inner.TopLeft.Y + y / 2f;
      context.Graphics.DrawText(font, textBrush, textX, textY, _missing.Message);
    }
  }
}
