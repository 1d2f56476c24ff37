/*
 * Resolves a Guid to a subdivision surface by scanning the open Rhino documents and returning a
 * copy of the geometry found.
 */
using System;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class SubDConversions : ConversionRepository
  {
    [Merit(Merit.Plausible), Explanation("Duplicates the referenced Rhino subdivision surface object.")]
    public static void Convert(Guid from, out SubD to)
    {
      var documents = RhinoDoc.OpenDocuments();
      foreach (var document in documents)
      {
        // The first document containing the ID decides the outcome; a non-SubD object there throws
        // without any further documents being searched.
        var mesh = document.Objects.FindId(from);
        if (mesh != null)
        {
          // Only the geometry type is checked, not the object class, and duplicating keeps later
          // edits to the result away from the document object.
          if (mesh.Geometry is SubD s)
          {
            to = s.Duplicate() as SubD;
            return;
          }
          throw new ConversionException(typeof(Guid), typeof(SubD), "The object with the matching ID is not a subdivision surface object.");
        }
      }
      throw new ConversionException(typeof(Guid), typeof(SubD), "No object with a matching ID could be found in any of the open documents.");
    }
  }
}
