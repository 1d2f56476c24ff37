using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using System;
using System.Collections.Generic;
using System.Linq;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
	/// <summary>
	/// Collapses near-duplicate sketch geometry: welds near points, joins collinear lines,
	/// arcs and bends, folds dimensions that state equal sizes, and drops duplicate constraints.
	/// </summary>
	internal static class SketchSimplify
	{
		/// <summary>Simplifies <paramref name="sketch"/>, assuming no degree of freedom moves.</summary>
		public static Sketch Simplify(Sketch sketch, out Simplification simplification)
		{
			// A zero or negative allowance falls back to the small default, so the tolerance is
			// never zero.
			ErrorAllowance allowance = sketch.AllowErrors.Value > 0 ? sketch.AllowErrors : ErrorAllowance.Small;
			double tolerance = allowance.InUnits(sketch.CharacteristicLength);

			// Points are welded first, so the curves joined next can see ends shared by merged
			// points.
			sketch = MergePoints(sketch, tolerance, out var mergedPoints);
			sketch = JoinCurves(sketch, tolerance, out var joinedLines, out var joinedArcs);
			// Folding runs before duplicate removal, which may then drop copies the fold leaves
			// behind.
			sketch = FoldEqualDimensions(sketch, out var foldedDimensions);
			sketch = RemoveDuplicates(sketch, out var removedConstraints);

			simplification = new Simplification(mergedPoints, joinedLines, joinedArcs,
				foldedDimensions, removedConstraints);
			return sketch;
		}

		#region Merging near points

		/// <summary>Welds each cluster of points within <paramref name="tolerance"/> to a single point.</summary>
		static Sketch MergePoints(Sketch sketch, double tolerance, out int merged)
		{
			merged = 0;
			Point[] points = sketch.Entities.OfType<Point>().ToArray();
			var fixes = sketch.Constraints.OfType<Fix>().Select(fix => fix.Point.Id).ToHashSet();

			// Union-find over every pair within tolerance.
			int[] parents = Enumerable.Range(0, points.Length).ToArray();
			// Every pair is compared, so this takes quadratic time in the number of points; points
			// chain into one cluster even when its ends lie farther apart than the tolerance.
			for (int i = 0; i < points.Length; i++)
				for (int j = i + 1; j < points.Length; j++)
					if (Distance(sketch, points[i], points[j]) <= tolerance)
						Union(parents, i, j);

			foreach (var cluster in Enumerable.Range(0, points.Length)
				.GroupBy(i => Find(parents, i)).Where(cluster => cluster.Count() > 1))
			{
				Point[] members = cluster.Select(i => points[i]).ToArray();

				// Keep the strongest member: the origin, then the fixed, then the named.
				Point keeper = members.OrderBy(point =>
					point.Id == sketch.Origin.Id ? 0 :
					fixes.Contains(point.Id) ? 1 :
					SketchConventions.NameOf(sketch, point.Id) != null ? 2 : 3).First();

				foreach (Point point in members)
				{
					// A member that cannot be welded stays where it is, so a cluster may be only
					// partly merged.
					if (point.Id == keeper.Id || !CanMerge(sketch, point, keeper, tolerance)) continue;

					sketch = CarryProperty(sketch, point, keeper, "name");
					sketch = CarryProperty(sketch, point, keeper, "expression");
					// The welded point stays construction geometry only when both points were.
					bool construction = SketchConventions.IsConstruction(sketch, keeper) &&
						SketchConventions.IsConstruction(sketch, point);
					sketch = sketch.Substitute(point, keeper);
					// Substitution yields a new sketch, so the keeper is looked up again to refer
					// to the entity in it before its construction flag is set.
					keeper = (Point)sketch.Find(keeper.Id);			// re-fetch the keeper
					sketch = SketchConventions.WithConstruction(sketch, keeper, construction);
					merged++;
				}
			}

			return sketch;
		}

		/// <summary>Whether welding the points cannot damage anything else in the sketch.</summary>
		static bool CanMerge(Sketch sketch, Point point, Point keeper, double tolerance)
		{
			// Never two points of one and the same entity.
			if (sketch.Entities.Any(entity => entity.Fragments.Any(part => part.Id == point.Id) &&
				entity.Fragments.Any(part => part.Id == keeper.Id))) return false;

			// A property carried over must not clash.
			if (Conflicts(sketch, point, keeper, "name") || Conflicts(sketch, point, keeper, "expression"))
				return false;

			// The origin may not take on an expression.
			if (keeper.Id == sketch.Origin.Id && SketchConventions.ExpressionOf(sketch, point.Id) != null)
				return false;

			// No dimension may hold the points apart, and no relation may measure between them.
			foreach (Constraint constraint in sketch.Constraints)
			{
				if (constraint is Dimension dimension)
				{
					// A dimension of about zero between the two points does not hold them apart,
					// so it does not prevent the weld.
					if (AlongBoth(dimension.Measure, point, keeper) && Math.Abs(dimension.Value) > tolerance)
						return false;
				}
				else if (constraint is Relation relation)
				{
					// A relation measuring between the two would lose its meaning once they become
					// one point.
					if (AlongBoth(relation.First, point, keeper) || AlongBoth(relation.Second, point, keeper))
						return false;
				}
			}

			return true;
		}

		/// <summary>Whether <paramref name="measure"/> runs between exactly the two points.</summary>
		static bool AlongBoth(Measure measure, Point point, Point keeper)
		{
			// Exactly two entities are required, so a measure over three or more entities that
			// includes both never blocks the weld.
			return measure.Entities.Length == 2 &&
				measure.Entities.Any(entity => entity.Id == point.Id) &&
				measure.Entities.Any(entity => entity.Id == keeper.Id);
		}

		static bool Conflicts(Sketch sketch, Point point, Point keeper, string key)
		{
			string a = sketch.Property(point.Id, key), b = sketch.Property(keeper.Id, key);
			// Only two different values clash; a value on one side alone is carried over.
			return a != null && b != null && a != b;
		}

		static Sketch CarryProperty(Sketch sketch, Point point, Point keeper, string key)
		{
			string value = sketch.Property(point.Id, key);
			return value != null && sketch.Property(keeper.Id, key) == null ?
				sketch.WithProperty(keeper.Id, key, value) : sketch;
		}

		static double Distance(Sketch sketch, Point a, Point b)
		{
			double dx = sketch[a.X] - sketch[b.X], dy = sketch[a.Y] - sketch[b.Y];
			return Math.Sqrt(dx * dx + dy * dy);
		}

		#endregion

		#region Joining curves

		/// <summary>Joins collinear lines and concentric arcs through points that constrain nothing.</summary>
		static Sketch JoinCurves(Sketch sketch, double tolerance, out int lines, out int arcs)
		{
			lines = arcs = 0;
			bool changed = true;
			// Restarts the scan after every join until a full pass changes nothing.
			while (changed)
			{
				changed = false;

				// Each join changes the sketch, so the points are found again afterwards.
				foreach (var joint in sketch.Entities.OfType<Point>().ToArray())
				{
					Sketch result = TryJoin(sketch, joint, tolerance, out bool line);
					if (result == null) continue;

					sketch = result;
					if (line) lines++; else arcs++;
					changed = true;
					// The array of points is stale after a join, so the scan restarts on the new
					// sketch.
					break;
				}
			}
			return sketch;
		}

		/// <summary>Joins the two curves at <paramref name="joint"/>, if they are compatible.</summary>
		static Sketch TryJoin(Sketch sketch, Point joint, double tolerance, out bool line)
		{
			line = false;
			if (joint.Id == sketch.Origin.Id ||
				SketchConventions.NameOf(sketch, joint.Id) != null ||
				SketchConventions.ExpressionOf(sketch, joint.Id) != null) return null;

			// No constraint may name the point itself, not as part of a larger entity.
			if (sketch.Constraints.Any(constraint => constraint.Entities.Any(entity => entity.Id == joint.Id)))
				return null;

			Entity[] at = sketch.Entities
				.Where(entity => entity.Fragments.Any(part => part.Id == joint.Id)).ToArray();
			// Only two curves of the same kind can be joined; a point shared by three or more
			// curves is left alone.
			if (at.Length != 2 || at[0].GetType() != at[1].GetType() ||
				(!(at[0] is Line) && !(at[0] is Arc) && !(at[0] is Bend))) return null;

			// Each curve must end at the point, not merely pass over it.
			if (!EndAt(at[0], joint, out bool atStartA) || !EndAt(at[1], joint, out bool atStartB))
				return null;
			if (SketchConventions.IsConstruction(sketch, at[0]) != SketchConventions.IsConstruction(sketch, at[1]))
				return null;

			Entity keep = at[0], drop = at[1];
			bool atStartKeep = atStartA, atStartDrop = atStartB;

			// The named curve survives the join.
			if (SketchConventions.NameOf(sketch, drop.Id) != null)
			{
				// If both curves are named, neither name can be dropped, so no join is made.
				if (SketchConventions.NameOf(sketch, keep.Id) != null) return null;
				(keep, drop) = (drop, keep);
				(atStartKeep, atStartDrop) = (atStartDrop, atStartKeep);
			}

			if (sketch.Constraints.Any(constraint => NeedsShape(constraint, keep) || NeedsShape(constraint, drop)))
				return null;

			// Theirs is the curve that reaches the far end; they must meet tangentially.
			SketchShapes.Ends(drop, out Point aStart, out Point aEnd);
			Point far = atStartDrop ? aEnd : aStart;
			if (!Continues(sketch, keep, atStartKeep, drop, atStartDrop, far, tolerance)) return null;
			// When both curves meet at their starts, or both at their ends, they run in opposite
			// directions, so the dropped one is substituted reversed.
			bool reversed = atStartKeep == atStartDrop;		// they meet head to head or tail to tail

			// Two arcs must share their centre.
			double? chord = null;
			// Arcs with different centre points stay apart even when the centres happen to
			// coincide.
			if (keep is Arc kept && drop is Arc cut && kept.Centre.Id != cut.Centre.Id) return null;
			if (keep is Arc || keep is Bend)
			{
				// A circle is left whole, as closing a curve is not folding one.
				double sweep = Measure.Sweep(keep).Evaluate(sketch) + Measure.Sweep(drop).Evaluate(sketch);
				// A combined sweep of 360 degrees would close the curve; the small margin catches
				// sums that fall just short of it through rounding.
				if (sweep >= 359.999999999) return null;

				if (keep is Bend keepBend && drop is Bend dropBend)
				{
					// The bulge follows the combined sweep, its sign taken from either bend.
					int sign = Math.Sign(sketch[keepBend.Bulge]);
					// A straight first bend has no sign of its own, so the sign comes from the
					// second, flipped when the two run head to head or tail to tail.
					if (sign == 0) sign = Math.Sign(sketch[dropBend.Bulge]) * (reversed ? -1 : 1);
					// The bulge is the tangent of a quarter of the sweep, so a combined sweep of
					// 180 degrees gives a bulge of tan(45°) = 1 and 90 degrees gives about 0.414.
					chord = sign * Math.Tan(sweep * Math.PI / 180 / 4);
				}
			}

			sketch = sketch.Reconnect(keep, atStartKeep, far, out Entity joined);
			if (chord.HasValue) sketch = sketch.WithValue(((Bend)joined).Bulge, chord.Value);

			// The joined curve carries on into the dropped one, which leaves the sketch.
			sketch = sketch.Substitute(drop, joined, reversed);

			line = keep is Line;
			// The joint no longer lies on any curve once the dropped curve is gone.
			return sketch.Remove(sketch.Find(joint.Id));
		}

		/// <summary>Whether the dropped curve lies on the kept one's carrier and carries on in its heading.</summary>
		static bool Continues(Sketch sketch, Entity keep, bool keepAtStart,
			Entity drop, bool dropAtStart, Point far, double tolerance)
		{
			var reader = new Reader(sketch);

			// Both lie on one generalised circle.
			var carrier = reader.Carrier(keep);
			// Both the middle of the dropped curve and its far end must lie on the kept curve's
			// carrier, so a curve that only touches it at the joint is not joined.
			if (Math.Abs(carrier.Evaluate(reader.Middle(drop)).Value) > tolerance ||
				Math.Abs(carrier.Evaluate(reader.Location(far)).Value) > tolerance) return false;

			// And their headings there point the same way.
			DualVector aHeading = reader.Heading(keep, keepAtStart);
			// Headings are turned to point away from the joint on the kept curve and onward on the
			// dropped one, so a positive dot product means the path carries straight on rather
			// than doubling back.
			if (keepAtStart) aHeading = -aHeading;
			DualVector bHeading = reader.Heading(drop, dropAtStart);
			if (!dropAtStart) bHeading = -bHeading;
			return DualVector.Dot(aHeading, bHeading).Value > 0;
		}

		/// <summary>Whether <paramref name="constraint"/> depends on the shape of <paramref name="curve"/>.</summary>
		static bool NeedsShape(Constraint constraint, Entity curve) => constraint switch
		{
			Midpoint midpoint => midpoint.Curve.Id == curve.Id,
			Dimension dimension => AlongCurve(dimension.Measure, curve),
			Reference reference => AlongCurve(reference.Measure, curve),
			Relation relation => AlongCurve(relation.First, curve) || AlongCurve(relation.Second, curve),
			Equal equal => equal.Kind == MeasureKind.Length && equal.Curves.Any(entity => entity.Id == curve.Id),
			_ => false
		};

		/// <summary>Whether <paramref name="measure"/> is taken along <paramref name="curve"/>.</summary>
		static bool AlongCurve(Measure measure, Entity curve)
		{
			return SketchConventions.IsAlongCurve(measure.Kind) &&
				measure.Entities.Any(entity => entity.Id == curve.Id);
		}

		/// <summary>Whether exactly one end point of <paramref name="curve"/> is the given point.</summary>
		static bool EndAt(Entity curve, Point point, out bool atStart)
		{
			atStart = false;
			if (!SketchShapes.Ends(curve, out Point start, out Point end)) return false;

			atStart = start.Id == point.Id;
			// True only when the point is exactly one end; a closed curve that starts and ends at
			// it returns false.
			return atStart != (end.Id == point.Id);
		}

		#endregion

		#region Folding equal dimensions

		/// <summary>Members of one fold: a dimension and the curve whose size it states.</summary>
		sealed class Member
		{
			public Dimension Dimension;
			public Entity Curve;
			public MeasureKind Kind;
			public bool Driven;
		}

		/// <summary>Folds dimensioned curves that came out to one value into a single equality.</summary>
		static Sketch FoldEqualDimensions(Sketch sketch, out int saved)
		{
			saved = 0;

			// Every curve worth considering, and every constraint that already speaks of one.
			var keys = new Dictionary<(MeasureKind, ID), int>();
			var curves = new List<(MeasureKind, Entity)>();
			var members = new List<Member>();
			var existing = new List<Equal>();
			var ties = new List<(Relation, MeasureKind, Entity, Entity)>();

			int Key(MeasureKind kind, Entity curve)
			{
				if (!keys.TryGetValue((kind, curve.Id), out int key))
				{
					key = curves.Count;
					keys[(kind, curve.Id)] = key;
					curves.Add((kind, curve));
				}
				return key;
			}

			foreach (Constraint constraint in sketch.Constraints)
			{
				switch (constraint)
				{
					case Dimension dimension:
					{
						(MeasureKind kind, Entity curve)? folded = Folded(sketch, dimension.Measure);
						if (!folded.HasValue) break;

						var (kind, curve) = folded.Value;
						if (curve == null) break;

						// A named or expression-bound dimension is driven from outside and is
						// never folded away by value.
						bool driven = SketchConventions.NameOf(sketch, dimension.Id) != null ||
							SketchConventions.ExpressionOf(sketch, dimension.Id) != null;
						members.Add(new Member { Dimension = dimension, Curve = curve, Kind = kind, Driven = driven });
						Key(kind, curve);
						break;
					}

					case Equal equal:
						existing.Add(equal);
						foreach (Entity curve in equal.Curves) Key(equal.Kind, curve);
						break;

					// Only a plain one-to-one relation, with a scale of 1 and no offset, between
					// curves of one kind acts as an equality.
					case Relation relation when relation.Scale == 1 && relation.Offset == 0 &&
						Folded(sketch, relation.First) is (MeasureKind kind, Entity firstCurve) && firstCurve != null &&
						Folded(sketch, relation.Second) is (MeasureKind other, Entity secondCurve) && secondCurve != null &&
						kind == other && SketchConventions.NameOf(sketch, relation.Id) == null:
						ties.Add((relation, kind, firstCurve, secondCurve));
						Key(kind, firstCurve);
						Key(kind, secondCurve);
						break;
				}
			}

			// Curves already held equal by one constraint.
			int[] parents = Enumerable.Range(0, curves.Count).ToArray();
			foreach (Equal equal in existing)
				foreach (Entity curve in equal.Curves.Skip(1))
					Union(parents, Key(equal.Kind, equal.Curves[0]), Key(equal.Kind, curve));

			// Curves tied one to one by a plain relation.
			foreach (var (_, kind, first, second) in ties)
				Union(parents, Key(kind, first), Key(kind, second));

			// Curves whose free dimensions came out to one value.
			Member[] free = members.Where(member => !member.Driven).OrderBy(member => member.Kind)
				.ThenBy(member => member.Dimension.Value).ToArray();
			for (int i = 1; i < free.Length; i++)
			{
				// After sorting by kind and value, equal values sit next to each other, so only
				// neighbours need comparing.
				if (free[i].Kind == free[i - 1].Kind && Same(free[i].Dimension.Value, free[i - 1].Dimension.Value))
					Union(parents, Key(free[i].Kind, free[i].Curve), Key(free[i - 1].Kind, free[i - 1].Curve));
			}

			// Each group of curves folds into one equality, keeping its driven dimensions, or else a single one.
			for (int root = 0; root < curves.Count; root++)
			{
				if (Find(parents, root) != root) continue;

				var kind = curves[root].Item1;
				Entity[] group = Enumerable.Range(0, curves.Count)
					.Where(key => Find(parents, key) == root).Select(key => curves[key].Item2).ToArray();
				// A group of one curve has nothing to be equal to.
				if (group.Length < 2) continue;

				Equal[] equals = existing.Where(equal => equal.Kind == kind &&
					group.Any(curve => curve.Id == equal.Curves[0].Id)).ToArray();
				Relation[] relations = ties.Where(tie => tie.Item2 == kind &&
					group.Any(curve => curve.Id == tie.Item3.Id)).Select(tie => tie.Item1).ToArray();
				Member[] dimensions = members.Where(member => member.Kind == kind &&
					group.Any(curve => curve.Id == member.Curve.Id)).ToArray();
				// Driven dimensions all survive; otherwise one free dimension is enough to fix the
				// size of the whole group.
				Member[] kept = dimensions.Any(member => member.Driven) ?
					dimensions.Where(member => member.Driven).ToArray() : dimensions.Take(1).ToArray();

				int before = equals.Length + relations.Length + dimensions.Length;
				int after = 1 + kept.Length;
				// Folding happens only when it leaves strictly fewer constraints, counting the one
				// equality as a constraint.
				if (after >= before) continue;

				// Curves are taken in sketch order, so the new equality lists them in a stable
				// order.
				Entity[] ordered = sketch.Entities.Where(curve => group.Any(other => other.Id == curve.Id)).ToArray();
				// An existing equality that covers the whole group is kept in place rather than
				// replaced.
				Equal reuse = equals.FirstOrDefault(equal => equal.Curves.Length == ordered.Length);

				// The dimensions fold into the equal measure, the former ties into it alike.
				foreach (Constraint spent in equals.Where(equal => equal != reuse).Cast<Constraint>()
					.Concat(relations).Concat(dimensions.Where(member => !kept.Contains(member)).Select(member => member.Dimension)))
					sketch = sketch.Remove(spent);

				if (reuse == null) sketch = sketch.Add(new Equal(kind, ordered));
				saved += before - after;
			}

			return sketch;
		}

		/// <summary>The curve a measure states the size of, if it states the size of a single one.</summary>
		internal static (MeasureKind kind, Entity curve)? Folded(Sketch sketch, Measure measure)
		{
			switch (measure.Kind)
			{
				case MeasureKind.Length:
				{
					// The distance between one line's own end points, which is its length.
					ID start = measure.Entities[0].Id, end = measure.Entities[1].Id;
					var line = sketch.Entities.OfType<Line>().FirstOrDefault(existing =>
						(existing.Start.Id == start && existing.End.Id == end) ||
						(existing.Start.Id == end && existing.End.Id == start));
					return line == null ? default((MeasureKind, Entity)?) : (MeasureKind.Length, line);
				}

				case MeasureKind.Radius:
				case MeasureKind.Sweep:
					return (measure.Kind, measure.Entities[0]);

				default:
					return default;
			}
		}

		static bool Same(double a, double b)
		{
			// Values match within a relative error of 1e-9, or an absolute one below 1: 1000 and
			// 1000.0000005 match, 1 and 1.000000002 do not.
			return Math.Abs(a - b) <= 1e-9 * Math.Max(1, Math.Max(Math.Abs(a), Math.Abs(b)));
		}

		#endregion

		#region Removing duplicates

		/// <summary>Drops constraints stating the same thing twice, keeping properties where one copy lacks them.</summary>
		static Sketch RemoveDuplicates(Sketch sketch, out int removed)
		{
			removed = 0;
			var seen = new Dictionary<string, Constraint>();

			foreach (Constraint constraint in sketch.Constraints)
			{
				string signature = Signature(constraint);
				if (signature == null) continue;

				if (!seen.TryGetValue(signature, out Constraint first)) { seen[signature] = constraint; continue; }

				// When both copies carry properties, the first is kept and the later copy stays as
				// well, without being counted.
				bool firstNamed = !sketch.Properties(first.Id).IsEmpty;
				if (sketch.Properties(constraint.Id).IsEmpty) sketch = sketch.Remove(constraint);
				else if (firstNamed) continue;
				else
				{
					// The bare first copy goes, and the later copy with properties takes its place
					// in the table.
					sketch = sketch.Remove(first);
					seen[signature] = constraint;
				}
				removed++;
			}
			return sketch;
		}

		/// <summary>What a constraint states, or null for any other kind.</summary>
		static string Signature(Constraint constraint)
		{
			string Id(Entity entity) => entity.Id.ToString();
			// Symmetric constraints order their two ids ordinally, so the same pair gives one
			// signature in either order.
			string Pair(Entity first, Entity second) =>
				string.CompareOrdinal(Id(first), Id(second)) <= 0 ? Id(first) + " " + Id(second) : Id(second) + " " + Id(first);
			string Measured(Measure measure) => measure.Kind + " " + string.Join(" ", measure.Entities.Select(Id));
			// Round-trip invariant formatting makes a signature match only for bit-for-bit equal
			// values.
			string Number(double value) => value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

			switch (constraint)
			{
				case Fix fix: return "fix " + Id(fix.Point);
				case Coincident coincident: return "coincident " + Pair(coincident.First, coincident.Second);
				// Horizontal and vertical keep the listed order of their entities, so the same
				// entities listed in another order are not treated as duplicates.
				case Horizontal horizontal: return "horizontal " + string.Join(" ", horizontal.Entities.Select(Id));
				case Vertical vertical: return "vertical " + string.Join(" ", vertical.Entities.Select(Id));
				case ParallelLines parallel: return "parallel " + Pair(parallel.First, parallel.Second);
				case Perpendicular perpendicular: return "perpendicular " + Pair(perpendicular.First, perpendicular.Second);
				case Concentric concentric: return "concentric " + Pair(concentric.First, concentric.Second);
				case Tangent tangent: return $"tangent {Pair(tangent.First, tangent.Second)} {tangent.Sign}";
				case On on: return "on " + Id(on.Point) + " " + Id(on.Curve);
				case Midpoint midpoint: return "midpoint " + Id(midpoint.Point) + " " + Id(midpoint.Curve);
				case Smooth smooth:
				{
					string a = $"{Id(smooth.First)} {smooth.FirstAtStart}", b = $"{Id(smooth.Second)} {smooth.SecondAtStart}";
					string pair = string.CompareOrdinal(a, b) <= 0 ? a + " " + b : b + " " + a;
					return $"smooth {pair} {smooth.Reversed}";
				}
				case Dimension dimension: return "dimension " + Measured(dimension.Measure) + " " + Number(dimension.Value);
				case Reference reference: return "reference " + Measured(reference.Measure);
				default: return null;
			}
		}

		#endregion

		#region Disjoint set union

		static int Find(int[] parents, int index)
		{
			while (parents[index] != index)
			{
				// Path halving: each step links a node to its grandparent, keeping later finds
				// short without recursion.
				parents[index] = parents[parents[index]];
				index = parents[index];
			}
			return index;
		}

		static void Union(int[] parents, int a, int b)
		{
			a = Find(parents, a); b = Find(parents, b);
			// The smaller index always becomes the root, so a group's representative is its lowest
			// index and roots come in first-seen order.
			if (a != b) parents[Math.Max(a, b)] = Math.Min(a, b);
		}

		#endregion
	}
}
