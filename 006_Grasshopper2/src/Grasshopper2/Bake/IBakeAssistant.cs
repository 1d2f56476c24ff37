/*
 * Contract for baking items into a target: add or replace items by key, yielding identifier
 * strings, and clean leftovers per process.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Data;
using Rhino.DocObjects;

namespace Grasshopper2.Bake
{
  public interface IBakeAssistant
  {
    IEnumerable<string> Add(BakeKey key, IPear pear, ObjectAttributes attributes);
    IEnumerable<string> Replace(BakeKey key, IPear pear, ObjectAttributes attributes);

    int Clean(string processName, Guid processId, HashSet<string> doNotRemove);
  }
}
