/*
 * Collects integer metadata values for one name, counting repeats in a ValenceSet, and replaces
 * itself when a value cannot be kept as an integer. Absorb returns either this entry or a new
 * NumberSummaryEntry or TextualSummaryEntry that takes over its object ids, types and data, so
 * callers must keep the returned entry.
 */
using Grasshopper2.Collections;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data.Meta.Summary {
  internal sealed class IntegerSummaryEntry : SummaryEntry {

    public IntegerSummaryEntry(MetaName name, Guid objectId, int integer) : base(name) {

      this.IncludeObjectId(objectId);
      this.IncludeMetaType(MetaType.Integer);
      this._data.Add(integer);
    }

    internal IntegerSummaryEntry(MetaName name, IEnumerable<Guid> objectIds, IEnumerable<MetaType> metaTypes) : base(name, objectIds, metaTypes) { }

    public override int Count => this._data.Count;

    public override ISummaryEntry Absorb(Guid objectId, MetaValue value) {
      switch (value.Type) {
        // Can all incoming values be modelled as integers?
        case MetaType.None:
          this.IncludeObjectId(objectId);
          return this;
        case MetaType.Integer:
          this.IncludeObjectId(objectId);
          this._data.Add((int)value.InternalData);
          return this;
        case MetaType.Number:
          double f = (double)value.InternalData;
          // Numbers accepted by IsInteger32, such as 4.0, are stored as the integer 4 and the
          // entry stays integral.
          if (f.IsInteger32()) {
            this.IncludeObjectId(objectId);
            this._data.Add((int)f);
            return this;
          }

          // Must upgrade to number values
          var u = new NumberSummaryEntry(this.Name, this.Objects, this.Types);
          // Each distinct integer is copied with its count, so the number entry keeps the tallies
          // before it absorbs the new value.
          foreach (var (i, count) in this._data) {
            u._data.Add(i, count);
          }
          return u.Absorb(objectId, value);
        default:
          // Must upgrade to textual values
          var t = new TextualSummaryEntry(this.Name, this.Objects, this.Types);
          // Counts are not carried over here: each distinct integer is passed once as its decimal
          // text.
          foreach (var (i, count) in this._data) {
            t.Absorb($"{i}");
          }
          t.Absorb(objectId, value);
          return t;
      }
    }

    public override ISummaryEntryDisplay EmitDisplay() => new IntegerSummaryDisplay(this);

    internal readonly ValenceSet<int> _data = [];
  }
}
