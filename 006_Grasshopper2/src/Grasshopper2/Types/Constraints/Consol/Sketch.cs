using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using static Grasshopper2.Types.Constraints.Consol.Measure;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>
/// An immutable two-dimensional sketch: the origin and the entities built on it, the constraints between them,
/// the values of their slots and the properties attached to entities and constraints.
/// </summary>
internal sealed partial class Sketch
{
    /// <summary>
    /// The origin is one shared point for every sketch; Merge and Union rely on its two slots being
    /// the first ones in the value array.
    /// </summary>
    static readonly Point OriginPoint = new(ID.New(), 0, 1);

    readonly ImmutableArray<double> _values;
    readonly ImmutableArray<bool> _fixed;
    readonly ImmutableDictionary<ID, ImmutableDictionary<string, string>> _properties;

    readonly struct Settings(ErrorAllowance errors, bool fixedDrift)
    {
        public ErrorAllowance Errors { get; } = errors;

        public bool FixedDrift { get; } = fixedDrift;
    }

    readonly Settings _settings;

    /// <summary>The empty sketch: just the origin.</summary>
    public static Sketch Empty { get; } =
        new(ImmutableArray.Create(0d, 0d), ImmutableArray.Create<Entity>(OriginPoint),
            ImmutableArray<Constraints.Constraint>.Empty, ImmutableDictionary<ID, ImmutableDictionary<string, string>>.Empty,
            new Settings(ErrorAllowance.Small, true));

    Sketch(ImmutableArray<double> values, ImmutableArray<Entity> entities, ImmutableArray<Constraints.Constraint> constraints,
        ImmutableDictionary<ID, ImmutableDictionary<string, string>> properties, Settings settings)
    {
        _values = values;
        _properties = properties;
        _settings = settings;
        Entities = entities;
        Constraints = constraints;
        (Roots, _fixed) = Merge(values.Length, entities, constraints);
        CharacteristicLength = TypicalLength();
    }

    Sketch(Sketch structure, ImmutableArray<double> values)
    {
        _values = values;
        _properties = structure._properties;
        _settings = structure._settings;
        Entities = structure.Entities;
        Constraints = structure.Constraints;
        Roots = structure.Roots;
        _fixed = structure._fixed;
        // Only values changed, so roots are kept, but the typical length depends on values and is
        // measured again.
        CharacteristicLength = TypicalLength();
    }

    Sketch(Sketch structure, Settings settings)
    {
        _values = structure._values;
        _properties = structure._properties;
        _settings = settings;
        Entities = structure.Entities;
        Constraints = structure.Constraints;
        Roots = structure.Roots;
        _fixed = structure._fixed;
        // Only settings changed, so the typical length is reused rather than measured again.
        CharacteristicLength = structure.CharacteristicLength;
    }

    /// <summary>The origin – always fixed.</summary>
    public Point Origin => OriginPoint;

    /// <summary>The entities, in order; the first is always the origin.</summary>
    public ImmutableArray<Entity> Entities { get; }

    /// <summary>The constraints, in the order they were made.</summary>
    public ImmutableArray<Constraints.Constraint> Constraints { get; }

    /// <summary>The extent the solver measures its errors against — a typical entity length.</summary>
    public double CharacteristicLength { get; }

    /// <summary>The root slot of each slot: a slot not yet rooted is rooted at itself.</summary>
    internal ImmutableArray<int> Roots { get; }

    /// <summary>How far a solve may leave the requests unmet.</summary>
    public ErrorAllowance AllowErrors => _settings.Errors;

    /// <summary>Whether a solve may nudge an entity you fixed, to keep the drawing solvable — judged against its own size.</summary>
    public bool AllowFixedDrift => _settings.FixedDrift;

    /// <summary>Adds a segment between two points.</summary>
    public Sketch AddLine(Point start, Point end, out Line line)
    {
        line = new(ID.New(), start, end);
        return new(_values, Entities.Add(line), Constraints, _properties, _settings);
    }

    /// <summary>Adds a segment between two loose points, made at the given places.</summary>
    public Sketch AddLine(double x0, double y0, double x1, double y1, out Line line) =>
        AddPoint(x0, y0, out var start).AddPoint(x1, y1, out var end).AddLine(start, end, out line);

    /// <summary>Adds an arc about a centre, through a start and an end.</summary>
    public Sketch AddArc(Point centre, Point start, Point end, out Arc arc)
    {
        arc = new(ID.New(), centre, start, end);
        return new(_values, Entities.Add(arc), Constraints, _properties, _settings);
    }

    /// <summary>Adds a constraint, with a fresh id.</summary>
    public Sketch Add(Constraints.Constraint constraint) => Add(constraint, out _);

    /// <summary>Adds a constraint with a fresh id, handing the added constraint back.</summary>
    public Sketch Add<T>(T constraint, out T added) where T : Constraints.Constraint
    {
        added = (T)constraint.WithId(ID.New());
        // Values are flattened before the structure changes, so each slot holds its old root's
        // value and rejoining under new coincidences starts from the shown positions.
        return new(Flattened(), Entities, Constraints.Add(added), _properties, _settings);
    }

    /// <summary>Replaces a constraint, keeping its id.</summary>
    public Sketch Replace(Constraints.Constraint updated)
    {
        for (var i = 0; i < Constraints.Length; i++)
        {
            if (Constraints[i].Id == updated.Id)
            {
                return new(Flattened(), Entities, Constraints.SetItem(i, updated), _properties, _settings);
            }
        }
        throw new ArgumentException("The sketch has no constraint with that id.", nameof(updated));
    }

    /// <summary>Removes a constraint.</summary>
    public Sketch Remove(Constraints.Constraint constraint) =>
        new(Flattened(), Entities, Constraints.RemoveAll(c => c.Id == constraint.Id), _properties.Remove(constraint.Id),
            _settings);

    /// <summary>
    /// Removes an entity, everything built on it, its fragments that nothing else uses, and every constraint that
    /// named them – or keeps what is left of such a constraint. Removing the origin does nothing.
    /// </summary>
    public Sketch Remove(Entity entity)
    {
        if (entity.Id == Origin.Id)
        {
            return this;
        }

        var doomed = new HashSet<ID> { entity.Id };
        var growing = true;
        // Grows the set to a fixed point: anything built on a doomed entity is doomed too, and so
        // on until a full pass adds nothing.
        while (growing)
        {
            growing = false;
            foreach (var other in Entities)
            {
                if (!doomed.Contains(other.Id) && other.Fragments.Any(part => doomed.Contains(part.Id)))
                {
                    growing |= doomed.Add(other.Id);
                }
            }
        }
        // A doomed curve's own points go with it only when no surviving entity still uses them;
        // the origin is always kept.
        foreach (var curve in Entities.Where(e => doomed.Contains(e.Id)).ToArray())
        {
            foreach (var part in curve.Fragments)
            {
                // The origin is skipped here because removing it is refused at the top.
                if (part.Id != Origin.Id && !Entities.Any(other => !doomed.Contains(other.Id) && other.Fragments.Any(p => p.Id == part.Id)))
                {
                    doomed.Add(part.Id);
                }
            }
        }
        var constraints = ImmutableArray.CreateBuilder<Constraints.Constraint>(Constraints.Length);
        foreach (var constraint in Constraints)
        {
            if (!constraint.Entities.Any(e => doomed.Contains(e.Id)))
            {
                constraints.Add(constraint);
                continue;
            }
            // A constraint naming a doomed entity may survive in reduced form; a null result drops
            // it.
            var rest = constraint.Without(doomed);
            if (rest is not null)
            {
                constraints.Add(rest);
            }
        }
        var kept = new HashSet<ID>(constraints.Select(c => c.Id));
        // Properties go both for doomed entities and for constraints that were dropped, while
        // reduced constraints keep theirs because they keep their ids.
        var properties = _properties
            .RemoveRange(doomed.Concat(Constraints.Where(c => !kept.Contains(c.Id)).Select(c => c.Id)));
        return new(Flattened(), Entities.RemoveAll(e => doomed.Contains(e.Id)), constraints.ToImmutable(), properties,
            _settings);
    }

    /// <summary>
    /// Moves a line's, arc's or bend's start or end to another of the sketch's points, rebinding the constraints
    /// on the curve to the moved one; the replaced curve comes back through <paramref name="reconnected"/>.
    /// </summary>
    public Sketch Reconnect(Entity curve, bool atStart, Point to, out Entity reconnected)
    {
        // The curve is looked up by id, so a stale copy passed in is replaced by the sketch's
        // current one.
        var index = Entities.IndexOf(Find(curve.Id) ?? throw new ArgumentException("The sketch has no such curve.", nameof(curve)));
        var target = Find(to.Id) as Point ?? throw new ArgumentException("The sketch has no such point.", nameof(to));
        Entity replacement = Entities[index] switch
        {
            Line line => atStart ? new Line(line.Id, target, line.End) : new Line(line.Id, line.Start, target),
            Arc arc => atStart ? new Arc(arc.Id, arc.Centre, target, arc.End) : new Arc(arc.Id, arc.Centre, arc.Start, target),
            Bend bend => atStart ? new Bend(bend.Id, target, bend.End, bend.Bulge) : new Bend(bend.Id, bend.Start, target, bend.Bulge),
            _ => throw new ArgumentException("Only lines, arcs and bends have ends to move.", nameof(curve))
        };
        reconnected = replacement;
        // Constraints still hold the old curve object, so they are rebound to the replacement by
        // id, with the same id kept.
        var constraints = Constraints.Select(
            constraint => constraint.Entities.Any(part => part.Id == replacement.Id)
                ? Notation.Rebound(constraint, part => part.Id == replacement.Id ? replacement : part)!
                : constraint).ToImmutableArray();
        return new(Flattened(), Entities.SetItem(index, reconnected), constraints, _properties, _settings);
    }

    /// <summary>
    /// Replaces an entity with another of the same kind: curves that used a replaced point are rebuilt on the new
    /// one, and constraints are carried over to the replacement; a constraint that cannot be carried over is
    /// dropped. With <paramref name="reversed"/> a line or bend is taken to run the other way, and the constraints
    /// that depend on its direction are turned around.
    /// </summary>
    public Sketch Substitute(Entity from, Entity to, bool reversed = false)
    {
        var old = Find(from.Id) ?? throw new ArgumentException("The sketch has no such entity.", nameof(from));
        var replacement = Find(to.Id) ?? throw new ArgumentException("The sketch has no such entity.", nameof(to));
        if (old.Id == Origin.Id)
        {
            throw new ArgumentException("The origin can't be replaced.", nameof(from));
        }
        if (old.GetType() != replacement.GetType())
        {
            throw new ArgumentException("An entity can only be replaced by one of the same kind.", nameof(to));
        }
        if (reversed && old is not Line and not Bend)
        {
            throw new ArgumentException("Only lines and bends can run the other way.", nameof(reversed));
        }
        // Substituting an entity for itself would change nothing, so this returns early once the
        // kind and direction checks have passed.
        if (old.Id == replacement.Id)
        {
            return this;
        }
        var swaps = new Dictionary<ID, Entity> { [old.Id] = replacement };
        // The capacity is exactly one less because only the old entity is skipped, which
        // MoveToImmutable requires.
        var entities = ImmutableArray.CreateBuilder<Entity>(Entities.Length - 1);
        foreach (var entity in Entities)
        {
            if (entity.Id == old.Id)
            {
                continue;
            }
            // Only a point swap changes other entities; curves built on the old point are rebuilt
            // and recorded so constraints on them follow.
            var rebuilt = old is Point point ? Rebuilt(entity, point, (Point)replacement) : entity;
            if (!ReferenceEquals(rebuilt, entity))
            {
                swaps[entity.Id] = rebuilt;
            }
            entities.Add(rebuilt);
        }
        var constraints = ImmutableArray.CreateBuilder<Constraints.Constraint>(Constraints.Length);
        // The old entity's own properties always go; the ids of dropped constraints join them.
        var lapsed = new List<ID> { old.Id };
        foreach (var constraint in Constraints)
        {
            if (!constraint.Entities.Any(entity => swaps.ContainsKey(entity.Id)))
            {
                constraints.Add(constraint);
                continue;
            }
            var rebound = Notation.Substituted(
                constraint,
                entity => swaps.TryGetValue(entity.Id, out var swapped) ? swapped : entity);
            if (rebound is null)
            {
                lapsed.Add(constraint.Id);
            }
            else
            {
                // Turning around uses the original constraint to tell which end or measure named
                // the old curve, since the rebound one already names the replacement.
                constraints.Add(reversed ? TurnedAround(constraint, rebound, old.Id) : rebound);
            }
        }
        return new Sketch(Flattened(), entities.MoveToImmutable(), constraints.ToImmutable(), _properties.RemoveRange(lapsed), _settings);
    }

    /// <summary>
    /// Collapses a round curve – a circle, an arc or a bend – to a point: the curve goes, its points and those tied
    /// to it join the given point (or the origin, if that is among them), and the constraints on the curve are
    /// carried over where they still say something.
    /// </summary>
    public Sketch Collapse(Entity curve, Point remainder)
    {
        var target = Find(curve.Id) ?? throw new ArgumentException("The sketch has no such curve.", nameof(curve));
        if (!IsRound(target))
        {
            throw new ArgumentException("Only circles, arcs and bends can collapse to a point.", nameof(curve));
        }
        var keeper = Find(remainder.Id) as Point ?? throw new ArgumentException("The sketch has no such point.", nameof(remainder));
        // The curve's points and the kept point all end up merged; AtZeroSize may add more to this
        // list.
        var halves = target.Fragments.OfType<Point>().Append(keeper).ToList();
        var constraints = ImmutableArray.CreateBuilder<Constraints.Constraint>(Constraints.Length);
        var lapsed = new List<ID> { target.Id };
        foreach (var constraint in Constraints)
        {
            if (!constraint.Entities.Any(entity => entity.Id == target.Id))
            {
                constraints.Add(constraint);
                continue;
            }
            // With the curve not carried, constraints that only made sense while it had size are
            // dropped, and points on it join the kept point.
            var replacements = AtZeroSize(constraint, target, keeper, halves, carried: false);
            // Keeping the constraint's id in the result means it survives, so its properties stay;
            // otherwise they are cleared.
            if (!replacements.Any(replacement => replacement.Id == constraint.Id))
            {
                lapsed.Add(constraint.Id);
            }
            constraints.AddRange(replacements);
        }
        var result = new Sketch(Flattened(), Entities.RemoveAll(e => e.Id == target.Id), constraints.ToImmutable(),
            _properties.RemoveRange(lapsed), _settings);
        // When the origin is among the merged points, everything joins the origin instead, because
        // the origin can't be substituted away.
        var anchor = halves.Any(point => point.Id == Origin.Id) ? Origin : keeper;
        foreach (var point in halves)
        {
            if (point.Id != anchor.Id && result.Find(point.Id) is Point left)
            {
                result = result.Substitute(left, anchor);
            }
        }
        // Joining points can leave a point on a curve at that curve's own end, or a circle
        // concentric with its own centre; these now say nothing and are removed.
        foreach (var constraint in result.Constraints.Where(constraint => SaysNothing(constraint, anchor.Id)).ToArray())
        {
            result = result.Remove(constraint);
        }
        return result;
    }

    /// <summary>
    /// Collapses a line to one of its ends – the end tied to the origin when only that one is, the start otherwise –
    /// with the other end joining it. Where constraints still name the line, it stays as a carrier of the
    /// characteristic length from the kept end, returned through <paramref name="carrier"/>.
    /// </summary>
    public Sketch Collapse(Line line, out Line? carrier)
    {
        var target = Find(line.Id) as Line ?? throw new ArgumentException("The sketch has no such line.", nameof(line));
        // The end tied to the origin is kept so the origin is never substituted; when both or
        // neither are, the start is kept.
        var kept = IsOrigin(target.End.X) && !IsOrigin(target.Start.X) ? target.End : target.Start;
        var half = ReferenceEquals(kept, target.End) ? target.Start : target.End;
        var halves = new List<Point> { half };
        var constraints = ImmutableArray.CreateBuilder<Constraints.Constraint>(Constraints.Length);
        var lapsed = new List<ID>();
        foreach (var constraint in Constraints)
        {
            if (!constraint.Entities.Any(entity => entity.Id == target.Id))
            {
                constraints.Add(constraint);
                continue;
            }
            if (constraint is Smooth smooth)
            {
                var first = smooth.First.Id == target.Id;
                // A smoothing names which end of the line meets the other curve; when that is not
                // the kept end, it is pointed at the kept end and its direction flag flips.
                constraints.Add((first ? smooth.FirstAtStart : smooth.SecondAtStart) == ReferenceEquals(kept, target.Start)
                    ? smooth
                    : first
                        ? new Smooth(smooth.First, ReferenceEquals(kept, target.Start), smooth.Second, smooth.SecondAtStart,
                            !smooth.Reversed).WithId(smooth.Id)
                        : new Smooth(smooth.First, smooth.FirstAtStart, smooth.Second, ReferenceEquals(kept, target.Start),
                            !smooth.Reversed).WithId(smooth.Id));
                continue;
            }
            var replacements = AtZeroSize(constraint, target, kept, halves, carried: true);
            if (!replacements.Any(replacement => replacement.Id == constraint.Id))
            {
                lapsed.Add(constraint.Id);
            }
            constraints.AddRange(replacements);
        }
        var result = constraints.ToImmutable();
        // Constraints still naming the line keep it as a carrier, so it isn't removed and its
        // properties stay.
        var stays = result.Any(constraint => constraint.Entities.Any(entity => entity.Id == target.Id));
        var pruned = new Sketch(
            Flattened(),
            stays ? Entities : Entities.RemoveAll(e => e.Id == target.Id),
            result,
            stays ? _properties.RemoveRange(lapsed) : _properties.RemoveRange(lapsed).Remove(target.Id),
            _settings);
        carrier = null;
        if (stays)
        {
            // The carrier runs one typical length from the kept end along the old direction; for a
            // zero-length line it points along +x from a kept start and -x from a kept end. E.g.
            // kept end (0,0), other end (3,4), length 2: the new end is at (1.2,1.6).
            var radius = CharacteristicLength;
            var dx = this[half.X] - this[kept.X];
            var dy = this[half.Y] - this[kept.Y];
            var span = Math.Sqrt(dx * dx + dy * dy);
            var ux = span > 0 ? dx / span : (ReferenceEquals(kept, target.Start) ? 1d : -1d);
            var uy = span > 0 ? dy / span : 0d;
            // The far end is moved to a fresh point first, then pinned by a length dimension, so
            // the carrier keeps a definite size after the halves join.
            pruned = pruned
                .AddPoint(this[kept.X] + (ux * radius), this[kept.Y] + (uy * radius), out var outer)
                .Reconnect(target, !ReferenceEquals(kept, target.Start), outer, out var end)
                .Add(new Dimension(Length(end), radius));
            carrier = (Line?)end;
        }
        // When the origin is among the merged points, everything joins the origin instead, because
        // the origin can't be substituted away.
        var anchor = halves.Any(point => point.Id == Origin.Id) ? Origin : kept;
        foreach (var point in halves.Append(kept))
        {
            if (point.Id != anchor.Id && pruned.Find(point.Id) is Point left)
            {
                pruned = pruned.Substitute(left, anchor);
            }
        }
        foreach (var constraint in pruned.Constraints.Where(constraint => SaysNothing(constraint, anchor.Id)).ToArray())
        {
            pruned = pruned.Remove(constraint);
        }
        if (carrier is not null)
        {
            // Later substitutions may rebuild the carrier, so it is looked up again to hand back
            // the current object.
            carrier = (Line?)pruned.Find(carrier.Id);
        }
        return pruned;
    }

    /// <summary>Whether a constraint has become trivial once the points it relates were joined into the given point.</summary>
    static bool SaysNothing(Constraints.Constraint constraint, ID point)
    {
        bool Ends(Entity curve, ID end) => curve switch { Line line => line.Start.Id == end || line.End.Id == end, Arc arc => arc.Start.Id == end || arc.End.Id == end, Bend bend => bend.Start.Id == end || bend.End.Id == end, _ => false };
        bool Centres(Entity first, Entity second, ID centre) =>
            first.Id == centre
            && second switch
            {
                Circle circle => circle.Centre.Id == centre,
                Arc arc => arc.Centre.Id == centre,
                _ => false
            };
        return constraint switch
        {
            On on => on.Point.Id == point && Ends(on.Curve, point),
            Concentric concentric => Centres(concentric.First, concentric.Second, point) || Centres(concentric.Second, concentric.First, point),
            _ => false
        };
    }

    /// <summary>
    /// What a constraint on a curve becomes once the curve has shrunk to the corner point: points that lay on it,
    /// at its middle or at its centre are added to <paramref name="joining"/>, sizes tied to it vanish or pass to
    /// what they were related to, and anything else is kept only when the curve is carried.
    /// </summary>
    static Constraints.Constraint[] AtZeroSize(Constraints.Constraint constraint, Entity curve, Point corner, List<Point> joining, bool carried)
    {
        bool Focus(Measure measure) => measure.Entities.Any(entity => entity.Id == curve.Id);
        bool Sized(Measure measure) => Focus(measure) && measure.Kind is MeasureKind.Length or MeasureKind.Radius;
        bool Carried(Measure measure) => carried || !Focus(measure);
        // When carried, constraints AtZeroSize doesn't rewrite stay as they are; otherwise they
        // are dropped.
        Constraints.Constraint[] unchanged = carried ? [constraint] : [];
        switch (constraint)
        {
            case On on:
                if (carried)
                {
                    return unchanged;
                }
                joining.Add(on.Point);
                return [];
            case Midpoint midpoint:
                joining.Add(midpoint.Point);
                return [];
            case Concentric concentric:
                var other = concentric.First.Id == curve.Id ? concentric.Second : concentric.First;
                if (other is Point centre)
                {
                    joining.Add(centre);
                    return [];
                }
                return [new Concentric(corner, other).WithId(concentric.Id)];
            case Equal equal:
                var rest = equal.Curves.Where(member => member.Id != curve.Id).ToArray();
                // An equal whose member shrank to nothing makes the remaining members zero-sized
                // too; the first remaining member gets a zero dimension.
                var size = new Dimension(equal.Kind == MeasureKind.Length ? Length(rest[0]) : Radius(rest[0]), 0).WithId(ID.New());
                // An equality needs at least two members to keep, and it keeps its id only then.
                if (rest.Length >= 2)
                {
                    return [new Equal(equal.Kind, rest).WithId(equal.Id), size];
                }
                return [size];
            case Relation relation:
                if (Sized(relation.First) && Sized(relation.Second))
                {
                    return [];
                }
                if (Sized(relation.First))
                {
                    if (relation.Scale == 0 || !Carried(relation.Second))
                    {
                        return [];
                    }
                    // From first = scale·second + offset with first at zero, second =
                    // -offset/scale; e.g. scale 2 and offset 6 give a dimension of -3. A zero
                    // scale fixes nothing about second, so it is dropped.
                    return [new Dimension(relation.Second, -relation.Offset / relation.Scale).WithId(ID.New())];
                }
                if (Sized(relation.Second))
                {
                    if (!Carried(relation.First))
                    {
                        return [];
                    }
                    // With second at zero the relation leaves first = offset.
                    return [new Dimension(relation.First, relation.Offset).WithId(ID.New())];
                }
                return unchanged;
            case Dimension dimension when Sized(dimension.Measure):
                return [];
            case Reference reference when Sized(reference.Measure):
                return [];
            default:
                return unchanged;
        }
    }

    /// <summary>An entity rebuilt on another point in place of one it used, or the entity itself where it didn't use it.</summary>
    static Entity Rebuilt(Entity entity, Point from, Point to)
    {
        if (!entity.Fragments.Any(part => part.Id == from.Id))
        {
            return entity;
        }
        Point Swap(Point point) => point.Id == from.Id ? to : point;
        return entity switch
        {
            Line line => new Line(line.Id, Swap(line.Start), Swap(line.End)),
            Circle circle => new Circle(circle.Id, Swap(circle.Centre), circle.Radius),
            Arc arc => new Arc(arc.Id, Swap(arc.Centre), Swap(arc.Start), Swap(arc.End)),
            Bend bend => new Bend(bend.Id, Swap(bend.Start), Swap(bend.End), bend.Bulge),
            _ => throw new InvalidOperationException($"No way to rebuild {entity.GetType().Name}.")
        };
    }

    /// <summary>
    /// Turns a carried-over constraint around for a curve that now runs the other way: a tangent negates its sign,
    /// a smoothing swaps the ends it names on the old curve, and an angle measured on the old curve turns half a turn.
    /// </summary>
    static Constraints.Constraint TurnedAround(Constraints.Constraint original, Constraints.Constraint substituted, ID old)
    {
        // Adds or takes half a turn, keeping the result within ±180; e.g. 30 becomes -150 and -30
        // becomes 150.
        static double HalfTurned(double angle) => angle > 0 ? angle - 180 : angle + 180;
        bool Old(Entity entity) => entity.Id == old;
        bool OldAngle(Measure measure) => measure.Kind == MeasureKind.Angle && measure.Entities.Any(Old);
        return (original, substituted) switch
        {
            (Tangent old180, Tangent fresh) => new Tangent(fresh.First, fresh.Second, -old180.Sign).WithId(original.Id),
            (Smooth old180, Smooth fresh) => new Smooth(fresh.First, fresh.FirstAtStart ^ Old(old180.First), fresh.Second,
                fresh.SecondAtStart ^ Old(old180.Second), fresh.Reversed).WithId(original.Id),
            (Dimension old180, Dimension) when OldAngle(old180.Measure) =>
                ((Dimension)substituted).WithValue(HalfTurned(old180.Value)),
            (Relation old180, Relation) when OldAngle(old180.First) || OldAngle(old180.Second) =>
                ((Relation)substituted).With(old180.Scale,
                    old180.Offset + (OldAngle(old180.First) ? 180 : 0) - (OldAngle(old180.Second) ? 180 * old180.Scale : 0)),
            _ => substituted
        };
    }

    /// <summary>Returns a copy with the value at a slot's root changed; slots joined to the origin stay put.</summary>
    public Sketch WithValue(int slot, double value) =>
        IsOrigin(slot) ? this : new(this, _values.SetItem(Roots[slot], value));

    /// <summary>The allowance a solve may leave unmet, with the rest kept.</summary>
    public Sketch WithAllowErrors(ErrorAllowance allowance) =>
        new(this, new Settings(allowance, _settings.FixedDrift));

    /// <summary>Whether a solve may nudge an entity kept fixed, with the rest kept.</summary>
    public Sketch WithAllowFixedDrift(bool allow) =>
        new(this, new Settings(_settings.Errors, allow));

    /// <summary>The value of a property of an entity or constraint, or null where it has none.</summary>
    public string? Property(ID id, string key) =>
        _properties.TryGetValue(id, out var bag) && bag.TryGetValue(key, out var value) ? value : null;

    /// <summary>The properties of an entity or constraint, by id.</summary>
    public ImmutableDictionary<string, string> Properties(ID id) =>
        _properties.TryGetValue(id, out var bag) ? bag : ImmutableDictionary<string, string>.Empty;

    /// <summary>
    /// Sets a property of an entity or constraint, or clears it when the value is null. Keys start with a letter or
    /// an underscore and hold letters, digits, underscores, full stops and hyphens.
    /// </summary>
    public Sketch WithProperty(ID id, string key, string? value)
    {
        if (!IsPropertyKey(key))
        {
            throw new ArgumentException($"'{key}' is not a valid property key.", nameof(key));
        }
        if (Find(id) is null && FindConstraint(id) is null)
        {
            throw new ArgumentException("The sketch has nothing with that id.", nameof(id));
        }
        var bag = Properties(id);
        bag = value is null ? bag.Remove(key) : bag.SetItem(key, value);
        // An empty bag is removed rather than stored, so a cleared property leaves no entry
        // behind.
        var properties = bag.IsEmpty ? _properties.Remove(id) : _properties.SetItem(id, bag);
        return new Sketch(Flattened(), Entities, Constraints, properties, _settings);
    }

    /// <summary>The sketch written in text notation.</summary>
    public string ToText(string numberFormat = "0.000#########") => Notation.Write(this, numberFormat);

    /// <summary>Reads a sketch from text notation, handing back the problems met.</summary>
    public static Sketch Parse(string text, out ImmutableArray<ParseProblem> problems) => Notation.Read(text, out problems);

    internal static bool IsPropertyKey(string key) =>
        !string.IsNullOrEmpty(key)
        && (char.IsLetter(key[0]) || key[0] == '_')
        && key.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '-');

    /// <summary>Whether a slot is joined to one of the origin's slots.</summary>
    public bool IsOrigin(int slot) => Roots[slot] == Roots[Origin.X] || Roots[slot] == Roots[Origin.Y];

    /// <summary>Finds an entity by id.</summary>
    public Entity? Find(ID id) => Entities.FirstOrDefault(entity => entity.Id == id);

    /// <summary>Finds a constraint by id.</summary>
    public Constraints.Constraint? FindConstraint(ID id) => Constraints.FirstOrDefault(constraint => constraint.Id == id);

    /// <summary>The value at a slot.</summary>
    public double this[int slot] => _values[Roots[slot]];

    /// <summary>The root slot of a slot: a slot not yet rooted is rooted at itself.</summary>
    public int Root(int slot) => Roots[slot];

    /// <summary>Whether a slot was fixed.</summary>
    public bool IsFixed(int slot) => _fixed[Roots[slot]];

    /// <summary>The rooted slots the sketch's geometry uses, one per joined group of slots.</summary>
    public ImmutableArray<int> LiveRoots() =>
        [.. Entities.SelectMany(entity => entity.Slots).Select(slot => Roots[slot]).Distinct()];

    internal double[] CopyValues() => Flattened().ToArray();

    internal Sketch WithValues(double[] values) => new(this, [.. values]);

    /// <summary>
    /// The median length of the lines and round curves, or the diagonal of the points' bounds where there are none.
    /// </summary>
    private double TypicalLength()
    {
        // Reads values through the new roots, so lengths reflect joined slots.
        var reader = new Reader(_values.ToArray(), Roots, 1, -1);
        var lengths = Entities.Where(entity => entity is Line || IsRound(entity))
            .Select(curve => Length(curve).Value(reader).Value)
            .Where(length => length > 0 && !double.IsInfinity(length))
            .OrderBy(length => length).ToArray();
        if (lengths.Length == 0)
        {
            return BoundingDiagonal();
        }
        var middle = lengths.Length / 2;
        return lengths.Length % 2 == 1 ? lengths[middle] : 0.5 * (lengths[middle - 1] + lengths[middle]);
    }

    private double BoundingDiagonal()
    {
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;
        foreach (var point in Entities.OfType<Point>())
        {
            minX = Math.Min(minX, this[point.X]);
            minY = Math.Min(minY, this[point.Y]);
            maxX = Math.Max(maxX, this[point.X]);
            maxY = Math.Max(maxY, this[point.Y]);
        }
        // With no points the bounds stay inverted and the length defaults to 1; a zero diagonal
        // also gives 1, so the solver never scales by zero.
        if (minX > maxX)
        {
            return 1;
        }
        var diagonal = Math.Sqrt(((maxX - minX) * (maxX - minX)) + ((maxY - minY) * (maxY - minY)));
        return diagonal > 0 ? diagonal : 1;
    }

    private static (ImmutableArray<int> Roots, ImmutableArray<bool> Fixed) Merge(int count,
        ImmutableArray<Entity> entities, ImmutableArray<Constraints.Constraint> constraints)
    {
        var parents = new int[count];
        for (var i = 0; i < count; i++)
        {
            parents[i] = i;
        }
        // The origin's slots and fixed points are pinned; a group's root prefers the origin, then a pinned slot.
        var pinned = new bool[count];
        pinned[OriginPoint.X] = true;
        pinned[OriginPoint.Y] = true;
        foreach (var fix in constraints.OfType<Fix>())
        {
            pinned[fix.Point.X] = true;
            pinned[fix.Point.Y] = true;
        }
        // A guide's angle is pinned unless a dimension measures it.
        foreach (var guide in entities.OfType<Guide>())
        {
            // A guide's angle is pinned only while no dimension measures it; once one does, that
            // slot is left free.
            pinned[guide.Angle] = !constraints.Any(constraint => constraint is Dimension dimension && IsOwnAngle(dimension.Measure, guide));
        }
        foreach (var coincident in constraints.OfType<Coincident>())
        {
            Union(parents, pinned, coincident.First.X, coincident.Second.X);
            Union(parents, pinned, coincident.First.Y, coincident.Second.Y);
        }
        var roots = new int[count];
        var sticky = new bool[count];
        for (var i = 0; i < count; i++)
        {
            roots[i] = Find(parents, i);
            // Fixedness is gathered onto the root, so a group is fixed when any of its slots was
            // pinned, e.g. a loose point made coincident with a fixed one.
            sticky[roots[i]] |= pinned[i];
        }
        return ([.. roots], [.. sticky]);
    }

    private static int Find(int[] parents, int slot)
    {
        while (parents[slot] != slot)
        {
            // Path halving: each visited slot is pointed at its grandparent, shortening later
            // finds without recursion.
            parents[slot] = parents[parents[slot]];
            slot = parents[slot];
        }
        return slot;
    }

    private static void Union(int[] parents, bool[] pinned, int first, int second)
    {
        var a = Find(parents, first);
        var b = Find(parents, second);
        if (a == b)
        {
            return;
        }
        // The origin's slots always win the root, so a group joined to the origin is rooted at an
        // origin slot and IsOrigin can test just those two roots; otherwise a pinned root beats an
        // unpinned one, and on a tie the first slot's root is kept.
        if (b == OriginPoint.X || b == OriginPoint.Y || (pinned[b] && !pinned[a] && a != OriginPoint.X && a != OriginPoint.Y))
        {
            parents[a] = b;
        }
        else
        {
            parents[b] = a;
            // The flag is carried only on this branch; when a is hung under b, b is either an
            // origin slot or already pinned, so nothing is lost.
            pinned[a] |= pinned[b];
        }
    }
}
