/*
 * Turns circles, referenced Rhino document objects and curves into Arc values. Each method fills
 * its out parameter or throws a ConversionException.
 */
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class ArcConversions : ConversionRepository
  {

    private static Arc ToArc(Circle c)
    {
      // A sweep of TwoPI makes the arc close on itself, so the whole circle is kept.
      return new Arc(c, Rhino.RhinoMath.TwoPI);
    }

    [Merit(Merit.Direct)]
    [Explanation("Circles are converted to full arcs.")]
    public static void Convert(Circle from, out Arc to)
    {
      to = ToArc(from);
    }

    [Merit(Merit.Plausible)]
    [Explanation("Extracts the arc of the referenced Rhino curve object.")]
    public static void Convert(System.Guid from, out Arc to)
    {
      // The first open document that holds the ID decides the outcome. If its object is not an
      // arc, later documents are not searched.
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        var obj = doc.Objects.FindId(from);
        if (obj is not null)
        {
          if (obj.Geometry is Curve curve && curve.TryGetArc(out to))
            return;

          throw new ConversionException(typeof(System.Guid), typeof(Arc), "The object with the matching ID is not an arc curve object.");
        }
      }

      throw new ConversionException(typeof(System.Guid), typeof(Arc), "No object with a matching ID could be found in any of the open documents.");
    }

    [Merit(Merit.Direct)]
    [Explanation("Convert a circular curve into a proper arc.")]
    public static void Convert(Curve from, out Arc to)
    {
      // Uses a fixed 1.0e-3 tolerance, unlike the Guid overload, which calls TryGetArc without
      // one.
      if(from.TryGetArc(out to, 1.0e-3)) return;
      throw new ConversionException(typeof(Curve), typeof(Arc), "Curve is not circular.");
    }
  }
}
