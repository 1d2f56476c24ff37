using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Circle = Grasshopper2.Types.Constraints.Consol.Circle;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
    /// <summary>Human-readable names for sketch part – the friendly labels the UI shows
    /// instead of raw ordinals or opaque ids.</summary>
    internal static class SketchNames
    {
        /// <summary>A user-facing name for a constraint, e.g. "Distance" or "Parallel".</summary>
        public static string Describe(Constraint constraint)
        {
            switch (constraint)
            {
                case ParallelLines _: return "Parallel";
                case On _: return "Coincident";
                case Smooth _: return "Smooth Join";
                case Equal equal: return $"Equal {equal.Kind}";
                case Dimension dimension:
                    // Intercept is the one measure whose enum name is not used directly as the
                    // label.
                    return dimension.Measure.Kind == MeasureKind.Intercept
                        ? "Guide Intercept"
                        : dimension.Measure.Kind.ToString();
                case Reference reference: return $"{reference.Measure.Kind} (reference)";
                case Relation relation: return $"{relation.First.Kind} Relation";
            }
            // Any constraint type not matched above shows its bare type name.
            return constraint.GetType().Name;
        }

        /// <summary>A user-facing name for a sketch point – a part and role when it resolves
        /// unambiguously, otherwise its ordinal (e.g. "Point 3"), followed by any wire name.</summary>
        public static string Describe(Sketch sketch, Point point)
        {
            string text;
            if (point.Id == sketch.Origin.Id)
            {
                text = "Origin";
            }
            else
            {
                // A point shared by several parts (a join) lists every owner, comma-separated, in
                // sketch order.
                var owners = sketch.Entities
                    .Where(e => e.Fragments.Any(part => part.Id == point.Id))
                    .Select(owner => $"{KindName(owner)} {Ordinal(sketch, owner)} {RoleOf(owner, point)}")
                    .ToList();
                // A point with no owner falls back to its free-point ordinal.
                text = owners.Count > 0 ? string.Join(", ", owners) : $"Point {Ordinal(sketch, point)}";
            }

            // The wire name is appended whether the point is the origin, owned or free.
            var name = SketchConventions.NameOf(sketch, point.Id);
            if (name != null) text += " · " + name;
            return text;
        }

        /// <summary>A kind name, ordinal and role for one part – "Arc 1", "Point 2" – without
        /// any wire name, for styles that lay the pieces out separately.</summary>
        public static (string Kind, int Ordinal, string Role) LabelParts(Sketch sketch, Entity entity)
        {
            switch (entity)
            {
                case Point point:
                {
                    if (point.Id == sketch.Origin.Id)
                        return ("Origin", 0, null);
                    // Unlike Describe, only the first owner is used, because the tuple holds a
                    // single kind and role.
                    var owner = sketch.Entities.FirstOrDefault(
                        e => e.Fragments.Any(part => part.Id == point.Id));
                    return owner != null
                        ? (KindName(owner), Ordinal(sketch, owner), RoleOf(owner, point))
                        : ("Point", Ordinal(sketch, point), null);
                }

                default: return (KindName(entity), Ordinal(sketch, entity), null);
            }
        }

        /// <summary>A short per-entity label, e.g. "Point 3", "Line 1", "Arc 2" – the numbering
        /// the UI shows instead of raw indexes or ids. Points take <see cref="Describe(Sketch, Point)"/>,
        /// which also reports a point's owning part and role.</summary>
        public static string Label(Sketch sketch, Entity entity)
        {
            if (entity is Point point) return Describe(sketch, point);
            var (kind, ordinal, _) = LabelParts(sketch, entity);
            return $"{kind} {ordinal}";
        }

        /// <summary>A short label for a constraint, e.g. "Distance 2" or "Coincident 1" – its name
        /// plus its 1-based position among constraints of that name.</summary>
        public static string Label(Sketch sketch, Constraint constraint)
        {
            var name = Describe(constraint);
            // Numbering is by the described name, not the type. Two Equal constraints of different
            // kinds, or Dimensions of different measures, therefore count separately. Because of
            // TakeWhile, a constraint missing from the sketch gets the count of all same-named
            // ones plus one.
            var ordinal = sketch.Constraints.TakeWhile(other => other.Id != constraint.Id)
                .Count(other => Describe(other) == name) + 1;
            return $"{name} {ordinal}";
        }

        private static string KindName(Entity entity) => entity.GetType().Name;

        /// <summary>An entity's 1-based position among entities of its kind. Points are counted
        /// among free points only – neither the origin nor a fragment of another part.</summary>
        public static int Ordinal(Sketch sketch, Entity entity)
        {
            var kind = entity.GetType();
            IEnumerable<Entity> peers = sketch.Entities.Where(e => e.GetType() == kind);
            // Points that are fragments of a part, and the origin, are named through their owner
            // or as "Origin". Leaving them out keeps free points numbered 1, 2, 3 without gaps.
            if (entity is Point)
                peers = peers.Where(p => p.Id != sketch.Origin.Id
                    && !sketch.Entities.Any(owner => owner.Fragments.Any(part => part.Id == p.Id)));
            // Counts peers before this entity in sketch order, so the first of its kind is 1. If
            // the entity is not among its peers, the result is one past the peer count.
            return peers.TakeWhile(e => e.Id != entity.Id).Count() + 1;
        }

        /// <summary>A point's role within a part – "start", "end", or "centre" – or "part"
        /// when the owner is of a kind with no named roles.</summary>
        private static string RoleOf(Entity owner, Point point)
        {
            switch (owner)
            {
                // Any point that is not the start is reported as the end, without checking it
                // against the line's other end.
                case Line line: return line.Start.Id == point.Id ? "start" : "end";
                // A circle owns only its centre here, so no comparison is made.
                case Circle _: return "centre";
                case Arc arc: return arc.Centre.Id == point.Id ? "centre"
                    : arc.Start.Id == point.Id ? "start" : "end";
                case Bend bend: return bend.Start.Id == point.Id ? "start" : "end";
                default: return "part";
            }
        }
    }
}
