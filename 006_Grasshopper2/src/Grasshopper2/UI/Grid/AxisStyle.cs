using System;
using Grasshopper2.Extensions;

using Eto.Drawing;

namespace Grasshopper2.UI.Grid
{
  /// <summary>
  /// Describes X or Y axis style, such as thickness and colour. Axis lines can also be toggled on/off:
  /// you can define distinct lines and types for the positive and negative ends of an axis.
  /// </summary>
  public class AxisStyle
  {
    /// <summary>
    /// Default AxisStyle - this is a very faint grey.
    /// </summary>
    public static AxisStyle Default { get; } = new AxisStyle(
      2.0f,
      new Color(0, 0, 0, 0.3f),
      new Color(0, 0, 0, 0.3f),
      LineType.Solid,
      LineType.Solid
    );

    /// <summary>
    /// Default X-Axis style.
    /// </summary>
    public static AxisStyle DefaultX { get; } = new AxisStyle(
      2.0f,
      Colors.Crimson.Darken(0.2f),
      Colors.Crimson,
      LineType.Solid,
      LineType.Solid
    );

    /// <summary>
    /// Default Y-Axis style.
    /// </summary>
    public static AxisStyle DefaultY { get; } = new AxisStyle(
      2.0f,
      Colors.SeaGreen.Darken(0.2f),
      Colors.SeaGreen,
      LineType.Solid,
      LineType.Solid
    );

    /// <summary>
    /// Default thin AxisStyle - this is a very faint grey.
    /// </summary>
    public static AxisStyle DefaultTight { get; } = new AxisStyle(
      1.0f,
      new Color(0, 0, 0, 0.4f),
      new Color(0, 0, 0, 0.4f),
      LineType.Solid,
      LineType.Solid
    );

    /// <summary>
    /// Initialize a new instance of AxisStyle from given arguments
    /// </summary>
    public AxisStyle(float thickness, Color negativeColour, Color positiveColour, LineType negativeType, LineType positiveType)
    {
      // Thickness is floored at 0.1, so zero or negative input still gives a visible width.
      this.Thickness = Math.Max(thickness, 0.1f);
      this.NegativeColour = negativeColour;
      this.PositiveColour = positiveColour;
      this.NegativeType = negativeType;
      this.PositiveType = positiveType;
    }

    /// <summary>
    /// Gets the thickness of the axis gridlines. The absolute minimum thickness allowed is 0.1f.
    /// </summary>
    public float Thickness { get; }

    /// <summary>
    /// Gets the axis line <see cref="Color"/> for the negative side of the axis.
    /// For example, in the case of an X-Axis, this would be the negative X side.
    /// </summary>
    public Color NegativeColour { get; }

    /// <summary>
    /// Gets the axis line <see cref="Color"/> for the positive side of the axis.
    /// For example, in the case of an X-Axis, this would be the positive X side.
    /// </summary>
    public Color PositiveColour { get; }

    /// <summary>
    /// Gets the <see cref="LineType"/> for the negative side of the axis.
    /// For example, in the case of an X-Axis, this would be the negative X side.
    /// </summary>
    public LineType NegativeType { get; }

    /// <summary>
    /// Gets the <see cref="LineType"/> for the positive side of the axis.
    /// For example, in the case of an X-Axis, this would be the positive X side.
    /// </summary>
    public LineType PositiveType { get; }

    /// <summary>
    /// Create a new instance of Axis style with specified colour (this is both positive and negative).
    /// </summary>
    public AxisStyle WithColour(Color colour)
    {
      // Keeps thickness and line types; only colours change.
      return this.WithColours(colour, colour);
    }

    /// <summary>
    /// Create a new instance of this AxisStyle with a specified negative and positive colour.
    /// </summary>
    public AxisStyle WithColours(Color negative, Color positive)
    {
      return new AxisStyle(this.Thickness, negative, positive, this.NegativeType, this.PositiveType);
    }

    /// <summary>
    /// Create a new instance of this AxisStyle with a specified type (this is both positive and negative).
    /// </summary>
    public AxisStyle WithType(LineType type)
    {
      return this.WithTypes(type, type);
    }

    /// <summary>
    /// Creates a new instance of this AxisStyle with the given negative and positive <see cref="LineType"/>
    /// </summary>
    public AxisStyle WithTypes(LineType negative, LineType positive)
    {
      return new AxisStyle(this.Thickness, this.NegativeColour, this.PositiveColour, negative, positive);
    }

    /// <summary>
    /// Create a new instance of this AxisStyle with a specified thickness.
    /// </summary>
    public AxisStyle WithThickness(float thickness)
    {
      // The new thickness passes through the constructor, so the 0.1 minimum still applies.
      return new AxisStyle(thickness, this.NegativeColour, this.PositiveColour, this.NegativeType, this.PositiveType);
    }

    /// <summary>
    /// Create an instance of an eto "Pen" for the negative side of an axis.
    /// Ensure that you dispose this pen when you are done with it.
    /// </summary>
    public Pen CreateNegativePen()
    {
      // LineType.Hide draws no line, so callers must handle a null pen.
      if (this.NegativeType == LineType.Hide)
      {
        return null;
      }

      var pen = new Pen(this.NegativeColour, this.Thickness);
      // Solid and any other unlisted type keep the pen undashed.
      switch (this.NegativeType)
      {
        case LineType.Faint:
          pen.SetDash(LineStyle.DashFaint);
          break;

        case LineType.Medium:
          pen.SetDash(LineStyle.DashMedium);
          break;

        case LineType.Heavy:
          pen.SetDash(LineStyle.DashHeavy);
          break;
      }

      return pen;
    }

    /// <summary>
    /// Create an instance of an eto "Pen" for the postive side of an axis.
    /// Ensure that you dispose this pen when you are done with it.
    /// </summary>
    public Pen CreatePositivePen()
    {
      // Same rules as CreateNegativePen, for the positive half of the axis.
      if (this.PositiveType == LineType.Hide)
      {
        return null;
      }

      var pen = new Pen(this.PositiveColour, this.Thickness);
      switch (this.PositiveType)
      {
        case LineType.Faint:
          pen.SetDash(LineStyle.DashFaint);
          break;

        case LineType.Medium:
          pen.SetDash(LineStyle.DashMedium);
          break;

        case LineType.Heavy:
          pen.SetDash(LineStyle.DashHeavy);
          break;
      }

      return pen;
    }
  }
}
