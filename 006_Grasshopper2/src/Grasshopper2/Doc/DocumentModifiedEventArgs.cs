/*
 * Event data pairing a document with two boolean values, handed unchanged to the generic base
 * constructor.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Doc
{
  public class DocumentModifiedEventArgs : DocumentEventArgs<bool>
  {
    public DocumentModifiedEventArgs(Document document, bool before, bool after) : base(document, before, after)
    {

    }
  }
}
