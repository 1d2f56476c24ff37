/*
 * Builds the button catalogue for a sketch editor: drawing tools and constraint kinds in one set
 * of sections, and output actions in another. Each SketchButton is keyed by one of three enums,
 * gets its shortcut id from SketchShortcuts.IdOf and its icon by name, and constraint or measure
 * buttons also carry their accepted selection patterns wrapped in LazyStrings. SketchButtons maps
 * existing Constraint objects back to a ConstraintKind so the icon of the matching button can be
 * reused. That lookup runs over a lazily built flat array of the editing sections only. Frame and
 * TitleFrame are settable but never assigned here.
 */
using Eto.Drawing;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using System;
using System.Linq;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>
  /// Which of Tool, Kind or Action is set depends on the public constructor used; the other two
  /// stay null, which is what the button lookups in SketchButtons compare against.
  /// </summary>
  sealed class SketchButton
  {
    /// <summary>
    /// Tool is assigned after the private constructor has run. Selections stays null for tool
    /// buttons.
    /// </summary>
    public SketchButton(SketchTool tool, string name, string icon, string info)
      : this(SketchShortcuts.IdOf(tool), name, icon, info)
    {
      Tool = tool;
    }

    public SketchButton(ConstraintKind kind, string name, string icon, string info)
      : this(SketchShortcuts.IdOf(kind), name, icon, info)
    {
      Kind = kind;
      // SelectionsFor throws ArgumentOutOfRangeException for any kind missing from its switch, so
      // a new ConstraintKind needs a case there before a button can be built for it.
      Selections = SketchButtons.SelectionsFor(kind).Select(selection => new LazyStrings(selection)).ToArray();
    }

    public SketchButton(SketchOutputAction action, string name, string icon, string info)
      : this(SketchShortcuts.IdOf(action), name, icon, info)
    {
      Action = action;
      // Only actions for which MeasureOf yields a kind get selection hints; for the rest
      // Selections stays null, so readers of Selections must allow for null.
      if (SketchOutputActions.MeasureOf(action) is ConstraintKind kind)
        Selections = SketchButtons.SelectionsFor(kind).Select(selection => new LazyStrings(selection)).ToArray();
    }

    /// <summary>
    /// All public constructors chain here, passing the shortcut id that SketchShortcuts.IdOf
    /// derives from their enum value.
    /// </summary>
    SketchButton(string id, string name, string icon, string info)
    {
      Id = id;
      Name = name;
      // A null icon name gives a null Icon instead of being passed to FromName.
      Icon = icon is null
        ? null
        : AbstractIcon.FromName(icon);
      Info = info;
    }

    public SketchTool? Tool { get; }
    public ConstraintKind? Kind { get; }
    public SketchOutputAction? Action { get; }
    public string Id { get; }
    public string Name { get; }
    /// <summary>
    /// Computed on every read from SketchShortcuts.Current, so a changed shortcut map shows up
    /// without rebuilding the buttons. A null Id gives an empty string.
    /// </summary>
    public string Shortcut => Id is null
      ? string.Empty
      : SketchShortcuts.Format(SketchShortcuts.Current.Get(Id));
    public IIcon Icon { get; }
    public string Info { get; }
    public LazyStrings[] Selections { get; }
    /// <summary>
    /// Settable so layout code can store where the button is drawn; nothing in this class reads or
    /// assigns it.
    /// </summary>
    public RectangleF Frame { get; set; }
  }

  sealed class SketchButtonSection
  {
    /// <summary>
    /// Buttons keeps the params array as passed, without copying it.
    /// </summary>
    public SketchButtonSection(string title, params SketchButton[] buttons)
    {
      Title = title;
      Buttons = buttons;
    }

    public string Title { get; }
    public SketchButton[] Buttons { get; }
    /// <summary>
    /// Settable like SketchButton.Frame and not assigned here.
    /// </summary>
    public RectangleF TitleFrame { get; set; }
  }

  static class SketchButtons
  {
    /// <summary>
    /// Every call builds new section and button instances, so frames set on one result do not leak
    /// into another. The result is also the source of All, so it drives icon lookup. Each section
    /// holds eight buttons, and each ConstraintKind appears on exactly one of them.
    /// </summary>
    public static SketchButtonSection[] CreateSections() => new[]
    {
      new SketchButtonSection("Draw",
        new SketchButton(SketchTool.Select, "Select",         "ConstraintSelect", "Select points, curves or constraints, and drag entities with an optional orthogonal lock when Shift is pressed. Double-click curves to switch them between primary and construction geometry."),
        new SketchButton(SketchTool.Point,  "Point",          "ConstraintNode", "Add a new point."),
        new SketchButton(SketchTool.Line,   "Line",           "ConstraintLine", "Add a new line by picking two end-points. Hold Shift while picking the second point to assign a horizontal or vertical constraint."),
        new SketchButton(SketchTool.Circle, "Circle",         "ConstraintCircle", "Add a new circle by picking centre and circumference points."),
        new SketchButton(SketchTool.Arc,    "Arc",            "ConstraintArc", "Add a new arc from centre and end-points. Arcs always run anticlockwise."),
        new SketchButton(SketchTool.Bend,   "Bend",           "ConstraintBend", "Add a new bend by picking two end-points and a bulge point. Bends can flip from one side to the other."),
        new SketchButton(SketchTool.HorizontalGuide ,"H-Guide",           "ConstraintHorizontalGuide", "Add an infinite horizontal guide through the picked point."),
        new SketchButton(SketchTool.VerticalGuide ,"V-Guide",           "ConstraintVerticalGuide", "Add an infinite vertical guide through the picked point.")),

      new SketchButtonSection("Dimensional",
        new SketchButton(ConstraintKind.Horizontal,     "Horizontal", "ConstraintHorizontal", "Add a horizontal constraint to a line or between two points."),
        new SketchButton(ConstraintKind.Vertical,       "Vertical",   "ConstraintVertical", "Add a vertical constraint to a line or between two points."),
        new SketchButton(ConstraintKind.Width,          "Width",      "ConstraintWidth", "Add a width constraint to a line or between two points."),
        new SketchButton(ConstraintKind.Height,         "Height",     "ConstraintHeight", "Add a height constraint to a line or between two points."),
        new SketchButton(ConstraintKind.Distance,       "Distance, Length",   "ConstraintLength", "Add a distance constraint between two points, or a length constraint to a curve."),
        new SketchButton(ConstraintKind.Radius,         "Radius",     "ConstraintRadius", "Add a radius constraint to a circle, arc or bend."),
        new SketchButton(ConstraintKind.Fix,            "Fix",        "ConstraintFix", "Fix a point in space by anchoring it to the current coordinate, or release points that are already fixed."),
        new SketchButton(ConstraintKind.Sweep,          "Sweep",      "ConstraintSweep", "Add a sweep angle constraint to an arc or bend.")),

      new SketchButtonSection("Relational",
        new SketchButton(ConstraintKind.Coincident,   "Coincident",   "ConstraintCoincident", "Add a coincidence constraint between two points, or between a point and a curve."),
        new SketchButton(ConstraintKind.Concentric,   "Concentric",   "ConstraintConcentric", "Add a concentricity constraint to a pair of either circles, arcs, or bends. This enforces coincidence of their centres, which could be problematic for bends as their centre points shoot off to infinity as they flip from one side to the other."),
        new SketchButton(ConstraintKind.Parallel,     "Parallel",     "ConstraintParallel", "Add a parallel constraint between two lines."),
        new SketchButton(ConstraintKind.Perpendicular,"Perpendicular","ConstraintPerpendicular", "Add a perpendicularity constraint between two lines."),
        new SketchButton(ConstraintKind.Tangent,      "Tangent",      "ConstraintTangent", "Add a tangency constraint between two curves. This enforces G1 continuity when applied to joined curves."),
        new SketchButton(ConstraintKind.Angle,        "Angle",        "ConstraintAngle", "Add an angle constraint between two lines, or between a single line and the sketch plane x-direction."),
        new SketchButton(ConstraintKind.Equal,        "Equal",        "ConstraintEqual", "Add an equality constraint enforcing identical lengths between multiple lines, or identical radii between multiple circles and arcs."),
        new SketchButton(ConstraintKind.Midpoint,     "Midpoint",     "ConstraintMidpoint", "Add a midpoint constraint between a point and a line, arc, or bend."))
    };

    /// <summary>
    /// These sections are not part of All, so IconOf never finds these buttons. The measure buttons
    /// reuse the icon names of the matching dimensional buttons.
    /// </summary>
    public static SketchButtonSection[] CreateOutputSections() => new[]
    {
      new SketchButtonSection("Select",
        new SketchButton(SketchOutputAction.Chain, "Chain", "ConstraintChain", "Grow the selection to include all primary curves connected to the current selection."),
        new SketchButton(SketchOutputAction.SameCodes, "Same codes", "ConstraintSameCodes", "Grow the selection to include all entities that share an already selected output code.")),

      new SketchButtonSection("Code",
        new SketchButton(SketchOutputAction.SetCodes, "Set codes", "ConstraintSetCode", "Overwrite the output codes of all selected entities. Multiple comma separated codes may be typed and assigned simultaneously."),
        new SketchButton(SketchOutputAction.AddCode, "Add code", "ConstraintAddCode", "Add output codes to all selected entities. Multiple comma separated codes may be typed and appended simultaneously."),
        new SketchButton(SketchOutputAction.ClearCodes, "Clear codes", "ConstraintClearCodes", "Remove all output codes from all selected entities."),
        new SketchButton(SketchOutputAction.Construction, "Construction", "ConstraintConstruction", "Switch the selected curves between primary and construction geometry. Construction geometry is not included in the automatic, topmost output.")),

      new SketchButtonSection("Measure",
        new SketchButton(SketchOutputAction.MeasureDistance, "Distance, Length", "ConstraintLength", "Measure the distance between two points or the length of a curve and output that number."),
        new SketchButton(SketchOutputAction.MeasureRadius, "Radius", "ConstraintRadius", "Measure the radius of a circle, arc, or bend and output that number."),
        new SketchButton(SketchOutputAction.MeasureWidth, "Width", "ConstraintWidth", "Measure the horizontal distance between two points, or the width of a line and output that number."),
        new SketchButton(SketchOutputAction.MeasureHeight, "Height", "ConstraintHeight", "Measure the vertical distance between two points, or the height of a line and output that number."),
        new SketchButton(SketchOutputAction.MeasureAngle, "Angle", "ConstraintAngle", "Measure the angle in degrees between two lines and output that angle."),
        new SketchButton(SketchOutputAction.MeasureSweep, "Sweep", "ConstraintSweep", "Measure the angle in degrees of an arc or bend sweep and output that angle."))
    };

    /// <summary>
    /// Several constraint classes collapse onto one kind: On counts as Coincident, Smooth as
    /// Tangent, and Relation as Equal. A constraint type not listed returns null, and IconOf then
    /// returns no icon.
    /// </summary>
    public static ConstraintKind? KindOf(Constraint constraint)
    {
      switch (constraint)
      {
      case Horizontal _: return ConstraintKind.Horizontal;
      case Vertical _: return ConstraintKind.Vertical;
      case Fix _: return ConstraintKind.Fix;
      case Coincident _:
      case On _: return ConstraintKind.Coincident;
      case Concentric _: return ConstraintKind.Concentric;
      case ParallelLines _: return ConstraintKind.Parallel;
      case Perpendicular _: return ConstraintKind.Perpendicular;
      case Tangent _:
      case Smooth _: return ConstraintKind.Tangent;
      case Equal _:
      case Relation _: return ConstraintKind.Equal;
      case Midpoint _: return ConstraintKind.Midpoint;
      // Dimension and Reference carry no fixed kind, so the kind comes from their measure; for
      // example, a Dimension whose measure is MeasureKind.Sweep maps to ConstraintKind.Sweep.
      case Dimension dimension: return KindOf(dimension.Measure.Kind);
      case Reference reference: return KindOf(reference.Measure.Kind);
      default: return null;
      }
    }

    /// <summary>
    /// Every measure kind not listed, including any added later, falls through to Distance.
    /// Intercept maps to Fix, so an intercept dimension shows the Fix icon.
    /// </summary>
    static ConstraintKind KindOf(MeasureKind measure)
    {
      switch (measure)
      {
      case MeasureKind.Radius: return ConstraintKind.Radius;
      case MeasureKind.Angle: return ConstraintKind.Angle;
      case MeasureKind.Sweep: return ConstraintKind.Sweep;
      case MeasureKind.Width: return ConstraintKind.Width;
      case MeasureKind.Height: return ConstraintKind.Height;
      case MeasureKind.Intercept: return ConstraintKind.Fix;
      default: return ConstraintKind.Distance;
      }
    }

    /// <summary>
    /// Uses First, not FirstOrDefault, so every kind KindOf can return must have a button in
    /// CreateSections, or this throws InvalidOperationException. All sixteen kinds it returns
    /// currently have one.
    /// </summary>
    public static IIcon IconOf(Constraint constraint)
    {
      var kind = KindOf(constraint);
      return kind is null
        ? null
        : All.Value.First(button => button.Kind == kind).Icon;
    }

    /// <summary>
    /// Unlike the constraint overload, a tool with no button gives null through FirstOrDefault and
    /// the null-conditional.
    /// </summary>
    public static IIcon IconOf(SketchTool tool) => All.Value.FirstOrDefault(button => button.Tool == tool)?.Icon;
    /// <summary>
    /// Built once on first use, so icon lookups share one set of button instances that never
    /// receive frames. Flattening keeps section order, so First returns the earliest button of a
    /// kind.
    /// </summary>
    static readonly Lazy<SketchButton[]> All = new Lazy<SketchButton[]>(() => CreateSections().SelectMany(section => section.Buttons).ToArray());
    /// <summary>
    /// Same icon name as the Set codes button, loaded separately so callers can use it without
    /// going through the button list.
    /// </summary>
    public static readonly IIcon CodeIcon = AbstractIcon.FromName("ConstraintSetCode");

    /// <summary>
    /// Returns a new array on every call. The strings are the selection hints wrapped in
    /// LazyStrings by the SketchButton constructors. Sweep, for example, gives two entries, "1 Arc"
    /// and "1 Bend".
    /// </summary>
    public static string[] SelectionsFor(ConstraintKind kind)
    {
      switch (kind)
      {
      case ConstraintKind.Distance: return new[] { "2 Points", "1 Curve" };
      // These four kinds fall through to one shared list, because each accepts either a point pair
      // or a single line.
      case ConstraintKind.Horizontal:
      case ConstraintKind.Vertical:
      case ConstraintKind.Width:
      case ConstraintKind.Height: return new[] { "2 Points", "1 Line" };
      case ConstraintKind.Radius: return new[] { "1 Circle", "1 Arc", "1 Bend" };
      // The N entries name selections of any size; Fix both anchors and releases, which is why
      // fixed and unfixed points are listed apart.
      case ConstraintKind.Fix: return new[] { "N Unfixed Points", "N Fixed Points", "N Free Guides", "N Pinned Guides" };
      case ConstraintKind.Coincident: return new[] { "2 Points", "1 Point + 1 Curve", "1 Point + 1 Guide" };
      case ConstraintKind.Sweep: return new[] { "1 Arc", "1 Bend" };
      case ConstraintKind.Concentric: return new[] { "1 Point + 1 Circle", "1 Point + 1 Arc", "1 Point + 1 Bend", "2 Circles", "2 Arcs", "2 Bends", "1 Circle + 1 Arc", "1 Circle + 1 Bend", "1 Arc + 1 Bend" };
      case ConstraintKind.Parallel:
      case ConstraintKind.Perpendicular: return new[] { "2 Lines", "1 Line + 1 Guide" };
      case ConstraintKind.Angle: return new[] { "2 Lines", "1 Line + 1 Guide", "1 Line", "1 Guide" };
      // From here on the hints are whole instructions rather than counted entity patterns.
      case ConstraintKind.Tangent: return new[] { "Select two curves that share an end.", "Select two curves, at least one of them a circle, arc or bend.", "Select a circle, arc or bend and a guide.", "Select a point where exactly two lines, arcs or bends meet." };
      case ConstraintKind.Equal: return new[] { "Select two or more circles, arcs or bends to give them equal radii.", "Select two or more curves, at least one of them a line, to give them equal lengths." };
      case ConstraintKind.Midpoint: return new[] { "Select a point and a line, arc or bend." };
      // Kinds with no case here, such as any added to ConstraintKind later, throw, and the
      // constraint and measure-action constructors of SketchButton fail with them.
      default: throw new ArgumentOutOfRangeException(nameof(kind));
      }
    }
  }
}
