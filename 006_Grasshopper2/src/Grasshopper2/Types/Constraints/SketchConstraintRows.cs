/*
 * Builds and orders the rows of the sketch constraint table. Fill reads one constraint against the
 * current sketch and writes each column of a row as display text plus a number, using
 * FormatMeasure, FormatError and ActsOn to make the text. Sort then orders the rows by a chosen
 * column, reading the numbers for numeric columns and the text for the others. Each row's stored
 * Order is both the unsorted order and the final tie-break. SplitAtDecimal splits readouts at the
 * invariant-culture '.' that the formatters emit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints
{
    /// The table the editor shows: one row per constraint, from which it can be ordered.
    internal static class SketchConstraintRows
    {
        /// <summary>
        /// Every value of the column enum, in declaration order.
        /// </summary>
        public static readonly SketchConstraintColumn[] Columns =
            (SketchConstraintColumn[])Enum.GetValues(typeof(SketchConstraintColumn));

        public static readonly string[] Headers =
            { "Constraint", "Acts on", "Target", "Current", "Error", "Status", "Name" };

        /// The columns that sort numerically; the rest sort as text.
        public static bool IsNumeric(SketchConstraintColumn column) => column == SketchConstraintColumn.Target
            || column == SketchConstraintColumn.Current || column == SketchConstraintColumn.Error;

        /// <summary>
        /// Only rows marked edited get their Constraint, Acts on and Name cells rebuilt; the
        /// Target, Current, Error and Status cells are rewritten on every call. A constraint is not
        /// met when its residual exceeds allowed, and its error reads zero when the residual is at
        /// most exact.
        /// </summary>
        public static void Fill(SketchConstraintRow row, Sketch sketch, Constraint constraint,
            HashSet<ID> redundant, double allowed, double exact, bool edited)
        {
            // Empty text and NaN numbers are the defaults for constraint kinds that have no target
            // or current value; Sort places such cells last.
            var target = string.Empty;
            var current = string.Empty;
            var targetNumber = double.NaN;
            var currentNumber = double.NaN;
            if (constraint is Dimension dimension)
            {
                targetNumber = dimension.Value;
                currentNumber = dimension.Measure.Evaluate(sketch);
                target = FormatMeasure(targetNumber, dimension.Measure.Kind);
                current = FormatMeasure(currentNumber, dimension.Measure.Kind);
            }
            else if (constraint is Reference reference)
            {
                currentNumber = reference.Measure.Evaluate(sketch);
                current = FormatMeasure(currentNumber, reference.Measure.Kind);
            }
            else if (constraint is Relation relation)
            {
                // The relation's scale is the sortable number, while the text also shows the
                // offset.
                target = SketchMarkers.RelationText(relation.Scale, relation.Offset);
                targetNumber = relation.Scale;
            }
            else if (constraint is Equal)
            {
                target = "=";
                // Equal has no measured target, so it gets 1 as its number and sorts among the
                // numeric targets.
                targetNumber = 1;
            }
            else if (constraint is Fix fix)
            {
                // A fix shows its point's X and Y as lengths but keeps a NaN number, so it sorts
                // with the empty targets.
                target = FormatMeasure(sketch[fix.Point.X], MeasureKind.Length) + ", " +
                    FormatMeasure(sketch[fix.Point.Y], MeasureKind.Length);
            }

            // A constraint with a count of zero skips the solver, and its Error cell shows a dash.
            // Because NaN > allowed is false, such a constraint is never reported as not met.
            var residual = constraint.Count == 0 ? double.NaN : Solver.Residual(sketch, constraint);
            var notMet = residual > allowed;
            string status;
            // The first matching case wins: a constraint that is redundant and also unmet reads
            // "Redundant".
            if (redundant.Contains(row.Id))
                status = "Redundant";
            else if (notMet)
                status = "Not met";
            else if (constraint is Reference)
                status = "Reference";
            else if (constraint is Coincident)
                status = "Merged";
            else
                status = string.Empty;

            // A fix can only be edited when its point is an input point; dimensions are always
            // editable.
            row.Editable = constraint is Dimension || SketchRelations.CanEdit(constraint, ID.None) ||
                constraint is Fix fix2 && SketchConventions.IsInputPoint(sketch, fix2.Point);
            row.Redundant = redundant.Contains(row.Id);
            row.NotMet = notMet;
            if (edited)
            {
                // For a fix, the name comes from the point named at the fixed location, or else
                // from the point itself. Every other constraint is named by its own row id.
                var pointId = constraint is Fix carried ? SketchConventions.NamedAt(sketch, carried.Point)?.Id ?? carried.Point.Id : row.Id;
                var name = SketchConventions.NameOf(sketch, pointId) ?? string.Empty;
                var formula = SketchConventions.ExpressionOf(sketch, pointId);
                // A name and a formula read "name = formula"; a formula alone stands as the whole
                // name.
                if (formula is not null)
                    name = name.Length == 0 ? formula : name + " = " + formula;
                row.Set(SketchConstraintColumn.Constraint, SketchNames.Describe(constraint), double.NaN);
                row.Set(SketchConstraintColumn.ActsOn,
                    ActsOn(constraint.Entities.Select(entity => SketchNames.LabelParts(sketch, entity)), IsOrdered(constraint)),
                    double.NaN);
                row.Set(SketchConstraintColumn.Name, name, double.NaN);
            }

            row.Set(SketchConstraintColumn.Target, target, targetNumber);
            row.Set(SketchConstraintColumn.Current, current, currentNumber);
            row.Set(SketchConstraintColumn.Error, FormatError(residual, exact), residual);
            row.Set(SketchConstraintColumn.Status, status, double.NaN);
        }

        // Relations and signed measures keep the order of their entities.
        static bool IsOrdered(Constraint constraint) => constraint is Relation
            || constraint is Dimension dimension && Signed(dimension.Measure)
            || constraint is Reference reference && Signed(reference.Measure);

        /// <summary>
        /// A measure is signed only when it has exactly two entities and its kind is Angle, Width
        /// or Height.
        /// </summary>
        static bool Signed(Measure measure) => measure.Entities.Length == 2
            && (measure.Kind == MeasureKind.Angle || measure.Kind == MeasureKind.Width || measure.Kind == MeasureKind.Height);

        /// Several of a kind collapse to one phrase with their numbers gathered onto it.
        /// Entities are (kind, slot, label); a labelled entity keeps its own numbered phrase.
        /// Ordered groups keep their order and only gather neighbouring entities of a kind.
        public static string ActsOn(IEnumerable<(string kind, int slot, string label)> parts, bool ordered)
        {
            // A group either gathers slot numbers (slots set) or holds a fixed phrase (slots
            // null); phrase groups never take more slots.
            var groups = new List<(string kind, List<int> slots, string phrase)>();
            foreach (var (kind, slot, label) in parts)
            {
                // With parts (Point, 2, "A"), the phrase is "Point 2 A". With no label and a slot
                // of zero or less, the phrase is just the kind.
                if (label is not null || slot <= 0)
                {
                    groups.Add((kind, null, label is null ? kind : string.Format("{0} {1} {2}", kind, slot, label)));
                    continue;
                }

                var index = ordered ? groups.Count > 0 && groups[groups.Count - 1].slots is not null && groups[groups.Count - 1].kind == kind
                    ? groups.Count - 1 : -1 : groups.FindIndex(group => group.slots is not null && group.kind == kind);
                if (index < 0)
                    groups.Add((kind, new List<int> { slot }, null));
                else
                    groups[index].slots.Add(slot);
            }

            return string.Join("; ", groups.Select(group =>
            {
                if (group.slots is null)
                    return group.phrase;
                // Unordered slots drop duplicates and sort, so 3, 1, 3 becomes "Points 1, 3";
                // ordered slots are kept exactly as they came.
                var slots = ordered ? group.slots : group.slots.Distinct().OrderBy(slot => slot).ToList();
                var numbers = string.Join(", ", slots.Select(slot => slot.ToString(CultureInfo.InvariantCulture)));
                // The plural "s" is chosen from the count after duplicates are dropped, so 3, 3
                // unordered reads "Point 3".
                return slots.Count == 1 ? group.kind + " " + numbers : group.kind + "s " + numbers;
            }));
        }

        public static string FormatMeasure(double value, MeasureKind kind)
        {
            // A value that could not be evaluated shows a dash instead of a number.
            if (double.IsNaN(value) || double.IsInfinity(value))
                return "—";
            // Angles keep at least one decimal and lengths at least two, with up to six digits: 90
            // reads "90.0°", and 1.23456789 reads "1.234568".
            if (SketchConventions.IsAngle(kind))
                return value.ToString("0.0#####", CultureInfo.InvariantCulture) + "°";
            return value.ToString("0.00####", CultureInfo.InvariantCulture);
        }

        /// Anything that fits within the exactness tolerance is a perfect fit and reads zero;
        /// a very small error reads in scientific form.
        public static string FormatError(double residual, double exact)
        {
            if (double.IsNaN(residual))
                return "—";
            if (residual <= exact)
                return "0";
            // For example, 0.00004 reads "4.0e-5" and 0.0123 reads "0.0123".
            return residual < 0.0001
                ? residual.ToString("0.0e0", CultureInfo.InvariantCulture)
                : residual.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// A readout's value split at its decimal point, so the number stays put as its digits change
        /// and the units wander. Without a point, the sign and leading digits form the whole part.
        public static (string whole, string fraction) SplitAtDecimal(string text)
        {
            // A null input is treated as empty and returns two empty parts.
            text = text ?? string.Empty;
            var dot = text.IndexOf('.');
            if (dot >= 0)
                return (text.Substring(0, dot), text.Substring(dot));

            // With no point, "-7°" splits into "-7" and "°". Both the ASCII hyphen and the Unicode
            // minus count as a sign.
            var whole = 0;
            if (whole < text.Length && (text[whole] == '-' || text[whole] == '\u2212'))
                whole++;
            var digits = whole;
            while (whole < text.Length && char.IsDigit(text[whole])) whole++;
            // A sign with no digits after it, or text such as "—", has no whole part, so
            // everything goes to the second half.
            if (whole == digits)
                whole = 0;
            return (text.Substring(0, whole), text.Substring(whole));
        }

        /// The rows in the order the editor shows them, the stored order when there is no column,
        /// else by the column: numbers numerically, the rest alphabetically; empties last either way.
        public static T[] Sort<T>(IEnumerable<T> rows, SketchConstraintColumn? column, bool descending) where T : SketchConstraintRow
        {
            // With no sort column, the rows come back in their stored order.
            if (column is not SketchConstraintColumn sorted)
                return rows.OrderBy(row => row.Order).ToArray();

            IOrderedEnumerable<T> ordered;
            if (IsNumeric(sorted))
            {
                // Empty cells sort last through this first key. It stays ascending even when
                // descending is set, so the direction only reverses the values.
                var first = rows.OrderBy(row => double.IsNaN(row.Number(sorted)) ? 1 : 0);
                ordered = descending ? first.ThenByDescending(row => row.Number(sorted)) : first.ThenBy(row => row.Number(sorted));
            }
            else
            {
                var first = rows.OrderBy(row => row.Text(sorted).Length == 0 ? 1 : 0);
                // Text is compared case-insensitively under the current culture.
                ordered = descending ? first.ThenByDescending(row => row.Text(sorted), StringComparer.CurrentCultureIgnoreCase)
                    : first.ThenBy(row => row.Text(sorted), StringComparer.CurrentCultureIgnoreCase);
            }

            // Rows with equal cells fall back to their stored order, which keeps the result
            // stable.
            return ordered.ThenBy(row => row.Order).ToArray();
        }
    }
}
