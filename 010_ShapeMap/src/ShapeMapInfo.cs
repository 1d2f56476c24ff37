/*
 * Grasshopper assembly descriptor for the plug-in, giving its name and a fixed Id, plus
 * bookkeeping that makes each solution end clear the native cache. AddDocumentToHandledDocList
 * subscribes a document's SolutionEnd once per document id and registers DocumentRemoved.
 * DocumentRemoved unsubscribes the document and forgets it when it leaves the document server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper;
using ShapeMap.Components;

namespace ShapeMap
{
  public class ShapeMapInfo : GH_AssemblyInfo
  {
    /// <summary>
    /// Id returns this static value, so the assembly reports the same identity every time.
    /// </summary>
    internal static Guid StaticId = new Guid("98ff4066-2da4-46eb-b33b-564729402d22");

    public ShapeMapInfo() { }
    public override string Name
    {
      get
      {
        return "ShapeMap1.0";
      }
    }

    public override Bitmap Icon
    {
      get
      {
        return null;
      }
    }

    public override string Description
    {
      get
      {
        return "";
      }
    }

    public override Guid Id
    {
      get
      {
        return StaticId;
      }
    }

    public override string AuthorName
    {
      get
      {
        return "";
      }
    }

    public override string AuthorContact
    {
      get
      {
        return "";
      }
    }

    /// <summary>
    /// Created lazily by AddDocumentToHandledDocList. DocumentRemoved reads it without a null
    /// check, which holds because that handler is only attached after the list exists.
    /// </summary>
    public static List<Guid> ClearCacheHandledDocList { get; internal set; }
    public static void Document_SolutionEnd(object sender, GH_SolutionEventArgs e)
    {

      // Clears cached data gathered from all open documents, not only from the sender.
      Utility.ClearCacheData();
    }

    public static void AddDocumentToHandledDocList(GH_Document ghDoc)
    {
      if (ClearCacheHandledDocList == null) { ClearCacheHandledDocList = new List<Guid>(); }
      Guid ghDocId = ghDoc.DocumentID;
      // Keyed by DocumentID, so a repeat call for the same document does not attach SolutionEnd
      // twice.
      if (!ClearCacheHandledDocList.Contains(ghDocId))
      {
        ghDoc.SolutionEnd += Document_SolutionEnd;
        Instances.DocumentServer.DocumentRemoved += DocumentRemoved;
        ClearCacheHandledDocList.Add(ghDocId);
      }
    }

    public static void DocumentRemoved(GH_DocumentServer sender, GH_Document doc)
    {
      if (ClearCacheHandledDocList.Contains(doc.DocumentID))
      {
        doc.SolutionEnd -= Document_SolutionEnd;
        ClearCacheHandledDocList.Remove(doc.DocumentID);
      }
    }
  }
}
