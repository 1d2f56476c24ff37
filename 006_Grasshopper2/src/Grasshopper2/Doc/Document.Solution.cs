/*
 * Exposes the document's SolutionServer, which is created in the constructor.
 */
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Doc;

public partial class Document
{
  public SolutionServer Solution { get; }
}
