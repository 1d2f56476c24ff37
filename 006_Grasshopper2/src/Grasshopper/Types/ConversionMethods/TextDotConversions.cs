/*
 * Extracts either the location or the text of a text dot, each graded Merit.Fair with a short
 * explanatory message.
 */
using Grasshopper.Types.Conversion;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  public class TextDotConversions : ConversionRepository
  {
    public static Merit Convert(TextDot from, out Point3d to, out string message)
    {
      to = from.Point;
      message = "The dot location is extracted.";
      return Merit.Fair;
    }

    public static Merit Convert(TextDot from, out string to, out string message)
    {
      to = from.Text;
      message = "The dot text is extracted.";
      return Merit.Fair;
    }
  }
}
