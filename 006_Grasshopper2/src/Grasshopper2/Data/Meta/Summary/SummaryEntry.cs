/*
 * Base for per-name metadata summaries. Create picks the entry type from the first value, and
 * subclasses keep sorted, duplicate-free lists of object ids and meta types. Entries start as
 * narrow as the value allows, integer before number and number before text. Absorb may swap an
 * entry for a wider one as values arrive.
 */
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data.Meta.Summary {

  public abstract class SummaryEntry : ISummaryEntry {

    public static ISummaryEntry Create(Guid objectId, MetaName name, MetaValue value) {

      switch (value.Type) {
        case MetaType.None:
          // None values represent entities with missing metadata of this kind.
          return new IntegerSummaryEntry(name, new[] { objectId }, null);

        case MetaType.Integer:
          // Start with the most basic type of metadata
          return new IntegerSummaryEntry(name, objectId, (int)value.InternalData);

        case MetaType.Number:
          // Favour integer check over number since for metadata
          // users mostly care about data identity not a deep mathematical
          // comparison.
          double f = (double)value.InternalData;
          if (f.IsInteger32()) {
            return new IntegerSummaryEntry(name, objectId, (int)f);
          }
          return new NumberSummaryEntry(name, objectId, f);

        case MetaType.Text:
          return new TextualSummaryEntry(name, objectId, (string)value.InternalData);

        case MetaType.Colour:
          return new ColourSummaryEntry(name, objectId, (Colour)value.InternalData);

        case MetaType.Point:
          return new PointSummaryEntry(name, objectId, (Rhino.Geometry.Point3d)value.InternalData);

        default:
          // Everything can be textualised
          return new TextualSummaryEntry(name, new[] { objectId }, null).
            Absorb(objectId, value);
      }
    }

    /// <summary>
    /// Copies ids and types as given, without sorting. BinarySearch in the Include methods needs
    /// them already sorted, as they are when they come from another entry's lists.
    /// </summary>
    protected SummaryEntry(MetaName name, IEnumerable<Guid> objectIds = null, IEnumerable<MetaType> metaTypes = null) {
      this.Name = name;
      if (objectIds is not null) {
        this._objectIds.AddRange(objectIds);
      }
      if (metaTypes is not null) {
        this._metaTypes.AddRange(metaTypes);
      }
    }

    public abstract int Count { get; }

    public MetaName Name { get; }
    public IEnumerable<Guid> Objects => this._objectIds;
    public IEnumerable<MetaType> Types => this._metaTypes;

    readonly List<Guid> _objectIds = [];
    readonly List<MetaType> _metaTypes = [];

    /// <summary>
    /// Keeps _objectIds sorted and free of duplicates. BinarySearch returns the complement of the
    /// insertion point when the id is missing, so ~index is where the id goes.
    /// </summary>
    protected void IncludeObjectId(Guid id) {
      int index = this._objectIds.BinarySearch(id);
      if (index < 0) {
        this._objectIds.Insert(~index, id);
      }
    }

    protected void IncludeMetaType(MetaType type) {
      int index = this._metaTypes.BinarySearch(type);
      if (index < 0) {
        this._metaTypes.Insert(~index, type);
      }
    }

    /// <summary>
    /// Returns this entry or a replacement, so callers must store the result.
    /// </summary>
    public abstract ISummaryEntry Absorb(Guid objectId, MetaValue value);

    public abstract ISummaryEntryDisplay EmitDisplay();

  }
}
