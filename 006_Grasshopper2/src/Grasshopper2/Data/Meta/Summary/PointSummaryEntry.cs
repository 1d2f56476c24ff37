/*
 * Collects 3D point metadata for one name, counting repeats and growing a bounding box around
 * every valid point; an invalid point only records its object id. Absorb keeps this entry for None
 * and Point values. Any other type moves the ids, types and points, written as text triples, into
 * a new TextualSummaryEntry that callers must use instead.
 */
using Grasshopper2.Collections;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data.Meta.Summary {

  internal sealed class PointSummaryEntry : SummaryEntry {

    public PointSummaryEntry(MetaName name, Guid objectId, Point3d point) : base(name) {
      this.IncludeObjectId(objectId);
      this.IncludeMetaType(MetaType.Point);
      if (point.IsValid) {
        this._data.Add(point);
        // The first valid point seeds the box, and later points are added with Union in Absorb.
        this._bounds = new BoundingBox(point, point);
      }
    }

    internal PointSummaryEntry(MetaName name, IEnumerable<Guid> objectIds, IEnumerable<MetaType> metaTypes) : base(name, objectIds, metaTypes) { }

    /// <summary>
    /// Counts distinct points, not occurrences.
    /// </summary>
    public override int Count => this._data.DistinctCount;

    public override ISummaryEntry Absorb(Guid objectId, MetaValue value) {
      switch (value.Type) {
        // Can all incoming values be modelled as points?
        case MetaType.None:
          this.IncludeObjectId(objectId);
          return this;
        case MetaType.Point:
          this.IncludeObjectId(objectId);
          var pt = (Point3d)value.InternalData;
          if (pt.IsValid) {
            this._data.Add(pt);
            this._bounds.Union(pt);
          }
          return this;
        default:
          // Must upgrade to textual values.
          var t = new TextualSummaryEntry(this.Name, this.Objects, this.Types);
          var format = NumberFormat.Honest.Modify(null, null, null, null, null, null, 2, null, null, null, null, null, null);
          foreach (var (i, _) in this._data) {
            // Each distinct point is absorbed once, as "(x,y,z)" with each coordinate formatted.
            t.Absorb($"({format.Format(i.X)},{format.Format(i.Y)},{format.Format(i.Z)})");
          }
          t.Absorb(objectId, value);
          return t;
      }
    }

    public override ISummaryEntryDisplay EmitDisplay() => new PointSummaryDisplay(this);

    internal readonly ValenceSet<Point3d> _data = [];
    internal BoundingBox _bounds = BoundingBox.Empty;
  }
}
