/*
 * Exposes the document's GlobalServer, which is created once per document instance.
 */
using Grasshopper2.Types;
using GrasshopperIO;

namespace Grasshopper2.Doc;

public partial class Document
{
  public GlobalServer Globals { get; }
}
