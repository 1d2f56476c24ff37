/*
 * A concurrent list of weak document references, so registration never keeps a document alive.
 */
using Grasshopper2.Collections;

namespace Grasshopper2.Doc;

public partial class Document
{
  sealed class WeakList : ConcurrentList<WeakReference<Document>>
  {
  }
}
