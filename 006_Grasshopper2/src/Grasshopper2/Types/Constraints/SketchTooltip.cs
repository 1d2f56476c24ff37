/*
 * Builds the hover tooltips for the constraint sketch editor. Each factory in SketchTooltips picks
 * an icon, a title and a message for a point, point stack, bend grip, entity or constraint marker.
 * It also fills a private Details builder with labelled rows in the order they are added. Details
 * then turns those rows into display strings, right-aligning the labels and padding numeric values
 * so their decimal points line up. The resulting SketchTooltip only carries this content; nothing
 * appears until Show passes it to Frame.Show.
 */
namespace Grasshopper2.Types.Constraints;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using CSketch = Grasshopper2.Types.Constraints.Consol.Sketch;
using CPoint = Grasshopper2.Types.Constraints.Consol.Point;
using CRelation = Grasshopper2.Types.Constraints.Consol.Constraints.Relation;

/// <summary>
/// A composed tooltip for the constraint sketch editor - an icon, a title, a message and detail rows - shown
/// through the platform tooltip.
/// </summary>
internal readonly struct SketchTooltip
{
    /// <summary>
    /// The details array is stored as given, so whoever builds it should not change it afterwards.
    /// </summary>
    public SketchTooltip(IIcon? icon, string title, string message, LazyStrings[] details)
    {
        Icon = icon;
        Title = title;
        Message = message;
        Details = details;
    }

    public IIcon? Icon { get; }
    public string Title { get; }
    public string Message { get; }
    public LazyStrings[] Details { get; }

    public void Show() => Frame.Show(Icon, Title, Message, Details);
}

/// <summary>
/// The tooltip factories for the constraint sketch editor, one per kind of element the cursor can rest on.
/// </summary>
internal static class SketchTooltips
{
    /// <summary>
    /// These icons are resolved by name once, when the type is first used, and shared by every
    /// tooltip that needs them.
    /// </summary>
    public static readonly IIcon OriginIcon = AbstractIcon.FromName("SketchOrigin");
    public static readonly IIcon FixedPointIcon = AbstractIcon.FromName("SketchFixedPoint");
    public static readonly IIcon FreePointIcon = AbstractIcon.FromName("SketchFreePoint");

    public static SketchTooltip ForPoint(CSketch sketch, CPoint point)
    {
        var details = new Details();
        details.Add("Id", SketchNames.Label(sketch, point));
        // Constraint rows are gathered before choosing the kind, so origin, fixed and free points
        // all list the same constraint rows.
        ConstraintsOn(details, sketch, point);

        // The origin test comes first, so the origin keeps its own title even when its slots are
        // fixed.
        if (point.Id == sketch.Origin.Id)
            return new SketchTooltip(OriginIcon, "Origin", "The fixed origin point for this sketch.", details.ToArray());
        // Only the X slot is tested, so a point whose X is fixed counts as a fixed point whatever
        // its Y slot is.
        if (sketch.IsFixed(point.X))
            return new SketchTooltip(FixedPointIcon, "Fixed Point", "Point in the constraint system anchored to a fixed coordinate.", details.ToArray());

        return new SketchTooltip(FreePointIcon, "Point", "Point in the constraint system which is free to move to satisfy constraints.", details.ToArray());
    }

    /// <summary>
    /// Adds one "Point" row per stacked point, in array order, and uses no icon; an empty stack
    /// yields a tooltip with no detail rows.
    /// </summary>
    public static SketchTooltip ForStack(CSketch sketch, CPoint[] stack)
    {
        var details = new Details();
        foreach (var part in stack)
            details.Add("Point", SketchNames.Label(sketch, part));
        return new SketchTooltip(null, "Point Stack", "A stack of coincident points.", details.ToArray());
    }

    public static SketchTooltip ForGrip(CSketch sketch, Bend bend)
    {
        var details = new Details();
        details.Add("Bend", SketchNames.Label(sketch, bend));
        return new SketchTooltip(SketchButtons.IconOf(SketchTool.Bend), "Bend Grip", "The bulge point for a bending arc.", details.ToArray());
    }

    /// <summary>
    /// Each case adds its measurement rows before the constraint rows, so measured values always
    /// appear directly under the Id row.
    /// </summary>
    public static SketchTooltip ForEntity(CSketch sketch, Entity entity)
    {
        var details = new Details();
        details.Add("Id", SketchNames.Label(sketch, entity));

        switch (entity)
        {
            case Line:
                ConstraintsOn(details, sketch, entity);
                return new SketchTooltip(SketchButtons.IconOf(SketchTool.Line), "Line", "A line connecting two points.", details.ToArray());

            case Circle:
                // The radius is evaluated from the sketch's current values when the tooltip is
                // built, and is formatted as an angle only if the measure's kind is an angle kind.
                details.Add("Radius", Measure.Radius(entity), sketch);
                ConstraintsOn(details, sketch, entity);
                return new SketchTooltip(SketchButtons.IconOf(SketchTool.Circle), "Circle", "A circle defined by a centre and a circumference point.", details.ToArray());

            case Arc:
                details.Add("Radius", Measure.Radius(entity), sketch);
                details.Add("Sweep", Measure.Sweep(entity), sketch);
                ConstraintsOn(details, sketch, entity);
                return new SketchTooltip(SketchButtons.IconOf(SketchTool.Arc), "Arc", "A circular arc defined by a centre and two end-points.", details.ToArray());

            case Bend:
                details.Add("Radius", Measure.Radius(entity), sketch);
                details.Add("Sweep", Measure.Sweep(entity), sketch);
                ConstraintsOn(details, sketch, entity);
                return new SketchTooltip(SketchButtons.IconOf(SketchTool.Bend), "Bend", "A circular arc defined by two end-points and a bulge factor.", details.ToArray());

            case Guide guide:
                // The angle is read straight from the guide's Angle slot through the sketch
                // indexer and is always formatted in degree style.
                details.Add("Angle", sketch[guide.Angle], angle: true);
                ConstraintsOn(details, sketch, entity);
                return new SketchTooltip(
                    SketchButtons.IconOf(guide.Axis != GuideAxis.Horizontal ? SketchTool.VerticalGuide : SketchTool.HorizontalGuide),
                    guide.Axis != GuideAxis.Horizontal ? "Vertical Guide" : "Horizontal Guide",
                    guide.Axis != GuideAxis.Horizontal
                        ? "An infinite guide line defined by its intercept with the x-axis."
                        : "An infinite guide line defined by its intercept with the y-axis.",
                    details.ToArray());

            // Unrecognised entity types fall back to their runtime type name as the title, with no
            // icon and an empty message.
            default:
                ConstraintsOn(details, sketch, entity);
                return new SketchTooltip(null, entity.GetType().Name, string.Empty, details.ToArray());
        }
    }

    public static SketchTooltip ForConstraint(CSketch sketch, SketchMarker marker)
    {
        var constraint = marker.Constraint;
        var icon = SketchButtons.IconOf(constraint);
        var title = SketchNames.Describe(constraint);

        var details = new Details();

        switch (constraint)
        {
            case Fix fix:
                // The marker's host is used when it resolves to a point; if Find returns anything
                // else or null, the Fix constraint's own point is used instead.
                var point = sketch.Find(marker.Host) as CPoint ?? fix.Point;
                details.Add("Id", SketchNames.Label(sketch, point));
                // A point with no name still gets a Name row, left empty, so the row layout stays
                // the same.
                details.Add("Name", SketchConventions.NameOf(sketch, point.Id) ?? string.Empty);
                return new SketchTooltip(icon, title, "A fixed point that a component input can drive by name. Double-click to rename it, or clear the name.", details.ToArray());

            case Dimension dimension:
                details.Add("Id", SketchNames.Label(sketch, constraint));
                // The target is formatted in degree style only when the dimension's measure kind
                // is an angle kind.
                details.Add("Target", dimension.Value, SketchConventions.IsAngle(dimension.Measure.Kind));
                Objects(details, sketch, constraint);
                return new SketchTooltip(icon, title, "Constrain a measurement to a target value. Double-click to change the target, or name it so a component input can drive it.", details.ToArray());

            case Reference reference:
                details.Add("Id", SketchNames.Label(sketch, constraint));
                details.Add("Current", reference.Measure, sketch);
                Objects(details, sketch, constraint);
                return new SketchTooltip(icon, title, "Double-click to change the output code of this measure.", details.ToArray());

            case CRelation relation:
                details.Add("Id", SketchNames.Label(sketch, constraint));
                details.Add("Formula", Formula(relation));
                Objects(details, sketch, constraint);
                return new SketchTooltip(icon, title, "Constrain two measurements to differ by a fixed scale and offset. Double-click to edit them.", details.ToArray());

            default:
                details.Add("Id", SketchNames.Label(sketch, constraint));
                Objects(details, sketch, constraint);
                return new SketchTooltip(icon, title, MessageOf(constraint), details.ToArray());
        }
    }

    /// <summary>
    /// Builds a text such as "2.00×R - 1.50" for a Radius relation with Scale 2 and Offset -1.5:
    /// the name is the first letter of the first measure's kind, and the offset's sign is written
    /// separately from its absolute value.
    /// </summary>
    private static string Formula(CRelation relation)
    {
        var name = relation.First.Kind.ToString().Substring(0, 1);
        // The scale is a plain factor, so it is never formatted as an angle, even when the offset
        // is.
        var scale = Details.Number(relation.Scale, angle: false);
        var offset = Details.Number(System.Math.Abs(relation.Offset), SketchConventions.IsAngle(relation.First.Kind));
        return scale + "×" + name + " " + (relation.Offset < 0 ? "-" : "+") + " " + offset;
    }

    /// <summary>
    /// Returns the fixed explanation for each known relational constraint type; any other type gets
    /// an empty message.
    /// </summary>
    private static string MessageOf(Constraint constraint)
    {
        switch (constraint)
        {
            case Horizontal: return "Constrain a line or a pair of points to be horizontal.";
            case Vertical: return "Constrain a line or a pair of points to be vertical.";
            case ParallelLines: return "Constrain two lines to be parallel with each other.";
            case Perpendicular: return "Constrain two lines to be perpendicular to each other.";
            case Tangent: return "Constrain two curves to be tangent at the point of contact.";
            case Smooth: return "Constrain the curves on either side of this point to be tangent with each other.";
            case Concentric: return "Constrain two circles, arcs or bends to be concentric with each other.";
            case Coincident: return "Constrain two points to be coincident.";
            case On: return "Constrain a point to be coincident with a curve.";
            case Midpoint: return "Constrain a point to be coincident with the middle of a curve.";
            // Radius equality gets its own wording; every other Equal kind is described as equal
            // length.
            case Equal equal: return equal.Kind == MeasureKind.Radius
                ? "Constrain two or more circular curves to have equal radius."
                : "Constrain two or more curves to have equal length.";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Adds one "Object" row per entity the constraint refers to, in the constraint's own order.
    /// </summary>
    private static void Objects(Details details, CSketch sketch, Constraint constraint)
    {
        foreach (var entity in constraint.Entities)
            details.Add("Object", SketchNames.Label(sketch, entity));
    }

    /// <summary>
    /// Scans every sketch constraint and matches entities by Id, so each matching constraint is
    /// listed once even if it names the entity several times.
    /// </summary>
    private static void ConstraintsOn(Details details, CSketch sketch, Entity entity)
    {
        foreach (var constraint in sketch.Constraints)
        {
            // Fix constraints are skipped here, so anchoring never shows up as a constraint row on
            // an entity.
            if (constraint is Fix)
                continue;
            if (constraint.Entities.Any(other => other.Id == entity.Id))
                details.Add("Constraint", SketchNames.Label(sketch, constraint));
        }
    }

    /// <summary>
    /// Collects rows in insertion order; the Numeric flag marks the rows whose values take part in
    /// decimal-point alignment.
    /// </summary>
    private sealed class Details
    {
        private readonly List<(string Label, string Text, bool Numeric)> _rows = new();

        public void Add(string label, string text)
            => _rows.Add((label, text, false));

        public void Add(string label, double value, bool angle)
            => _rows.Add((label, Number(value, angle), true));

        /// <summary>
        /// Non-angle values keep two to six decimals, so 3 gives "3.00" and 1.2345678 gives
        /// "1.234568"; angle values are rounded to exactly two decimals and followed by a degree
        /// sign.
        /// </summary>
        public static string Number(double value, bool angle)
        {
            if (!angle)
                return value.ToString("0.00####", NumberFormatInfo.InvariantInfo);

            return value.ToString("0.00", NumberFormatInfo.InvariantInfo) + "°";
        }

        public void Add(string label, Measure measure, CSketch sketch)
            => Add(label, measure.Evaluate(sketch), angle: SketchConventions.IsAngle(measure.Kind));

        public LazyStrings[] ToArray()
        {
            // With no rows, the shared empty array is returned and no widths are computed.
            if (_rows.Count == 0)
                return System.Array.Empty<LazyStrings>();

            // Labels are right-aligned to the longest one; with "Constraint" (10 characters)
            // present, "Id" is padded with eight spaces.
            int labelWidth = _rows.Max(row => row.Label.Length);
            // Finds the widest integer part among the numeric rows; when there are no numeric
            // rows, DefaultIfEmpty makes it 0.
            int whole = _rows.Where(row => row.Numeric).Select(row => row.Text.IndexOf('.')).DefaultIfEmpty(0).Max();
            var details = new LazyStrings[_rows.Count];
            for (int i = 0; i < _rows.Count; i++)
            {
                var (label, text, numeric) = _rows[i];
                // Numeric values are left-padded so their points line up: with "12.50" and "3.00",
                // whole is 2 and "3.00" gets one leading space, while text rows are left as they
                // are.
                var value = numeric ? new string(' ', whole - text.IndexOf('.')) + text : text;
                details[i] = new LazyStrings((LazyString)(label.PadLeft(labelWidth) + ": " + value));
            }
            return details;
        }
    }
}
