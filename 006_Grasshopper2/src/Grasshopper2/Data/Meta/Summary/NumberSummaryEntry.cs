/*
 * Collects non-integral numeric metadata values for one name, counting repeats, and takes integers
 * into the same set as doubles. Absorb returns this entry for None, Integer and Number values. Any
 * other type makes it hand its object ids, types and values to a new TextualSummaryEntry, which is
 * returned and must replace this entry.
 */
using Grasshopper2.Collections;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data.Meta.Summary {

  internal sealed class NumberSummaryEntry : SummaryEntry {

    public NumberSummaryEntry(MetaName name, Guid objectId, double number) : base(name) {
      this.IncludeObjectId(objectId);
      this.IncludeMetaType(MetaType.Number);
      this._data.Add(number);
    }

    internal NumberSummaryEntry(MetaName name, IEnumerable<Guid> objectIds, IEnumerable<MetaType> metaTypes) : base(name, objectIds, metaTypes) { }

    public override int Count => this._data.Count;

    public override ISummaryEntry Absorb(Guid objectId, MetaValue value) {
      switch (value.Type) {
        // Can all incoming values be modelled as numbers?

        case MetaType.None:
          this.IncludeObjectId(objectId);
          return this;
        case MetaType.Integer:
          this.IncludeObjectId(objectId);
          // An Integer value records its own meta type and is then stored as a double.
          this.IncludeMetaType(value.Type);
          this._data.Add((int)value.InternalData);
          return this;
        case MetaType.Number:
          this.IncludeObjectId(objectId);
          this._data.Add((double)value.InternalData);
          return this;
        default:
          // Must upgrade to textual values.
          var t = new TextualSummaryEntry(this.Name, this.Objects, this.Types);
          var format = NumberFormat.Honest.Modify(null, null, null, null, null,
                                                  null, 4, null, null, null, null, null, null);
          // Each distinct number is passed once as formatted text; counts are not carried over.
          foreach (var (i, count) in this._data) {
            t.Absorb(format.Format(i));
          }
          t.Absorb(objectId, value);
          return t;
      }
    }

    public override ISummaryEntryDisplay EmitDisplay() => new NumberSummaryDisplay(this);

    internal readonly ValenceSet<double> _data = [];
  }
}
