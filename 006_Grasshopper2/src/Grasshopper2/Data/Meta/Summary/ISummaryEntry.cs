/*
 * A named summary entry that takes in metadata values one object id at a time through Absorb and
 * can produce its own display.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data.Meta.Summary
{
  public interface ISummaryEntry
  {
    MetaName Name { get; }
    IEnumerable<MetaType> Types { get; }
    IEnumerable<Guid> Objects { get; }
    int Count { get; }
    ISummaryEntry Absorb(Guid objectId, MetaValue value);
    ISummaryEntryDisplay EmitDisplay();
  }
}
