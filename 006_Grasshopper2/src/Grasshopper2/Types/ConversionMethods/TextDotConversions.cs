/*
 * Reads the location and the text out of text dots, and resolves a Guid to a copy of a text dot
 * found in the open Rhino documents.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Grasshopper2.Types.ConversionMethods
{
  public class TextDotConversions : ConversionRepository
  {
    #region dots to primatives and structs
    [Merit(Merit.Direct), Explanation("Extracts the location point of the text dot.")]
    public static void Convert(TextDot from, out Point3d to)
    {
      // Only the anchor point is kept; the text and the other dot properties are dropped.
      to = from.Point;
    }

    [Merit(Merit.Direct), Explanation("Extracts the text content of the text dot.")]
    public static void Convert(TextDot from, out string to)
    {
      to = from.Text;
    }

    [Merit(Merit.Plausible), Explanation("Duplicates the referenced Rhino text dot object.")]
    public static void Convert(Guid from, out TextDot to)
    {
      // Documents are searched in order and the first match decides; an object with that ID that
      // is not a text dot throws instead of the search continuing.
      var documents = RhinoDoc.OpenDocuments();
      foreach (var document in documents)
      {
        var dot = document.Objects.FindId(from);
        if (dot != null)
        {
          // Both the object class and its geometry must be text dots, and the geometry is
          // duplicated so the result shares no state with the document object.
          if (dot is TextDotObject textDot && textDot.Geometry is TextDot cube)
          {
            to = cube.Duplicate() as TextDot;
            return;
          }
          throw new ConversionException(typeof(Guid), typeof(TextDot), "The object with the matching ID is not a text dot object.");
        }
      }
      throw new ConversionException(typeof(Guid), typeof(TextDot), "No object with a matching ID could be found in any of the open documents.");
    }
    #endregion
  }
}
