/*
 * Describes how a plane is drawn: colours for its X axis, Y axis and grid lines, plus stroke
 * widths for the axes and for the lines. Instances are immutable and are read from and written to
 * a stream through IStorable. The Has checks treat NaN strokes and Defaults.UnsetColour colours as
 * unset.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Display
{
[IoIdAttribute("00000000-B40D-4160-91DE-F8FBA69728D3")]
public sealed partial class GuisePlane : IStorable
  {
  public GuisePlane(Color colourX, Color colourY, Color colourL, float axisStroke, float lineStroke)
    {
    AxisStroke   = axisStroke;
    LineStroke   = lineStroke;
    ColourXAxis  = colourX;
    ColourYAxis  = colourY;
    ColourLines  = colourL;
    }

  public GuisePlane(IReader reader)
    {
    AxisStroke = reader.Number32   ("AxisStroke");
    LineStroke = reader.Number32   ("LineStroke");
    // Two key sets are accepted: ColourXAxis/ColourYAxis/ColourLines or ColourX/ColourY/ColourL.
    // Presence is tested only on ColourXAxis and ColourL, so the other two keys of the chosen set
    // must exist. If neither set is found, all three colours stay unset.
    if (reader.HasItem("ColourXAxis"))
      {
      ColourXAxis = reader.EtoColor("ColourXAxis");
      ColourYAxis = reader.EtoColor("ColourYAxis");
      ColourLines = reader.EtoColor("ColourLines");
      }
    else if (reader.HasItem("ColourL"))
      {
      ColourXAxis = reader.EtoColor("ColourX");
      ColourYAxis = reader.EtoColor("ColourY");
      ColourLines = reader.EtoColor("ColourL");
      }
    else
      {
      ColourXAxis = Defaults.UnsetColour;
      ColourYAxis = Defaults.UnsetColour;
      ColourLines = Defaults.UnsetColour;
      }
    }

  public void Store(IWriter writer)
    {
    // Strokes and colours are always written, set or not, and only under the ColourXAxis-style
    // keys.
    writer.Number32("AxisStroke",   AxisStroke);
    writer.Number32("LineStroke",   LineStroke);
    writer.EtoColor("ColourXAxis",  ColourXAxis);
    writer.EtoColor("ColourYAxis",  ColourYAxis);
    writer.EtoColor("ColourLines",  ColourLines);
    }

  public float AxisStroke { get; }
  public float LineStroke { get; }
  public bool HasAxisStroke => !float.IsNaN(AxisStroke);
  public bool HasLineStroke => !float.IsNaN(LineStroke);
  
  public Color ColourXAxis { get; }
  public Color ColourYAxis { get; }
  public Color ColourLines { get; }

  public bool HasXAxisColour => ColourXAxis != Defaults.UnsetColour;
  public bool HasYAxisColour => ColourYAxis != Defaults.UnsetColour;
  public bool HasLinesColour => ColourLines != Defaults.UnsetColour;
  }
}
