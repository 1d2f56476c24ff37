/*
 * Gives GuisePlane copy-with methods, each returning a new plane with one setting changed or
 * cleared and all others copied, leaving this instance as it was.
 */
using Eto.Drawing;

namespace Grasshopper2.Display
{
public partial class GuisePlane
  {
  public GuisePlane WithAxisStroke(float stroke) => new GuisePlane(
      ColourXAxis, ColourYAxis, ColourLines,
      axisStroke: stroke, lineStroke: LineStroke);
  public GuisePlane WithLineStroke(float stroke) => new GuisePlane(
    ColourXAxis, ColourYAxis, ColourLines,
    axisStroke: AxisStroke, lineStroke: stroke);
  public GuisePlane WithXAxisColour(Color colour) => new GuisePlane(
    colourX: colour, ColourYAxis, ColourLines,
    axisStroke: AxisStroke, lineStroke: LineStroke);
  public GuisePlane WithYAxisColour(Color colour) => new GuisePlane(
    ColourXAxis, colourY: colour, ColourLines,
    axisStroke: AxisStroke, lineStroke: LineStroke);
  public GuisePlane WithLinesColour(Color colourL) =>new GuisePlane(
    ColourXAxis, ColourYAxis, colourL,
    axisStroke: AxisStroke, lineStroke: LineStroke);

  /// <summary>
  /// Sets all three colours (X axis, Y axis and lines) to the same value.
  /// </summary>
  public GuisePlane WithColour(Color colour) => new GuisePlane(
    colour, colour, colour, axisStroke: AxisStroke, lineStroke: LineStroke);

  /// <summary>
  /// Clears the axis stroke by setting it to Defaults.UnsetNumber and keeps the line stroke.
  /// </summary>
  public GuisePlane WithoutAxisStroke() => new GuisePlane(
    ColourXAxis, ColourYAxis, ColourLines,
    axisStroke: Defaults.UnsetNumber, lineStroke: LineStroke);
  public GuisePlane WithoutLineStroke() => new GuisePlane(
    ColourXAxis, ColourYAxis, ColourLines,
    axisStroke: AxisStroke, lineStroke: Defaults.UnsetNumber);
  /// <summary>
  /// Clears only the X and Y axis colours and keeps the grid-line colour. WithoutLineColours clears
  /// that colour alone.
  /// </summary>
  public GuisePlane WithoutAxisColours() => new GuisePlane(
    colourX: Defaults.UnsetColour, colourY: Defaults.UnsetColour, ColourLines,
    axisStroke: AxisStroke, lineStroke: LineStroke);
  public GuisePlane WithoutLineColours() => new GuisePlane(
    ColourXAxis, ColourYAxis, colourL: Defaults.UnsetColour,
    axisStroke: AxisStroke, lineStroke: LineStroke);
  }
}
