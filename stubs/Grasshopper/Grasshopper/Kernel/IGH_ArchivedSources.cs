// Stand-in for the older node editor's SDK: a parameter read from an archive keeps the instance ids of
// its sources until the document has read all its objects and wires them.
using System;
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  internal interface IGH_ArchivedSources
  {
    List<Guid> SourceIds { get; }
  }
}
