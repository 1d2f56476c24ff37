/*
 * Draws and edits two side-by-side columns of display-style properties, one for the standard state
 * and one for the selected state, with a strip of category icons between them. The constructor
 * builds one control per GuiseProp in each column from the given Guises, lays them out in titled
 * rows, and wires the paint, mouse and key handlers. Clicks select, activate or edit controls, and
 * every edit goes through OnGuisesChanged, which reads all controls back into a new Guises value
 * and raises GuisesChanged. Setting Guises runs the other way and loads values into the existing
 * controls. Inactive controls inherit along GuiseIndex fallback chains, which painting and
 * tooltips follow, and a one-shot timer shows a tooltip once the pointer rests.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cmd = Grasshopper2.Eto.Forms.Cmd;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Display.UI
{
  /// <summary>
  /// Custom-drawn editor. The GuiseControl objects it holds are positioned, hit-tested and painted
  /// by this class itself; none of them is added here as a child widget, so all geometry comes from
  /// Layout and all input arrives through the handlers below.
  /// </summary>
  internal sealed class GuiseEditorControl : Drawable
  {
    /// <summary>
    /// One-shot hover timer. MouseMoveHandler re-arms it for 500 ms on every button-free move, and
    /// MouseDownHandler and MouseLeaveHandler disarm it, so a tooltip appears only after the
    /// pointer rests over the same spot.
    /// </summary>
    private readonly System.Threading.Timer _timer;
    /// <summary>
    /// One control per GuiseProp in each column, indexed by (int)GuiseProp. A property sits at the
    /// same index in both arrays, which Find(GuiseIndex) and the Stack helpers rely on.
    /// </summary>
    private readonly GuiseControl[] _standard, _selected;
    /// <summary>
    /// Section label lines for both columns; Layout sets their positions and PaintLabels draws
    /// them.
    /// </summary>
    private readonly GuiseLabels _labels;
    /// <summary>
    /// Category icons for the middle strip, plus the symbol and stripe glyphs that the symbol and
    /// stripe controls are painted with.
    /// </summary>
    private readonly GuiseIcons _icons;

    private const int Spacing = 4;
    private const int LabelAbove = 20;
    private const int LabelBelow = 10;

    #region constructor

    public GuiseEditorControl
    (
      Guises guises
    )
    {
      // Starting size only. Width drives the column geometry in Layout, while Height is
      // overwritten there to fit the stacked rows.
      Width = 500;
      Height = 600;
      Padding = 4;
      ShowInheritance = true;

      // Focusable so that KeyDownHandler receives arrow, Escape and Delete keys; MouseDownHandler
      // calls Focus on every press.
      CanFocus = true;
      // A null argument falls back to the default set. The field must be assigned before the
      // arrays below are built, because they read from it.
      _guises = guises ?? Defaults.GrasshopperDefault;

      // Controls start from the unresolved guises, and each one gets the matching Has flag next to
      // its value.
      _standard = CreateControlArray(GuiseState.Standard, _guises.StandardUnresolved);
      _selected = CreateControlArray(GuiseState.Selected, _guises.SelectedUnresolved);

      _labels = new();
      _icons = new();

      // Must run after _labels and _icons exist, because Layout writes label lines and icon boxes
      // into both.
      Layout();
      // Layout may itself change Height, which raises SizeChanged again; the second pass computes
      // the same height and stops there because of the y != Height guard.
      SizeChanged += (_, __) => Layout();

      Paint += PaintHandler;
      MouseMove += MouseMoveHandler;
      MouseDown += MouseDownHandler;
      MouseUp += MouseUpHandler;
      MouseLeave += MouseLeaveHandler;
      KeyDown += KeyDownHandler;

      // Created disarmed: Infinite due time and period mean it never fires until MouseMoveHandler
      // calls Change.
      _timer = new
      (
        (state) =>
        {
          // The callback runs on a thread-pool thread. It disarms the timer first so it fires once
          // per rest, then marshals ShowTooltip onto the UI thread through
          // Application.Instance.Invoke.
          _timer.Change(Timeout.Infinite, Timeout.Infinite);
          global::Eto.Forms.Application.Instance.Invoke(ShowTooltip);
        },
        null,
        Timeout.Infinite,
        Timeout.Infinite
      );
    }

    #endregion
    #region members

    /// <summary>
    /// Standard controls first, then selected. This order decides paint order and the order of
    /// iteration in selection clearing, deletion and nudging.
    /// </summary>
    public IEnumerable<GuiseControl> AllControls
    {
      get
      {
        for (int i = 0; i < _standard.Length; i++)
          yield return _standard[i];
        for (int i = 0; i < _selected.Length; i++)
          yield return _selected[i];
      }
    }

    #endregion
    #region controls - set-up

    /// <summary>
    /// Builds one column. Slot (int)p holds the control for property p, and each control gets a
    /// GuiseIndex pairing the property with the column state, the guise's Has flag and the current
    /// value.
    /// </summary>
    private static GuiseControl[] CreateControlArray(GuiseState state, Guise guise)
    {
      // The length is the largest GuiseProp value plus one, so every enum value indexes directly.
      // The Cast<byte> step unboxes each value and only succeeds while GuiseProp's underlying type
      // is byte. Only the length of this array is used.
      var index = new int[1 + (int)(byte)Enum.GetValues(typeof(GuiseProp)).Cast<byte>().Max()];

      var control = new GuiseControl[index.Length];
      control[(int)GuiseProp.PointColour] = new ColourControl(new GuiseIndex(GuiseProp.PointColour, state), guise.Points.HasColour, guise.Points.Colour);
      control[(int)GuiseProp.PointSymbol] = new SymbolControl(new GuiseIndex(GuiseProp.PointSymbol, state), guise.Points.HasSymbol, guise.Points.Symbol);
      control[(int)GuiseProp.PointRadius] = new PtSizeControl(new GuiseIndex(GuiseProp.PointRadius, state), guise.Points.HasSize, guise.Points.Size);

      control[(int)GuiseProp.CurveColour] = new ColourControl(new GuiseIndex(GuiseProp.CurveColour, state), guise.Curves.HasColour, guise.Curves.Colour);
      control[(int)GuiseProp.CurveStroke] = new StrokeControl(new GuiseIndex(GuiseProp.CurveStroke, state), guise.Curves.HasStroke, guise.Curves.Stroke);
      control[(int)GuiseProp.CurveDashes] = new DashesControl(new GuiseIndex(GuiseProp.CurveDashes, state), guise.Curves.HasDashes, guise.Curves.Dashes);

      control[(int)GuiseProp.EdgeNakedColour] = new ColourControl(new GuiseIndex(GuiseProp.EdgeNakedColour, state), guise.NakedEdges.HasColour, guise.NakedEdges.Colour);
      control[(int)GuiseProp.EdgeNakedStroke] = new StrokeControl(new GuiseIndex(GuiseProp.EdgeNakedStroke, state), guise.NakedEdges.HasStroke, guise.NakedEdges.Stroke);
      control[(int)GuiseProp.EdgeNakedDashes] = new DashesControl(new GuiseIndex(GuiseProp.EdgeNakedDashes, state), guise.NakedEdges.HasDashes, guise.NakedEdges.Dashes);
      control[(int)GuiseProp.EdgeInnerColour] = new ColourControl(new GuiseIndex(GuiseProp.EdgeInnerColour, state), guise.InnerEdges.HasColour, guise.InnerEdges.Colour);
      control[(int)GuiseProp.EdgeInnerStroke] = new StrokeControl(new GuiseIndex(GuiseProp.EdgeInnerStroke, state), guise.InnerEdges.HasStroke, guise.InnerEdges.Stroke);
      control[(int)GuiseProp.EdgeInnerDashes] = new DashesControl(new GuiseIndex(GuiseProp.EdgeInnerDashes, state), guise.InnerEdges.HasDashes, guise.InnerEdges.Dashes);
      control[(int)GuiseProp.TrimNakedColour] = new ColourControl(new GuiseIndex(GuiseProp.TrimNakedColour, state), guise.NakedTrims.HasColour, guise.NakedTrims.Colour);
      control[(int)GuiseProp.TrimNakedStroke] = new StrokeControl(new GuiseIndex(GuiseProp.TrimNakedStroke, state), guise.NakedTrims.HasStroke, guise.NakedTrims.Stroke);
      control[(int)GuiseProp.TrimNakedDashes] = new DashesControl(new GuiseIndex(GuiseProp.TrimNakedDashes, state), guise.NakedTrims.HasDashes, guise.NakedTrims.Dashes);
      control[(int)GuiseProp.TrimInnerColour] = new ColourControl(new GuiseIndex(GuiseProp.TrimInnerColour, state), guise.InnerTrims.HasColour, guise.InnerTrims.Colour);
      control[(int)GuiseProp.TrimInnerStroke] = new StrokeControl(new GuiseIndex(GuiseProp.TrimInnerStroke, state), guise.InnerTrims.HasStroke, guise.InnerTrims.Stroke);
      control[(int)GuiseProp.TrimInnerDashes] = new DashesControl(new GuiseIndex(GuiseProp.TrimInnerDashes, state), guise.InnerTrims.HasDashes, guise.InnerTrims.Dashes);
      control[(int)GuiseProp.NonManifoldColour] = new ColourControl(new GuiseIndex(GuiseProp.NonManifoldColour, state), guise.NonManifold.HasColour, guise.NonManifold.Colour);
      control[(int)GuiseProp.NonManifoldStroke] = new StrokeControl(new GuiseIndex(GuiseProp.NonManifoldStroke, state), guise.NonManifold.HasStroke, guise.NonManifold.Stroke);
      control[(int)GuiseProp.NonManifoldDashes] = new DashesControl(new GuiseIndex(GuiseProp.NonManifoldDashes, state), guise.NonManifold.HasDashes, guise.NonManifold.Dashes);

      control[(int)GuiseProp.IsoCurveColour] = new ColourControl(new GuiseIndex(GuiseProp.IsoCurveColour, state), guise.Isocurves.HasColour, guise.Isocurves.Colour);
      control[(int)GuiseProp.IsoCurveStroke] = new StrokeControl(new GuiseIndex(GuiseProp.IsoCurveStroke, state), guise.Isocurves.HasStroke, guise.Isocurves.Stroke);
      control[(int)GuiseProp.IsoCurveDashes] = new DashesControl(new GuiseIndex(GuiseProp.IsoCurveDashes, state), guise.Isocurves.HasDashes, guise.Isocurves.Dashes);

      control[(int)GuiseProp.PlaneLineColour] = new ColourControl(new GuiseIndex(GuiseProp.PlaneLineColour, state), guise.Planes.HasLinesColour, guise.Planes.ColourLines);
      control[(int)GuiseProp.PlaneXAxisColour] = new ColourControl(new GuiseIndex(GuiseProp.PlaneXAxisColour, state), guise.Planes.HasXAxisColour, guise.Planes.ColourXAxis);
      control[(int)GuiseProp.PlaneYAxisColour] = new ColourControl(new GuiseIndex(GuiseProp.PlaneYAxisColour, state), guise.Planes.HasYAxisColour, guise.Planes.ColourYAxis);
      // Plane strokes are capped at 10, which is also the limit NudgeValues clamps to for these
      // two controls.
      control[(int)GuiseProp.PlaneLineStroke] = new StrokeControl(new GuiseIndex(GuiseProp.PlaneLineStroke, state), guise.Planes.HasLineStroke, guise.Planes.LineStroke) { Maximum = 10 };
      control[(int)GuiseProp.PlaneAxisStroke] = new StrokeControl(new GuiseIndex(GuiseProp.PlaneAxisStroke, state), guise.Planes.HasAxisStroke, guise.Planes.AxisStroke) { Maximum = 10 };

      control[(int)GuiseProp.PlanarNaturalColour] = new ColourControl(new GuiseIndex(GuiseProp.PlanarNaturalColour, state), guise.PlanarNatural.HasColour, guise.PlanarNatural.Colour);
      control[(int)GuiseProp.PlanarNaturalLuster] = new LusterControl(new GuiseIndex(GuiseProp.PlanarNaturalLuster, state), guise.PlanarNatural.HasLuster, guise.PlanarNatural.Luster);
      control[(int)GuiseProp.PlanarNaturalStripe] = new StripeControl(new GuiseIndex(GuiseProp.PlanarNaturalStripe, state), guise.PlanarNatural.HasStripe, guise.PlanarNatural.Stripe);

      control[(int)GuiseProp.CurvedNaturalColour] = new ColourControl(new GuiseIndex(GuiseProp.CurvedNaturalColour, state), guise.CurvedNatural.HasColour, guise.CurvedNatural.Colour);
      control[(int)GuiseProp.CurvedNaturalLuster] = new LusterControl(new GuiseIndex(GuiseProp.CurvedNaturalLuster, state), guise.CurvedNatural.HasLuster, guise.CurvedNatural.Luster);
      control[(int)GuiseProp.CurvedNaturalStripe] = new StripeControl(new GuiseIndex(GuiseProp.CurvedNaturalStripe, state), guise.CurvedNatural.HasStripe, guise.CurvedNatural.Stripe);

      control[(int)GuiseProp.PlanarTrimmedColour] = new ColourControl(new GuiseIndex(GuiseProp.PlanarTrimmedColour, state), guise.PlanarTrimmed.HasColour, guise.PlanarTrimmed.Colour);
      control[(int)GuiseProp.PlanarTrimmedLuster] = new LusterControl(new GuiseIndex(GuiseProp.PlanarTrimmedLuster, state), guise.PlanarTrimmed.HasLuster, guise.PlanarTrimmed.Luster);
      control[(int)GuiseProp.PlanarTrimmedStripe] = new StripeControl(new GuiseIndex(GuiseProp.PlanarTrimmedStripe, state), guise.PlanarTrimmed.HasStripe, guise.PlanarTrimmed.Stripe);

      control[(int)GuiseProp.CurvedTrimmedColour] = new ColourControl(new GuiseIndex(GuiseProp.CurvedTrimmedColour, state), guise.CurvedTrimmed.HasColour, guise.CurvedTrimmed.Colour);
      control[(int)GuiseProp.CurvedTrimmedLuster] = new LusterControl(new GuiseIndex(GuiseProp.CurvedTrimmedLuster, state), guise.CurvedTrimmed.HasLuster, guise.CurvedTrimmed.Luster);
      control[(int)GuiseProp.CurvedTrimmedStripe] = new StripeControl(new GuiseIndex(GuiseProp.CurvedTrimmedStripe, state), guise.CurvedTrimmed.HasStripe, guise.CurvedTrimmed.Stripe);

      // Mesh edge strokes go through MeshEdgesForEditing, the same path LoadGuise uses, so a
      // freshly built column and a reloaded one start from the same welded value.
      var edges = MeshEdgesForEditing(state, guise);
      // These four mesh strokes set Minimum to 0, so NudgeValues can step them down to zero width.
      control[(int)GuiseProp.MeshWeldedStroke] = new StrokeControl(new GuiseIndex(GuiseProp.MeshWeldedStroke, state), edges.HasWelded, edges.Welded) { Minimum = 0 };
      control[(int)GuiseProp.MeshUnweldedStroke] = new StrokeControl(new GuiseIndex(GuiseProp.MeshUnweldedStroke, state), edges.HasUnwelded, edges.Unwelded) { Minimum = 0 };
      control[(int)GuiseProp.MeshNakedStroke] = new StrokeControl(new GuiseIndex(GuiseProp.MeshNakedStroke, state), edges.HasNaked, edges.Naked) { Minimum = 0 };
      control[(int)GuiseProp.MeshNonManifoldStroke] = new StrokeControl(new GuiseIndex(GuiseProp.MeshNonManifoldStroke, state), edges.HasNonManifold, edges.NonManifold) { Minimum = 0 };

      return control;
    }

    /// <summary>
    /// Returns the guise's mesh edges, except in the standard column when the welded width is
    /// unset. In that case it rebuilds them with the welded width from Defaults.Standard and keeps
    /// the unwelded, naked and non-manifold values as they were, so the standard column starts from
    /// that default welded width instead of an unset one. The selected column is always returned
    /// unchanged.
    /// </summary>
    private static GuiseMeshEdges MeshEdgesForEditing(GuiseState state, Guise guise)
    {
      var edges = guise.MeshEdges;
      if (state is GuiseState.Standard && !edges.HasWelded)
      {
        edges = new GuiseMeshEdges
        (
          Defaults.Standard.MeshEdges.Welded,
          edges.Unwelded,
          edges.Naked,
          edges.NonManifold
        );
      }

      return edges;
    }

    /// <summary>
    /// Pushes one guise into the existing controls of a single column. Each chain of is-patterns
    /// checks that every slot of a group holds the expected control type, and it skips the whole
    /// group if any slot does not. Nothing is raised or redrawn here; the Guises setter calls this
    /// and then raises the event and invalidates.
    /// </summary>
    private void LoadGuise(GuiseState state, Guise guise)
    {
      if (Find(new GuiseIndex(GuiseProp.PointColour, state)) is ColourControl point_col)
      if (Find(new GuiseIndex(GuiseProp.PointSymbol, state)) is SymbolControl symbol)
      if (Find(new GuiseIndex(GuiseProp.PointRadius, state)) is PtSizeControl point_size)
      LoadPointGuise(guise.Points, point_col, symbol, point_size);

      // Plane controls are matched to LoadPlaneGuise's parameters by position: X colour, Y colour,
      // line colour, axis stroke, then line stroke.
      if (Find(new GuiseIndex(GuiseProp.PlaneXAxisColour, state)) is ColourControl plane_x)
      if (Find(new GuiseIndex(GuiseProp.PlaneYAxisColour, state)) is ColourControl plane_y)
      if (Find(new GuiseIndex(GuiseProp.PlaneLineColour, state)) is ColourControl plane_linecol)
      if (Find(new GuiseIndex(GuiseProp.PlaneAxisStroke, state)) is StrokeControl plane_axisstroke)
      if (Find(new GuiseIndex(GuiseProp.PlaneLineStroke, state)) is StrokeControl plane_linestroke)
      LoadPlaneGuise(guise.Planes, plane_x, plane_y, plane_linecol, plane_axisstroke, plane_linestroke);

      if (Find(new GuiseIndex(GuiseProp.CurveColour, state)) is ColourControl curve_col)
      if (Find(new GuiseIndex(GuiseProp.CurveStroke, state)) is StrokeControl curve_stroke)
      if (Find(new GuiseIndex(GuiseProp.CurveDashes, state)) is DashesControl curve_dash)
      LoadCurveGuise(guise.Curves, curve_col, curve_stroke, curve_dash);

      // Isocurves and the edge and trim groups below share GuiseCurve's colour, stroke and dashes
      // shape, so they reuse LoadCurveGuise.
      if (Find(new GuiseIndex(GuiseProp.IsoCurveColour, state)) is ColourControl iso_col)
      if (Find(new GuiseIndex(GuiseProp.IsoCurveStroke, state)) is StrokeControl iso_stroke)
      if (Find(new GuiseIndex(GuiseProp.IsoCurveDashes, state)) is DashesControl iso_dash)
      LoadCurveGuise(guise.Isocurves, iso_col, iso_stroke, iso_dash);

      if (Find(new GuiseIndex(GuiseProp.EdgeNakedColour, state)) is ColourControl naked_edge_col)
      if (Find(new GuiseIndex(GuiseProp.EdgeNakedStroke, state)) is StrokeControl naked_edge_stroke)
      if (Find(new GuiseIndex(GuiseProp.EdgeNakedDashes, state)) is DashesControl naked_edge_dash)
      LoadCurveGuise(guise.NakedEdges, naked_edge_col, naked_edge_stroke, naked_edge_dash);
      if (Find(new GuiseIndex(GuiseProp.EdgeInnerColour, state)) is ColourControl inner_edge_col)
      if (Find(new GuiseIndex(GuiseProp.EdgeInnerStroke, state)) is StrokeControl inner_edge_stroke)
      if (Find(new GuiseIndex(GuiseProp.EdgeInnerDashes, state)) is DashesControl inner_edge_dash)
      LoadCurveGuise(guise.InnerEdges, inner_edge_col, inner_edge_stroke, inner_edge_dash);
      if (Find(new GuiseIndex(GuiseProp.TrimNakedColour, state)) is ColourControl naked_trim_col)
      if (Find(new GuiseIndex(GuiseProp.TrimNakedStroke, state)) is StrokeControl naked_trim_stroke)
      if (Find(new GuiseIndex(GuiseProp.TrimNakedDashes, state)) is DashesControl naked_trim_dash)
      LoadCurveGuise(guise.NakedTrims, naked_trim_col, naked_trim_stroke, naked_trim_dash);
      if (Find(new GuiseIndex(GuiseProp.TrimInnerColour, state)) is ColourControl inner_trim_col)
      if (Find(new GuiseIndex(GuiseProp.TrimInnerStroke, state)) is StrokeControl inner_trim_stroke)
      if (Find(new GuiseIndex(GuiseProp.TrimInnerDashes, state)) is DashesControl inner_trim_dash)
      LoadCurveGuise(guise.InnerTrims, inner_trim_col, inner_trim_stroke, inner_trim_dash);
      if (Find(new GuiseIndex(GuiseProp.NonManifoldColour, state)) is ColourControl nonmanifold_col)
      if (Find(new GuiseIndex(GuiseProp.NonManifoldStroke, state)) is StrokeControl nonmanifold_stroke)
      if (Find(new GuiseIndex(GuiseProp.NonManifoldDashes, state)) is DashesControl nonmanifold_dash)
      LoadCurveGuise(guise.NonManifold, nonmanifold_col, nonmanifold_stroke, nonmanifold_dash);

      if (Find(new GuiseIndex(GuiseProp.PlanarNaturalColour, state)) is ColourControl plnat_col)
      if (Find(new GuiseIndex(GuiseProp.PlanarNaturalLuster, state)) is LusterControl plnat_lus)
      if (Find(new GuiseIndex(GuiseProp.PlanarNaturalStripe, state)) is StripeControl plnat_str)
      LoadFaceGuise(guise.PlanarNatural, plnat_col, plnat_lus, plnat_str);
      if (Find(new GuiseIndex(GuiseProp.CurvedNaturalColour, state)) is ColourControl crnat_col)
      if (Find(new GuiseIndex(GuiseProp.CurvedNaturalLuster, state)) is LusterControl crnat_lus)
      if (Find(new GuiseIndex(GuiseProp.CurvedNaturalStripe, state)) is StripeControl crnat_str)
      LoadFaceGuise(guise.CurvedNatural, crnat_col, crnat_lus, crnat_str);
      if (Find(new GuiseIndex(GuiseProp.PlanarTrimmedColour, state)) is ColourControl trmpl_col)
      if (Find(new GuiseIndex(GuiseProp.PlanarTrimmedLuster, state)) is LusterControl trmpl_lus)
      if (Find(new GuiseIndex(GuiseProp.PlanarTrimmedStripe, state)) is StripeControl trmpl_str)
      LoadFaceGuise(guise.PlanarTrimmed, trmpl_col, trmpl_lus, trmpl_str);
      if (Find(new GuiseIndex(GuiseProp.CurvedTrimmedColour, state)) is ColourControl trmcr_col)
      if (Find(new GuiseIndex(GuiseProp.CurvedTrimmedLuster, state)) is LusterControl trmcr_lus)
      if (Find(new GuiseIndex(GuiseProp.CurvedTrimmedStripe, state)) is StripeControl trmcr_str)
      LoadFaceGuise(guise.CurvedTrimmed, trmcr_col, trmcr_lus, trmcr_str);

      // The mesh edges come through MeshEdgesForEditing, so reloading the standard column with an
      // unset welded width shows the same default value that construction shows.
      if (Find(new GuiseIndex(GuiseProp.MeshWeldedStroke, state)) is StrokeControl edge_weld)
      if (Find(new GuiseIndex(GuiseProp.MeshUnweldedStroke, state)) is StrokeControl edge_morph)
      if (Find(new GuiseIndex(GuiseProp.MeshNakedStroke, state)) is StrokeControl edge_naked)
      if (Find(new GuiseIndex(GuiseProp.MeshNonManifoldStroke, state)) is StrokeControl edge_nonmanifold)
      LoadMeshEdgesGuise(MeshEdgesForEditing(state, guise), edge_weld, edge_morph, edge_naked, edge_nonmanifold);
    }

    /// <summary>
    /// For each property it writes the value and then the Active flag from the matching Has flag. A
    /// property that is not set therefore still carries the guise's stored value, but is shown
    /// inactive.
    /// </summary>
    private void LoadPointGuise(GuisePoint guise, ColourControl colour, SymbolControl symbol, PtSizeControl radius)
    {
      colour.Colour = guise.Colour;
      colour.Active = guise.HasColour;

      symbol.Symbol = guise.Symbol;
      symbol.Active = guise.HasSymbol;

      radius.Size = guise.Size;
      radius.Active = guise.HasSize;
    }

    /// <summary>
    /// The axes parameter takes the axis stroke and grid takes the line stroke, matching the order
    /// used in LoadGuise.
    /// </summary>
    private void LoadPlaneGuise(GuisePlane guise, ColourControl colourX, ColourControl colourY, ColourControl colourL, StrokeControl axes, StrokeControl grid)
    {
      colourX.Colour = guise.ColourXAxis;
      colourX.Active = guise.HasXAxisColour;

      colourY.Colour = guise.ColourYAxis;
      colourY.Active = guise.HasYAxisColour;

      colourL.Colour = guise.ColourLines;
      colourL.Active = guise.HasLinesColour;

      axes.Stroke = guise.AxisStroke;
      axes.Active = guise.HasAxisStroke;

      grid.Stroke = guise.LineStroke;
      grid.Active = guise.HasLineStroke;
    }

    /// <summary>
    /// Shared by the curve, isocurve, edge, trim and non-manifold groups; each gets colour, stroke
    /// and dashes plus their active flags.
    /// </summary>
    private void LoadCurveGuise(GuiseCurve guise, ColourControl colour, StrokeControl stroke, DashesControl dashes)
    {
      colour.Colour = guise.Colour;
      colour.Active = guise.HasColour;

      stroke.Stroke = guise.Stroke;
      stroke.Active = guise.HasStroke;

      dashes.Dashes = guise.Dashes;
      dashes.Active = guise.HasDashes;
    }

    /// <summary>
    /// Loads the four mesh edge widths and their Has flags into the four stroke controls, in
    /// welded, unwelded, naked, non-manifold order.
    /// </summary>
    private void LoadMeshEdgesGuise(GuiseMeshEdges guise, StrokeControl welded, StrokeControl unwelded, StrokeControl naked, StrokeControl nonManifold)
    {
      welded.Stroke = guise.Welded;
      welded.Active = guise.HasWelded;

      unwelded.Stroke = guise.Unwelded;
      unwelded.Active = guise.HasUnwelded;

      naked.Stroke = guise.Naked;
      naked.Active = guise.HasNaked;

      nonManifold.Stroke = guise.NonManifold;
      nonManifold.Active = guise.HasNonManifold;
    }

    /// <summary>
    /// Loads colour, luster and stripe with their active flags for one face group.
    /// </summary>
    private void LoadFaceGuise(GuiseFacet guise, ColourControl colour, LusterControl luster, StripeControl stripe)
    {
      colour.Colour = guise.Colour;
      colour.Active = guise.HasColour;

      luster.Luster = guise.Luster;
      luster.Active = guise.HasLuster;

      stripe.Stripe = guise.Stripe;
      stripe.Active = guise.HasStripe;
    }

    #endregion
    #region controls - layout

    /// <summary>
    /// X edges of the two property columns, set by Layout: StdColL..StdColR is the standard column
    /// and SelColL..SelColR the selected column.
    /// </summary>
    private int StdColL { get; set; }
    private int StdColR { get; set; }
    private int SelColL { get; set; }
    private int SelColR { get; set; }

    /// <summary>
    /// X edges of the middle icon strip. PaintIcons fills and outlines this band, and the column
    /// edges are derived from it.
    /// </summary>
    private int IconColL { get; set; }
    private int IconColR { get; set; }

    /// <summary>
    /// Positions every label, control and icon and resizes Height to fit. With Width 500 and
    /// Padding 4: StdColL 4, SelColR 496, middle 250, icon strip 236..264, StdColR 232, SelColL
    /// 268, so each column is 228 px wide and icons occupy x 238..262.
    /// </summary>
    private void Layout()
    {
      StdColL = Padding.Left;
      SelColR = Width - Padding.Right;
      int middle = (StdColL + SelColR) / 2;

      // One-pixel-tall rectangles: Stack reads only their left, top and width, so the height is
      // irrelevant.
      Rectangle Std(int γ)
      {
        return Rectangle.FromSides(StdColL, γ, StdColR, γ + 1);
      }
      Rectangle Sel(int γ)
      {
        return Rectangle.FromSides(SelColL, γ, SelColR, γ + 1);
      }

      // Horizontal lines spanning a column at height γ; PaintLabels centres each label's text on
      // them.
      LineF StdLine(int γ)
      {
        return new LineF(StdColL, γ, StdColR, γ);
      }
      LineF SelLine(int γ)
      {
        return new LineF(SelColL, γ, SelColR, γ);
      }

      // Centres a 24×24 icon on the strip at the vertical middle of the property's standard
      // control. It must run after StackStd has laid out that row, or it reads the row's previous
      // position.
      void PlaceIcon(IconId index, GuiseProp property)
      {
        int y = _standard[(int)property].Lower.MiddleY;
        _icons[index].Box = new Rectangle(middle - 12, y - 12, 24, 24);
      }

      // The strip is 28 px wide around the middle, and each column stops 4 px short of it.
      IconColL = middle - 14;
      IconColR = middle + 14;
      StdColR = IconColL - 4;
      SelColL = IconColR + 4;

      // Running y cursor. Each section adds 10 px before its label line and 10 px after it,
      // sections start 20 px below the previous row, and rows within a section are 4 px apart.
      int y = Padding.Top;

      y += 10;
      _labels[LabelId.StandardPoints].Line = StdLine(y);
      _labels[LabelId.SelectedPoints].Line = SelLine(y);
      y += 10;
      _ = StackStd(Std(y), GuiseProp.PointColour, GuiseProp.PointRadius, GuiseProp.PointSymbol);
      // Both columns share the same top and widths, so the selected column's row bottom also
      // serves as the standard column's; only that value advances the cursor.
      int after = StackSel(Sel(y), GuiseProp.PointColour, GuiseProp.PointRadius, GuiseProp.PointSymbol);
      PlaceIcon(IconId.Points, GuiseProp.PointColour);

      y = after + 20;
      _labels[LabelId.StandardCurves].Line = StdLine(y);
      _labels[LabelId.SelectedCurves].Line = SelLine(y);
      y += 10;
      _ = StackStd(Std(y), GuiseProp.CurveColour, GuiseProp.CurveStroke, GuiseProp.CurveDashes);
      after = StackSel(Sel(y), GuiseProp.CurveColour, GuiseProp.CurveStroke, GuiseProp.CurveDashes);
      PlaceIcon(IconId.Curves, GuiseProp.CurveColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.IsoCurveColour, GuiseProp.IsoCurveStroke, GuiseProp.IsoCurveDashes);
      after = StackSel(Sel(y), GuiseProp.IsoCurveColour, GuiseProp.IsoCurveStroke, GuiseProp.IsoCurveDashes);
      PlaceIcon(IconId.IsoCurves, GuiseProp.IsoCurveColour);

      y = after + 20;
      _labels[LabelId.StandardPlanes].Line = StdLine(y);
      _labels[LabelId.SelectedPlanes].Line = SelLine(y);
      y += 10;
      _ = StackStd(Std(y), GuiseProp.PlaneLineColour, GuiseProp.PlaneXAxisColour, GuiseProp.PlaneYAxisColour, GuiseProp.PlaneLineStroke, GuiseProp.PlaneAxisStroke);
      after = StackSel(Sel(y), GuiseProp.PlaneLineColour, GuiseProp.PlaneXAxisColour, GuiseProp.PlaneYAxisColour, GuiseProp.PlaneLineStroke, GuiseProp.PlaneAxisStroke);
      PlaceIcon(IconId.Planes, GuiseProp.PlaneLineColour);

      y = after + 20;
      _labels[LabelId.StandardEdges].Line = StdLine(y);
      _labels[LabelId.SelectedEdges].Line = SelLine(y);
      y += 10;
      _ = StackStd(Std(y), GuiseProp.EdgeNakedColour, GuiseProp.EdgeNakedStroke, GuiseProp.EdgeNakedDashes);
      after = StackSel(Sel(y), GuiseProp.EdgeNakedColour, GuiseProp.EdgeNakedStroke, GuiseProp.EdgeNakedDashes);
      PlaceIcon(IconId.NakedEdges, GuiseProp.EdgeNakedColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.EdgeInnerColour, GuiseProp.EdgeInnerStroke, GuiseProp.EdgeInnerDashes);
      after = StackSel(Sel(y), GuiseProp.EdgeInnerColour, GuiseProp.EdgeInnerStroke, GuiseProp.EdgeInnerDashes);
      PlaceIcon(IconId.InnerEdges, GuiseProp.EdgeInnerColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.TrimNakedColour, GuiseProp.TrimNakedStroke, GuiseProp.TrimNakedDashes);
      after = StackSel(Sel(y), GuiseProp.TrimNakedColour, GuiseProp.TrimNakedStroke, GuiseProp.TrimNakedDashes);
      PlaceIcon(IconId.NakedTrims, GuiseProp.TrimNakedColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.TrimInnerColour, GuiseProp.TrimInnerStroke, GuiseProp.TrimInnerDashes);
      after = StackSel(Sel(y), GuiseProp.TrimInnerColour, GuiseProp.TrimInnerStroke, GuiseProp.TrimInnerDashes);
      PlaceIcon(IconId.InnerTrims, GuiseProp.TrimInnerColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.NonManifoldColour, GuiseProp.NonManifoldStroke, GuiseProp.NonManifoldDashes);
      after = StackSel(Sel(y), GuiseProp.NonManifoldColour, GuiseProp.NonManifoldStroke, GuiseProp.NonManifoldDashes);
      PlaceIcon(IconId.NonManifolds, GuiseProp.NonManifoldColour);
      y = after + 4;
      // The mesh edge row has four controls, so Stack splits it into even quarters instead of the
      // 30/60 split used for three-control rows.
      _ = StackStd(Std(y), GuiseProp.MeshWeldedStroke, GuiseProp.MeshUnweldedStroke, GuiseProp.MeshNakedStroke, GuiseProp.MeshNonManifoldStroke);
      after = StackSel(Sel(y), GuiseProp.MeshWeldedStroke, GuiseProp.MeshUnweldedStroke, GuiseProp.MeshNakedStroke, GuiseProp.MeshNonManifoldStroke);
      PlaceIcon(IconId.MeshEdges, GuiseProp.MeshWeldedStroke);

      y = after + 20;
      _labels[LabelId.StandardFaces].Line = StdLine(y);
      _labels[LabelId.SelectedFaces].Line = SelLine(y);
      y += 10;
      _ = StackStd(Std(y), GuiseProp.PlanarNaturalColour, GuiseProp.PlanarNaturalLuster, GuiseProp.PlanarNaturalStripe);
      after = StackSel(Sel(y), GuiseProp.PlanarNaturalColour, GuiseProp.PlanarNaturalLuster, GuiseProp.PlanarNaturalStripe);
      PlaceIcon(IconId.PlanarNatural, GuiseProp.PlanarNaturalColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.CurvedNaturalColour, GuiseProp.CurvedNaturalLuster, GuiseProp.CurvedNaturalStripe);
      after = StackSel(Sel(y), GuiseProp.CurvedNaturalColour, GuiseProp.CurvedNaturalLuster, GuiseProp.CurvedNaturalStripe);
      PlaceIcon(IconId.CurvedNatural, GuiseProp.CurvedNaturalColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.PlanarTrimmedColour, GuiseProp.PlanarTrimmedLuster, GuiseProp.PlanarTrimmedStripe);
      after = StackSel(Sel(y), GuiseProp.PlanarTrimmedColour, GuiseProp.PlanarTrimmedLuster, GuiseProp.PlanarTrimmedStripe);
      PlaceIcon(IconId.PlanarTrimmed, GuiseProp.PlanarTrimmedColour);
      y = after + 4;
      _ = StackStd(Std(y), GuiseProp.CurvedTrimmedColour, GuiseProp.CurvedTrimmedLuster, GuiseProp.CurvedTrimmedStripe);
      after = StackSel(Sel(y), GuiseProp.CurvedTrimmedColour, GuiseProp.CurvedTrimmedLuster, GuiseProp.CurvedTrimmedStripe);
      PlaceIcon(IconId.CurvedTrimmed, GuiseProp.CurvedTrimmedColour);

      // Height is assigned only when it differs, which limits the SizeChanged → Layout re-entry to
      // one extra pass.
      y = after + Padding.Bottom;
      if (y != Height)
        Height = y;
    }

    /// <summary>
    /// Lays out the given properties from the standard column in one row and returns the row's
    /// bottom.
    /// </summary>
    private int StackStd(Rectangle box, params GuiseProp[] properties)
    {
      var controls = properties.Convert(p => _standard[(int)p]);
      return Stack(box, controls);
    }

    /// <summary>
    /// Same as StackStd but for the selected column.
    /// </summary>
    private int StackSel(Rectangle box, params GuiseProp[] properties)
    {
      var controls = properties.Convert(p => _selected[(int)p]);
      return Stack(box, controls);
    }

    /// <summary>
    /// Splits the box width among the controls by the proportions in prop and places each at
    /// box.Top. For three controls in a 228 px box at x 4, it gives spans 4..70, 74..138 and
    /// 142..232.
    /// </summary>
    private static int Stack(Rectangle box, params GuiseControl[] controls)
    {
      // The last control reads prop[i + 1], so this array holds one more entry than there are
      // controls, running from 0 to 1.
      var prop = 0.0.ArrayTo(1.0, controls.Length);
      // Four proportions means three controls, which get 0, 0.30, 0.60, 1 instead of even thirds.
      // Rows of four or five controls stay evenly spaced.
      if (prop.Length == 4)
      {
        prop[1] = 0.30;
        prop[2] = 0.60;
      }
      for (int i = 0; i < controls.Length; i++)
      {
        int l = (int)(box.Left + box.Width * prop[i]);
        int r = (int)(box.Left + box.Width * prop[i + 1]);

        // Inner edges are pulled in 2 px on each side, leaving a 4 px gap between neighbours while
        // the outer edges stay flush with the box.
        if (i > 0) l += 2;
        if (i < controls.Length - 1) r -= 2;

        controls[i].Layout(new Point(l, box.Top), r - l);
      }

      // Every control in the row starts at box.Top, and the first control's Outer.Bottom is taken
      // as the bottom of the whole row.
      return controls[0].Outer.Bottom;
    }
    #endregion
    #region controls - members

    /// <summary>
    /// Hit-tests a point against each control's Upper (label tab) and Lower area, searching the
    /// standard column before the selected one. Returns null when nothing is under the point.
    /// </summary>
    private GuiseControl Find(PointF point)
    {
      foreach (var control in _standard)
      {
        if (control.Upper.Contains(point) || control.Lower.Contains(point))
          return control;
      }
      foreach (var control in _selected)
      {
        if (control.Upper.Contains(point) || control.Lower.Contains(point))
          return control;
      }

      return null;
    }

    /// <summary>
    /// Direct array lookup by column state and property value; no search is involved.
    /// </summary>
    private GuiseControl Find(GuiseIndex index)
    {
      if (index.State is GuiseState.Standard)
        return _standard[(int)index.Property];
      return _selected[(int)index.Property];
    }

    /// <summary>
    /// Follows the inheritance chain from an inactive control to the control whose value it shows.
    /// If A is inactive, A's index falls back to B, and B is active, the result is B. If B is
    /// inactive and has no fallback of its own, the result is also B. If the fallback control is
    /// not of type T, the chain stops and A is returned. An active control returns itself.
    /// </summary>
    private T Fallback<T>(T control) where T: GuiseControl
    {
      if (control.Active) return control;
      if (!control.Index.Fallback(out var index)) return control;
      if (Find(index) is T next) return this.Fallback(next);
      return control;
    }

    /// <summary>
    /// Backing field for HoverControl; FocusControl clears it directly, without going through the
    /// setter.
    /// </summary>
    private GuiseControl _hover;
    /// <summary>
    /// Setting a new hover control rebuilds _fallbackTrace and redraws. Null or active controls
    /// clear the trace. For an inactive control, the trace lists the hovered control followed by
    /// each control it inherits from.
    /// </summary>
    private GuiseControl HoverControl
    {
      get => _hover;
      set
      {
        if (value != _hover)
        {
          _hover = value;
          if (value is null) _fallbackTrace = null;
          else if (value.Active) _fallbackTrace = null;
          else
          {
            var control = value;
            var list = new List<GuiseControl>() { control };

            // The walk stops at the first active control, at a non-optional index, at an index
            // with no fallback, or when no control is found. For example, hovering inactive
            // optional A that falls back to active B gives [A, B], which paints one connector.
            // With ShowInheritance off, the trace is just [A]: it draws no connectors but still
            // tints A blue.
            if (ShowInheritance)
            {
              while (control is not null)
              {
                if (control.Active) break;
                if (!control.Index.IsOptional) break;
                if (!control.Index.Fallback(out var index)) break;
                control = Find(index);
                if (control is null) break;
                list.Add(control);
              }
            }

            _fallbackTrace = list.ToArray();
          }

          Invalidate();
        }
      }
    }

    private GuiseControl _focus;
    /// <summary>
    /// The control that last received a click or edit. Drags and the Escape key act on it through
    /// _mode.
    /// </summary>
    private GuiseControl FocusControl
    {
      get => _focus;
      set
      {
        if (value != _focus)
        {
          // When focus moves away from an existing control, the hover field is dropped without
          // rebuilding _fallbackTrace. The next button-free mouse move then sees a change and
          // rebuilds the trace.
          if (_focus is not null)
            _hover = null;
          _focus = value;
          Invalidate();
        }
      }
    }
    #endregion
    #region help

    /// <summary>
    /// Starts the help tour at the first tip only if no tip is showing; while a tip is showing,
    /// mouse input goes to the tips.
    /// </summary>
    public void ShowTips()
    {
      if (Tip is null)
      {
        Tip = new StandardColumnTip();
        Invalidate();
      }
    }

    /// <summary>
    /// The current help tip, or null. A non-null tip blocks hover tracking and control clicks, and
    /// it is painted in place of the fallback trace.
    /// </summary>
    private Tip Tip { get; set; }
    /// <summary>
    /// Advances the tour: standard column, selected column, category column, point colour, point
    /// radius, active property, inactive property. After the last tip, Tip becomes null and the
    /// tour ends.
    /// </summary>
    private void ShowNextTip()
    {
      if (Tip is not null)
      {
        switch (Tip.Kind)
        {
          case Tips.StandardColumn:
            Tip = new SelectedColumnTip();
            break;
          case Tips.SelectedColumn:
            Tip = new CategoryColumnTip();
            break;
          case Tips.CategoryColumn:
            Tip = new PointColourTip();
            break;
          case Tips.PointColour:
            Tip = new PointRadiusTip();
            break;
          case Tips.PointRadius:
            Tip = new ActivePropertyTip();
            break;
          case Tips.ActiveProperty:
            Tip = new InactivePropertyTip();
            break;
          case Tips.InactiveProperty:
            Tip = null;
            break;
        }
        Invalidate();
      }
    }

    /// <summary>
    /// Steps the tour back one tip. The first tip has no case, so it stays shown and is only
    /// repainted.
    /// </summary>
    private void ShowPrevTip()
    {
      if (Tip is not null)
      {
        switch (Tip.Kind)
        {
          case Tips.SelectedColumn:
            Tip = new StandardColumnTip();
            break;
          case Tips.CategoryColumn:
            Tip = new SelectedColumnTip();
            break;
          case Tips.PointColour:
            Tip = new CategoryColumnTip();
            break;
          case Tips.PointRadius:
            Tip = new PointColourTip();
            break;
          case Tips.ActiveProperty:
            Tip = new PointRadiusTip();
            break;
          case Tips.InactiveProperty:
            Tip = new ActivePropertyTip();
            break;
        }
        Invalidate();
      }
    }
    #endregion
    #region events

    /// <summary>
    /// Raised after both user edits and programmatic assignment to Guises.
    /// </summary>
    public event EventHandler GuisesChanged;
    /// <summary>
    /// Every user edit funnels through here. It reads all controls of both columns into a fresh
    /// Guises, stores it, notifies subscribers and repaints, so the event always reports the
    /// current state of the controls.
    /// </summary>
    private void OnGuisesChanged()
    {
      _guises = HarvestCurrent();
      GuisesChanged?.Invoke(this, EventArgs.Empty);

      Invalidate();
    }

    private Guises _guises;
    /// <summary>
    /// Null is replaced by the default set. A differing value is loaded into both columns, after
    /// which the event is raised. The stored value is the one assigned, not a fresh harvest.
    /// </summary>
    public Guises Guises
    {
      get => _guises;
      set
      {
        value = value ?? Defaults.GrasshopperDefault;
        if (value != _guises)
        {
          _guises = value;
          LoadGuise(GuiseState.Standard, value.StandardUnresolved);
          LoadGuise(GuiseState.Selected, value.SelectedUnresolved);
          GuisesChanged?.Invoke(this, EventArgs.Empty);

          Invalidate();
        }
      }
    }

    /// <summary>
    /// Builds a Guises value from the current state of the standard and selected columns.
    /// </summary>
    private Guises HarvestCurrent()
    {
      var standard = HarvestStandard();
      var selected = HarvestCurrentSelectedGuise();
      return new Guises(standard, selected);
    }

    /// <summary>
    /// Reads the standard column into a Guise. Argument order follows Guise's constructor, with
    /// mesh edges attached separately by WithMeshEdges.
    /// </summary>
    private Guise HarvestStandard()
    {
      return new Guise
      (
        HarvestPoint(GuiseState.Standard),
        HarvestPlane(GuiseState.Standard),
        HarvestCurve(GuiseProp.CurveColour, GuiseState.Standard),
        HarvestCurve(GuiseProp.IsoCurveColour, GuiseState.Standard),
        HarvestCurve(GuiseProp.EdgeNakedColour, GuiseState.Standard),
        HarvestCurve(GuiseProp.EdgeInnerColour, GuiseState.Standard),
        HarvestCurve(GuiseProp.TrimNakedColour, GuiseState.Standard),
        HarvestCurve(GuiseProp.TrimInnerColour, GuiseState.Standard),
        HarvestCurve(GuiseProp.NonManifoldColour, GuiseState.Standard),
        HarvestFacet(GuiseProp.PlanarNaturalColour, GuiseState.Standard),
        HarvestFacet(GuiseProp.CurvedNaturalColour, GuiseState.Standard),
        HarvestFacet(GuiseProp.PlanarTrimmedColour, GuiseState.Standard),
        HarvestFacet(GuiseProp.CurvedTrimmedColour, GuiseState.Standard)
      ).WithMeshEdges(HarvestMeshEdges(GuiseState.Standard));
    }

    /// <summary>
    /// The selected-column counterpart of HarvestStandard, with the same argument order.
    /// </summary>
    private Guise HarvestCurrentSelectedGuise()
    {
      return new Guise
      (
        HarvestPoint(GuiseState.Selected),
        HarvestPlane(GuiseState.Selected),
        HarvestCurve(GuiseProp.CurveColour, GuiseState.Selected),
        HarvestCurve(GuiseProp.IsoCurveColour, GuiseState.Selected),
        HarvestCurve(GuiseProp.EdgeNakedColour, GuiseState.Selected),
        HarvestCurve(GuiseProp.EdgeInnerColour, GuiseState.Selected),
        HarvestCurve(GuiseProp.TrimNakedColour, GuiseState.Selected),
        HarvestCurve(GuiseProp.TrimInnerColour, GuiseState.Selected),
        HarvestCurve(GuiseProp.NonManifoldColour, GuiseState.Selected),
        HarvestFacet(GuiseProp.PlanarNaturalColour, GuiseState.Selected),
        HarvestFacet(GuiseProp.CurvedNaturalColour, GuiseState.Selected),
        HarvestFacet(GuiseProp.PlanarTrimmedColour, GuiseState.Selected),
        HarvestFacet(GuiseProp.CurvedTrimmedColour, GuiseState.Selected)
      ).WithMeshEdges(HarvestMeshEdges(GuiseState.Selected));
    }

    /// <summary>
    /// Inactive controls produce the unset sentinels instead of their stored values, so disabling a
    /// property in the editor reverts it to inheritance in the harvested guise. The as casts rely
    /// on the slots holding these control types.
    /// </summary>
    private GuisePoint HarvestPoint(GuiseState state)
    {
      var colour = Find(new GuiseIndex(GuiseProp.PointColour, state)) as ColourControl;
      var size = Find(new GuiseIndex(GuiseProp.PointRadius, state)) as PtSizeControl;
      var symbol = Find(new GuiseIndex(GuiseProp.PointSymbol, state)) as SymbolControl;

      var cc = colour.Active ? colour.Colour : Defaults.UnsetColour;
      var cs = size.Active ? size.Size : Defaults.UnsetNumber;
      // An inactive symbol is stored as default(Symbol).
      var cy = symbol.Active ? symbol.Symbol : default;
      return new GuisePoint(cc, cs, cy);
    }

    /// <summary>
    /// Each plane property is read separately, and inactive ones become Defaults.UnsetColour or
    /// Defaults.UnsetNumber.
    /// </summary>
    private GuisePlane HarvestPlane(GuiseState state)
    {
      var colour_xAxis = Find(new GuiseIndex(GuiseProp.PlaneXAxisColour, state)) as ColourControl;
      var colour_yAxis = Find(new GuiseIndex(GuiseProp.PlaneYAxisColour, state)) as ColourControl;
      var colourLines = Find(new GuiseIndex(GuiseProp.PlaneLineColour, state)) as ColourControl;
      var axisStroke = Find(new GuiseIndex(GuiseProp.PlaneAxisStroke, state)) as StrokeControl;
      var lineStroke = Find(new GuiseIndex(GuiseProp.PlaneLineStroke, state)) as StrokeControl;

      var c1 = colour_xAxis.Active ? colour_xAxis.Colour : Defaults.UnsetColour;
      var c2 = colour_yAxis.Active ? colour_yAxis.Colour : Defaults.UnsetColour;
      var c3 = colourLines.Active ? colourLines.Colour : Defaults.UnsetColour;
      var c4 = axisStroke.Active ? axisStroke.Stroke : Defaults.UnsetNumber;
      var c5 = lineStroke.Active ? lineStroke.Stroke : Defaults.UnsetNumber;
      return new GuisePlane(c1, c2, c3, c4, c5);
    }

    /// <summary>
    /// Finds the stroke and dashes controls by adding 1 and 2 to the colour property. This requires
    /// GuiseProp to declare each curve group's Stroke and Dashes directly after its Colour, as the
    /// edge, trim, isocurve and curve groups are used here.
    /// </summary>
    private GuiseCurve HarvestCurve(GuiseProp curveColour, GuiseState state)
    {
      var colour = Find(new GuiseIndex(curveColour, state)) as ColourControl;
      var stroke = Find(new GuiseIndex(curveColour + 1, state)) as StrokeControl;
      var dashes = Find(new GuiseIndex(curveColour + 2, state)) as DashesControl;

      var cc = colour.Active ? colour.Colour : Defaults.UnsetColour;
      var cs = stroke.Active ? stroke.Stroke : Defaults.UnsetNumber;
      var cd = dashes.Active ? dashes.Dashes : Dashes.Unset;
      return new GuiseCurve(cc, cs, cd);
    }

    /// <summary>
    /// Each width is Defaults.UnsetNumber when its control is inactive, otherwise the control's
    /// stroke.
    /// </summary>
    private GuiseMeshEdges HarvestMeshEdges(GuiseState state)
    {
      float Width(GuiseProp property)
      {
        var stroke = Find(new GuiseIndex(property, state)) as StrokeControl;
        if (!stroke.Active) return Defaults.UnsetNumber;
        return stroke.Stroke;
      }

      var welded = Width(GuiseProp.MeshWeldedStroke);
      var unwelded = Width(GuiseProp.MeshUnweldedStroke);
      var naked = Width(GuiseProp.MeshNakedStroke);
      var nonManifold = Width(GuiseProp.MeshNonManifoldStroke);
      return new GuiseMeshEdges(welded, unwelded, naked, nonManifold);
    }

    /// <summary>
    /// Uses the same offset scheme as HarvestCurve: luster at colour + 1 and stripe at colour + 2
    /// in GuiseProp.
    /// </summary>
    private GuiseFacet HarvestFacet(GuiseProp facetColour, GuiseState state)
    {
      var colour = Find(new GuiseIndex(facetColour, state)) as ColourControl;
      var luster = Find(new GuiseIndex(facetColour + 1, state)) as LusterControl;
      var stripe = Find(new GuiseIndex(facetColour + 2, state)) as StripeControl;

      var cc = colour.Active ? colour.Colour : Defaults.UnsetColour;
      var cl = luster.Active ? luster.Luster : Defaults.UnsetNumber;
      var cs = stripe.Active ? stripe.Stripe : Stripe.Unset;
      return new GuiseFacet(cc, cl, cs);
    }
    #endregion
    #region event handlers

    /// <summary>
    /// When false, hovering an inactive control highlights only that control and draws no
    /// inheritance arrows.
    /// </summary>
    public bool ShowInheritance { get; set; }

    /// <summary>
    /// Runs on the UI thread after the hover timer fires. An icon under the pointer takes priority
    /// over a control.
    /// </summary>
    private void ShowTooltip()
    {
      if (ShowTooltipIcon()) return;
      ShowTooltipControl();
    }

    /// <summary>
    /// Returns false when nothing is hovered, so no tooltip appears.
    /// </summary>
    private bool ShowTooltipControl()
    {
      if (HoverControl is null) return false;
      if (HoverControl.Active) ShowTooltipControlActive(HoverControl);
      else ShowTooltipControlInactive(HoverControl);
      return true;
    }

    /// <summary>
    /// Optional properties get an extra paragraph explaining that deleting them restores
    /// inheritance, matching what the Delete key does in KeyDownHandler.
    /// </summary>
    private void ShowTooltipControlActive(GuiseControl control)
    {
      string message = control.Message;
      if (control.Index.IsOptional)
      {
        message += Environment.NewLine + Environment.NewLine +
                   "Select and Delete this property to revert to default value inheritance logic.";
      }

      // The tooltip icon is the category icon on the same row, found by the control's vertical
      // middle; it may be null.
      var middle = control.Outer.MiddleY;
      var icon = _icons.TryFindRelevantIcon(middle);

      Frame.Show(icon?.Icon, control.Info, message, new LazyStrings(control.Value, null), false, false);
    }

    /// <summary>
    /// Describes where an inactive control's value comes from, naming the end of its Fallback chain
    /// and showing that control's value.
    /// </summary>
    private void ShowTooltipControlInactive(GuiseControl control)
    {
      string info = "????";
      string value = string.Empty;
      if (this.Fallback(control) is GuiseControl link)
      {
        info = link.Info;
        value = link.Value;
      }

      string message = $"This property is not set and inherits its value from '{info}', as shown by the blue arrows."
                     + Environment.NewLine + Environment.NewLine
                     + "Click on this label to activate it and override the inherited value.";

      var middle = control.Outer.MiddleY;
      var icon = _icons.TryFindRelevantIcon(middle);

      Frame.Show(icon?.Icon, control.Info, message, new LazyStrings(value, null), false, false);
    }

    /// <summary>
    /// Checks the last recorded pointer position, stored by MouseMoveHandler, against each icon box
    /// and shows that icon's title and message.
    /// </summary>
    private bool ShowTooltipIcon()
    {
      foreach (var icon in _icons.All)
      {
        if (icon.Box.Contains(_mouse))
        {
          Frame.Show(icon.Icon, GuiseIcons.Title(icon.Id), GuiseIcons.Message(icon.Id), false, false);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// _mode tracks a press-then-drag on a focused control: a Down state is set on press, becomes
    /// Drag on the first move with the button held, and returns to None on release or Escape.
    /// </summary>
    private Mode _mode;
    /// <summary>
    /// Last pointer position, kept so the delayed tooltip can hit-test icons when the timer fires.
    /// </summary>
    private PointF _mouse;
    /// <summary>
    /// Records the position even while a tip is shown, but does nothing else then. Without buttons
    /// it updates hover and restarts the 500 ms tooltip timer. With the primary button held, it
    /// forwards the move to the focused control and raises a change only when that control reports
    /// one.
    /// </summary>
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      _mouse = e.Location;
      if (Tip is not null) return;

      if (e.Buttons is MouseButtons.None)
      {
        HoverControl = Find(e.Location);
        _timer.Change(500, Timeout.Infinite);
        return;
      }

      if (e.Buttons is MouseButtons.Primary)
        switch (_mode)
        {
          case Mode.SymbolDown:
          case Mode.SymbolDrag:
            _mode = Mode.SymbolDrag;
            if (FocusControl is SymbolControl symbol)
            if (symbol.MouseMove(e.Location))
              OnGuisesChanged();
            break;

          case Mode.RadiusDown:
          case Mode.RadiusDrag:
            _mode = Mode.RadiusDrag;
            if (FocusControl is PtSizeControl size)
            if (size.MouseMove(e.Location))
              OnGuisesChanged();
            break;

          case Mode.StrokeDown:
          case Mode.StrokeDrag:
            _mode = Mode.StrokeDrag;
            if (FocusControl is StrokeControl stroke)
            if (stroke.MouseMove(e.Location))
              OnGuisesChanged();
            break;

          case Mode.LusterDown:
          case Mode.LusterDrag:
            _mode = Mode.LusterDrag;
            if (FocusControl is LusterControl luster)
            if (luster.MouseMove(e.Location))
              OnGuisesChanged();
            break;

          case Mode.StripeDown:
          case Mode.StripeDrag:
            // Stripe drags only switch the mode; the stripe value changes on press in
            // HandleControlEdit, not on move.
            _mode = Mode.StripeDrag;
            break;
        }
    }

    /// <summary>
    /// Takes keyboard focus and cancels any pending tooltip on every press. While a tip is shown, a
    /// press inside it moves the tour forward with the primary button or back with any other
    /// button, and controls are not touched.
    /// </summary>
    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      Focus();
      _timer.Change(Timeout.Infinite, Timeout.Infinite);

      if (Tip is not null)
      {
        if (Tip.MessageRegion.Contains(e.Location) || Tip.Region.Contains(e.Location))
        {
          if (e.Buttons == MouseButtons.Primary) ShowNextTip();
          else ShowPrevTip();
        }
      }
      else if (e.Buttons == MouseButtons.Primary)
      {
        // The non-short-circuit | makes both handlers run. Selection (which may first activate an
        // inactive control) happens before editing on the same click.
        bool redrawAfter = HandleControlSelect(e) | HandleControlEdit(e);

        if (redrawAfter)
          Invalidate();
      }
    }

    /// <summary>
    /// Updates focus and selection for a primary click and returns whether a repaint is needed. A
    /// click on an inactive control activates it with its inherited value and makes it the only
    /// selection.
    /// </summary>
    private bool HandleControlSelect(MouseEventArgs e)
    {
      bool invalidate = false;

      var control = Find(e.Location);
      if (control is null)
      {
        FocusControl = null;
        // A click on empty space clears focus always, but clears the selection only in promote
        // selection mode.
        if (KeyboardExtensionMethods.SelectionMode(this) is SelectionMode.Promote)
        {
          foreach (var upr in AllControls)
            if (upr.Selected)
            {
              invalidate = true;
              upr.Selected = false;
            }
          return invalidate;
        }
        return false;
      }
      else if (control.Active)
      {
        // Active control: focus it, then apply the current SelectionMode. Promote makes it the
        // sole selection, Include adds it, Exclude removes it, and Inverse toggles it.
        FocusControl = control;
        switch (KeyboardExtensionMethods.SelectionMode(this))
        {
          case SelectionMode.Promote:
            if (!control.Selected)
            {
              foreach (var upr in AllControls) upr.Selected = ReferenceEquals(upr, control);
              invalidate = true;
            }
            return invalidate;

          case SelectionMode.Include:
            if (!control.Selected)
            {
              control.Selected = true;
              invalidate = true;
            }
            return invalidate;

          case SelectionMode.Exclude:
            if (control.Selected)
            {
              control.Selected = false;
              invalidate = true;
            }
            return invalidate;

          case SelectionMode.Inverse:
            control.Selected = !control.Selected;
            // Toggling always changes the selection, so a repaint is always requested.
            return true;
        }
      }
      else
      {
        // The control copies the value it was inheriting before it is activated, so activation
        // does not visibly change the value. Then it becomes the only selected control, and the
        // new state is harvested and announced.
        control.Adopt(Fallback(control));
        control.Active = true;
        foreach (var upr in AllControls) upr.Selected = ReferenceEquals(upr, control);
        OnGuisesChanged();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Starts a value edit when the click lands inside a control's Inner area; clicks elsewhere on
    /// the control only select. Returns whether the caller should repaint.
    /// </summary>
    private bool HandleControlEdit(MouseEventArgs e)
    {
      var control = Find(e.Location);
      if (control is null) return false;
      if (!control.Inner.Contains(e.Location)) return false;

      if (control is ColourControl col)
      {
        _mode = Mode.None;
        FocusControl = col;

        // The picker opens on the effective colour, following Fallback. Its callback writes the
        // colour into this control and harvests, so repainting happens there and this method
        // returns false.
        ColourPickerControl.Show(
          Fallback(col).Colour, PickerLayout.Maximum, (c) =>
          {
            col.Colour = c;
            OnGuisesChanged();
          }
        );
        return false;
      }

      if (control is PtSizeControl size)
      {
        FocusControl = size;
        // Radius and stroke presses begin a drag: MouseMoveHandler continues it and MouseUpHandler
        // ends it.
        _mode = Mode.RadiusDown;
        size.MouseDown(e.Location);
        return false;
      }

      if (control is SymbolControl symbol)
      {
        FocusControl = symbol;
        _mode = Mode.SymbolDown;
        // A symbol press may change the value straight away; in that case the change is harvested
        // here.
        if (symbol.MouseDown(e.Location))
        {
          OnGuisesChanged();
          return true;
        }
        return false;
      }

      if (control is StrokeControl stroke)
      {
        FocusControl = stroke;
        _mode = Mode.StrokeDown;
        stroke.MouseDown(e.Location);
        return true;
      }

      if (control is DashesControl dash)
      {
        _mode = Mode.None;
        FocusControl = dash;

        // The menu's check mark reflects the effective dashes value, so an inactive control shows
        // the style it is inheriting.
        var fb = Fallback(dash);

        string[] str =
        {
          "Solid", "Short", "Medium", "Long", "Varying"
        };
        string[] ico =
        {
          "⎯⎯⎯⎯⎯⎯⎯⎯",
          "··························",
          "-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-\u2009-",
          "— — — — — — —",
          "— · — · — · — · —"
        };
        // Names are padded to the widest in the menu font so the sample strings appended after
        // them line up.
        str = str.PadToWidest(SystemFonts.Menu());
        for (int i = 0; i < str.Length; i++)
          str[i] += "  " + ico[i];

        new ContextMenu()
        {
          Items =
          {
            { Cmd.CreateCheck(str[0], "Solid line, no dashes.", fb.Dashes is Dashes.Solid,
              (s, a) =>
              {
                var next = Dashes.Solid;
                if (s is Command cmd)
                {
                  // The choice is read back from the menu text prefix: "So" versus "Sh" separates
                  // Solid from Short, and Solid is the default when nothing matches. A change is
                  // harvested only when the value actually differs.
                  if (cmd.MenuText.StartsWith("So")) next = Dashes.Solid;
                  else if (cmd.MenuText.StartsWith("Sh")) next = Dashes.Short;
                  else if (cmd.MenuText.StartsWith("M")) next = Dashes.Medium;
                  else if (cmd.MenuText.StartsWith("L")) next = Dashes.Long;
                  else if (cmd.MenuText.StartsWith("V")) next = Dashes.Varying;
                }

                if (dash.Dashes != next)
                {
                  dash.Dashes = next;
                  OnGuisesChanged();
                }
              }
            )},
            { Cmd.CreateCheck(str[1], "Short dashes and gaps.", fb.Dashes is Dashes.Short,
              (s, a) =>
              {
                var next = Dashes.Solid;
                if (s is Command cmd)
                {
                  if (cmd.MenuText.StartsWith("So")) next = Dashes.Solid;
                  else if (cmd.MenuText.StartsWith("Sh")) next = Dashes.Short;
                  else if (cmd.MenuText.StartsWith("M")) next = Dashes.Medium;
                  else if (cmd.MenuText.StartsWith("L")) next = Dashes.Long;
                  else if (cmd.MenuText.StartsWith("V")) next = Dashes.Varying;
                }

                if (dash.Dashes != next)
                {
                  dash.Dashes = next;
                  OnGuisesChanged();
                }
              }
            )},
            { Cmd.CreateCheck(str[2], "Medium dashes and gaps.", fb.Dashes is Dashes.Medium,
              (s, a) =>
              {
                var next = Dashes.Solid;
                if (s is Command cmd)
                {
                  if (cmd.MenuText.StartsWith("So")) next = Dashes.Solid;
                  else if (cmd.MenuText.StartsWith("Sh")) next = Dashes.Short;
                  else if (cmd.MenuText.StartsWith("M")) next = Dashes.Medium;
                  else if (cmd.MenuText.StartsWith("L")) next = Dashes.Long;
                  else if (cmd.MenuText.StartsWith("V")) next = Dashes.Varying;
                }

                if (dash.Dashes != next)
                {
                  dash.Dashes = next;
                  OnGuisesChanged();
                }
              }
            )},
            { Cmd.CreateCheck(str[3], "Long dashes and gaps.", fb.Dashes is Dashes.Long,
              (s, a) =>
              {
                var next = Dashes.Solid;
                if (s is Command cmd)
                {
                  if (cmd.MenuText.StartsWith("So")) next = Dashes.Solid;
                  else if (cmd.MenuText.StartsWith("Sh")) next = Dashes.Short;
                  else if (cmd.MenuText.StartsWith("M")) next = Dashes.Medium;
                  else if (cmd.MenuText.StartsWith("L")) next = Dashes.Long;
                  else if (cmd.MenuText.StartsWith("V")) next = Dashes.Varying;
                }

                if (dash.Dashes != next)
                {
                  dash.Dashes = next;
                  OnGuisesChanged();
                }
              }
            )},
            { Cmd.CreateCheck(str[4], "Alternating long and short dashes with medium gaps.", fb.Dashes is Dashes.Varying,
              (s, a) =>
              {
                var next = Dashes.Solid;
                if (s is Command cmd)
                {
                  if (cmd.MenuText.StartsWith("So")) next = Dashes.Solid;
                  else if (cmd.MenuText.StartsWith("Sh")) next = Dashes.Short;
                  else if (cmd.MenuText.StartsWith("M")) next = Dashes.Medium;
                  else if (cmd.MenuText.StartsWith("L")) next = Dashes.Long;
                  else if (cmd.MenuText.StartsWith("V")) next = Dashes.Varying;
                }

                if (dash.Dashes != next)
                {
                  dash.Dashes = next;
                  OnGuisesChanged();
                }
              }
            )}
          }
        }.Show();
        return false;
      }

      if (control is LusterControl lust)
      {
        FocusControl = lust;
        _mode = Mode.LusterDown;
        lust.MouseDown(e.Location);
        return false;
      }

      if (control is StripeControl strip)
      {
        FocusControl = strip;
        _mode = Mode.StripeDown;
        // A stripe press may change the value immediately, like the symbol control.
        if (strip.MouseDown(e.Location))
        {
          OnGuisesChanged();
          return true;
        }
        return false;
      }

      return false;
    }

    /// <summary>
    /// Releasing the primary button ends any Down or Drag state, so later moves stop editing the
    /// focused control.
    /// </summary>
    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        switch (_mode)
        {
          case Mode.SymbolDown:
          case Mode.SymbolDrag:
          case Mode.StripeDown:
          case Mode.StripeDrag:
          case Mode.RadiusDown:
          case Mode.RadiusDrag:
          case Mode.StrokeDown:
          case Mode.StrokeDrag:
          case Mode.LusterDown:
          case Mode.LusterDrag:
            _mode = Mode.None;
            break;
        }
      }
    }

    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      HoverControl = null;
      _timer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Left/Down and Right/Up nudge selected values, Escape cancels a drag or clears the selection,
    /// and Delete/Backspace deactivate selected optional properties.
    /// </summary>
    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      bool redraw;
      switch (e.Key)
      {
        case Keys.Left:
        case Keys.Down:
          NudgeValues(-1);
          break;

        case Keys.Right:
        case Keys.Up:
          NudgeValues(+1);
          break;

        case Keys.Escape:
          // Only Drag states are cancelled here. MouseCancel reports whether the value changed,
          // and only then is the change harvested. A Down state without movement stays until the
          // button is released.
          switch (_mode)
          {
            case Mode.RadiusDrag:
              if (FocusControl is PtSizeControl size)
                if (size.MouseCancel())
                  OnGuisesChanged();
              _mode = Mode.None;
              break;

            case Mode.StrokeDrag:
              if (FocusControl is StrokeControl stroke)
                if (stroke.MouseCancel())
                  OnGuisesChanged();
              _mode = Mode.None;
              break;

            case Mode.LusterDrag:
              if (FocusControl is LusterControl luster)
                if (luster.MouseCancel())
                  OnGuisesChanged();
              _mode = Mode.None;
              break;

            case Mode.SymbolDrag:
            case Mode.StripeDrag:
              if (FocusControl is SymbolControl symbol)
                if (symbol.MouseCancel())
                  OnGuisesChanged();
              _mode = Mode.None;
              break;

            // With no drag in progress, Escape deselects every control.
            case Mode.None:
              foreach (var control in AllControls)
                if (control.Selected)
                  control.Selected = false;
              break;
          }
          Invalidate();
          break;

        // Only controls that are selected, active and optional are deactivated, which reverts them
        // to inheritance. If any changed, the new state is harvested and announced; otherwise only
        // a repaint happens.
        case Keys.Delete:
        case Keys.Backspace:
          redraw = false;
          foreach (var control in AllControls)
          {
            if (control.Selected && control.Active)
            {
              if (control.Index.IsOptional)
              {
                control.Selected = false;
                control.Active = false;
                redraw = true;
              }
            }
          }

          if (redraw)
            OnGuisesChanged();
          else Invalidate();
          break;
      }
      // Every key press is marked handled, whether or not a case matched.
      e.Handled = true;
    }

    /// <summary>
    /// Steps every selected, active control by dx and clamps the result to the control's range;
    /// colour and luster controls are left unchanged. For example, a plane stroke at its maximum of
    /// 10 stays at 10 on +1. A single harvest happens at the end if anything was touched.
    /// </summary>
    private void NudgeValues(int dx)
    {
      bool redraw = false;

      foreach (var control in AllControls)
      {
        if (control.Active && control.Selected)
          if (control is StrokeControl stroke)
          {
            stroke.Stroke = (stroke.Stroke + dx).Clip(stroke.Minimum, stroke.Maximum);
            redraw = true;
          }
          else if (control is PtSizeControl size)
          {
            size.Size = (size.Size + dx).Clip(size.Minimum, size.Maximum);
            redraw = true;
          }
          else if (control is SymbolControl symbol)
          {
            // Symbols step through this fixed order without wrapping: Diamond with +1 becomes
            // Square, while Plus with +1 stays Plus.
            var order = new[] { Symbol.Cross, Symbol.Circle, Symbol.Diamond, Symbol.Square, Symbol.Plus };
            var index = order.FirstIndexOf(symbol.Symbol);
            index = (index + dx).Clip(0, order.Length - 1);
            symbol.Symbol = order[index];
            redraw = true;
          }
          else if (control is DashesControl dash)
          {
            // The enum's integer value is clamped to 1..5 for dashes and 1..4 for stripes, so
            // nudging stops at either end instead of wrapping.
            dash.Dashes = (Dashes)((int)dash.Dashes + dx).Clip(1, 5);
            redraw = true;
          }
          else if (control is StripeControl stripe)
          {
            stripe.Stripe = (Stripe)((int)stripe.Stripe + dx).Clip(1, 4);
            redraw = true;
          }
      }

      if (redraw)
        OnGuisesChanged();
    }
    #endregion
    #region drawing

    /// <summary>
    /// Paint order: labels, then each control's frame, content and inactive mask, then the icon
    /// strip, and finally either the help tip or the inheritance arrows on top.
    /// </summary>
    private void PaintHandler(object sender, PaintEventArgs e)
    {
      // Layout runs lazily if the first control still has an empty Outer rectangle.
      if (_standard[0].Outer.IsEmpty)
        Layout();

      PaintLabels(e.Graphics,
        OsColours.WindowBackground.Contrast(0.5f)
      );

      foreach (var control in AllControls)
      {
        // Trace membership (blue) overrides selection (yellow), which overrides the default grey.
        GetEditableColours(control, out var edge, out var fill, out var text);

        PaintControlFrame(e.Graphics, control, edge, fill, text);
        PaintControlContent(e.Graphics, control, edge, fill, text);
        PaintControlMask(e.Graphics, control);
      }

      PaintIcons(e.Graphics);

      if (Tip is not null)
      {
        Tip.Region = Tip.FindRegion(this);
        Tip.Draw(this, e.Graphics);
      }
      else PaintFallbackTrace(e.Graphics);
    }

    /// <summary>
    /// Draws each label's text centred on its line, with the line split into two segments that
    /// leave a 4 px gap on each side of the text.
    /// </summary>
    private void PaintLabels(Graphics graphics, Color colour)
    {
      var font = StandardFonts.Sans(FontSize.Small);
      using (var pen = new Pen(colour, 1.0f))
      {
        foreach (var label in _labels.All)
        {
          float l = label.Line.Start.X;
          float r = label.Line.End.X;
          float y = label.Line.Start.Y;

          // Lines whose ends coincide have no width yet, so their labels are skipped.
          if (l != r)
          {
            var text = label.Text;
            var size = font.MeasureString(text);
            float middle = (l + r) / 2;
            float left = middle - size.Width / 2;
            float right = middle + size.Width / 2;
            float top = y - size.Height / 2 - 1;

            graphics.DrawLine(pen, l, y, left - 4, y);
            graphics.DrawLine(pen, right + 4, y, r, y);

            graphics.DrawText(font, colour, left, top, text);
          }
        }
      }
    }

    /// <summary>
    /// Fills the icon strip, casts inward shadows onto both columns from its edges, outlines it
    /// with two vertical lines, and then draws each icon in its Layout box.
    /// </summary>
    private void PaintIcons(Graphics graphics)
    {
      var background = OsColours.WindowBackground.MoveTo(SystemColors.ControlBackground, 0.25f);
      var centerRegion = Rectangle.FromSides(IconColL, 0, IconColR, Height);
      graphics.FillRectangle(background, centerRegion);

      var shadowRegionL = RectangleF.FromSides(0, 0, centerRegion.Left, Height);
      var shadowRegionR = RectangleF.FromSides(centerRegion.Right, 0, Width, Height);
      graphics.DrawInsideShadow(shadowRegionL, ShadowEdge.Right, ShadowSize.Long);
      graphics.DrawInsideShadow(shadowRegionR, ShadowEdge.Left, ShadowSize.Long);

      graphics.DrawLine(SystemColors.ControlText, centerRegion.TopLeft, centerRegion.BottomLeft);
      graphics.DrawLine(SystemColors.ControlText, centerRegion.TopRight, centerRegion.BottomRight);

      // One context is created against the strip background and re-framed for each icon box.
      var context = new IconContext(Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(graphics, background), RectangleF.Empty, background: OsColours.WindowBackground);
      foreach (var icon in _icons.All)
      {
        context = context.Modify(newFrame: icon.Box);
        icon.Icon.Draw(context);
      }
    }

    /// <summary>
    /// Fills the frame in the edge colour, either as a plain rounded box or as a tab shape when the
    /// control has a label. It then fills the inner area, inset 2 px, with the fill colour.
    /// </summary>
    private void PaintControlFrame(Graphics graphics, GuiseControl control, Color edge, Color fill, Color text)
    {
      var label = control.LabelText;
      var outer = control.Outer;
      var upper = control.Upper;
      var lower = control.Lower;
      var inner = control.Inner.AdjustSides(-2);

      if (string.IsNullOrWhiteSpace(control.LabelText))
      {
        using var path = lower.ToRoundedRectangle(4);
        graphics.FillPath(edge, path);
      }
      else
      {
        using var path = new GraphicsPath();
        // When the label area is narrower than the control, the path steps from the lower part up
        // around the label tab's left side, so the tab rises only over the label. Otherwise the
        // top edge runs across the full width.
        if (upper.Width < outer.Width)
        {
          path.AddArcLowerRight(lower.TopLeft, 4, clockwise: true);
          path.AddArcUpperLeft(upper.BottomLeft, 4, clockwise: false);
          path.AddArcLowerRight(upper.TopLeft, 4, clockwise: true);
        }
        else
        {
          path.AddArcLowerRight(outer.TopLeft, 4, clockwise: true);
        }
        path.AddArcLowerLeft(outer.TopRight, 4, clockwise: true);
        path.AddArcUpperLeft(outer.BottomRight, 4, clockwise: true);
        path.AddArcUpperRight(outer.BottomLeft, 4, clockwise: true);
        path.CloseFigure();

        graphics.FillPath(edge, path);

        var font = StandardFonts.Sans(FontSize.Small);
        // Label text is right-aligned in the tab at 70% opacity, inset 4 px horizontally.
        graphics.DrawTextInFrame(font,
          text.WithA(0.70f), label,
          upper.AdjustSides(-4, 0),
          TextAlignment.Right);
      }

      using var path1 = inner.ToRoundedRectangle(2);
      graphics.FillPath(fill, path1);
    }

    /// <summary>
    /// Inactive controls are veiled with 80% opaque window background, grown by 1 px so the frame
    /// edge is covered too.
    /// </summary>
    private void PaintControlMask(Graphics graphics, GuiseControl control)
    {
      if (!control.Active)
      {
        graphics.FillRectangle(OsColours.WindowBackground.WithA(0.8f), control.Outer.AdjustSides(1));
      }
    }

    /// <summary>
    /// Dispatches on the concrete control type. The colour overload receives the edge colour in its
    /// fill slot, while the others receive the fill colour.
    /// </summary>
    private void PaintControlContent(Graphics graphics, GuiseControl control, Color edge, Color fill, Color text)
    {
      if (control is ColourControl colour)
        PaintControlContent(graphics, colour, edge, text);
      else if (control is PtSizeControl size)
        PaintControlContent(graphics, size, fill, text);
      else if (control is SymbolControl symbol)
        PaintControlContent(graphics, symbol, fill, text);
      else if (control is StrokeControl stroke)
        PaintControlContent(graphics, stroke, fill, text);
      else if (control is DashesControl dashes)
        PaintControlContent(graphics, dashes, fill, text);
      else if (control is LusterControl luster)
        PaintControlContent(graphics, luster, fill, text);
      else if (control is StripeControl stripe)
        PaintControlContent(graphics, stripe, fill, text);
    }

    /// <summary>
    /// Paints the effective colour from Fallback. An unset colour draws a red box with "Error" over
    /// it.
    /// </summary>
    private void PaintControlContent(Graphics graphics, ColourControl control, Color fill, Color text)
    {
      var colour = Fallback(control).Colour;

      using var path = control.Inner.AdjustSides(-2).ToRoundedRectangle(2);
      if (colour == Defaults.UnsetColour)
      {
        graphics.FillPath(OpenColor.Red7, path);
        graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Italic), OpenColor.Red2, "Error", control.Lower, TextAlignment.Center);
      }
      else
      {
        // Partially transparent colours are painted over a dotted grey pattern so that the
        // transparency is visible.
        if (colour.A < 1.0f)
        {
          var light = new Motif(MotifFlavour.Dots, 0.5f, OpenColor.Gray1, OpenColor.Gray4);
          graphics.FillMotif(path, light);
        }

        graphics.FillPath(colour, path);

        // A colour close to the surrounding frame colour (distance below 0.25) gets an outline in
        // a contrasting colour, so the swatch does not blend into the frame.
        if (Maths.Distance(Maths.ColourMetric.Sinusoidal, colour, fill) < 0.25)
        {
          using var pathGap = control.Inner.AdjustSides(-2).ToRoundedRectangle(2);
          graphics.DrawPath(colour.Contrast(0.80f), pathGap);
        }
      }
    }

    /// <summary>
    /// Shows the effective size as a whole number of pixels, for example 3.6 shows as "4 pix".
    /// </summary>
    private void PaintControlContent(Graphics graphics, PtSizeControl control, Color fill, Color text)
    {
      var value = Fallback(control);
      var label = $"{value.Size:0} pix";
      graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), text, label, control.Inner, TextAlignment.Center);
    }

    /// <summary>
    /// Draws all five symbols in the control's icon boxes: the effective one at full strength and
    /// the others at 30% alpha.
    /// </summary>
    private void PaintControlContent(Graphics graphics, SymbolControl control, Color fill, Color text)
    {
      var value = Fallback(control);
      var context = new IconContext(Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(graphics, fill), control.Inner, background: fill);
      var grayed  = context.WithFilter(static (c) => c.WithA(0.30f));

      if (value.Symbol is Symbol.Cross)
        _icons.SymbolCross.Draw(context.Modify(
          newFrame: control.IconBox(Symbol.Cross).ToInnerSquare().ToRectangle()));
      else
        _icons.SymbolCross.Draw(grayed.Modify(
          newFrame: control.IconBox(Symbol.Cross).ToInnerSquare().ToRectangle()));

      if (value.Symbol is Symbol.Circle)
        _icons.SymbolRound.Draw(context.Modify(
          newFrame: control.IconBox(Symbol.Circle).ToInnerSquare().ToRectangle()));
      else
        _icons.SymbolRound.Draw(grayed.Modify(
          newFrame: control.IconBox(Symbol.Circle).ToInnerSquare().ToRectangle()));

      if (value.Symbol is Symbol.Diamond)
        _icons.SymbolDiamond.Draw(context.Modify(
          newFrame: control.IconBox(Symbol.Diamond).ToInnerSquare().ToRectangle()));
      else
        _icons.SymbolDiamond.Draw(grayed.Modify(
          newFrame: control.IconBox(Symbol.Diamond).ToInnerSquare().ToRectangle()));

      if (value.Symbol is Symbol.Square)
        _icons.SymbolSquare.Draw(context.Modify(
          newFrame: control.IconBox(Symbol.Square).ToInnerSquare().ToRectangle()));
      else
        _icons.SymbolSquare.Draw(grayed.Modify(
          newFrame: control.IconBox(Symbol.Square).ToInnerSquare().ToRectangle()));

      if (value.Symbol is Symbol.Plus)
        _icons.SymbolPlus.Draw(context.Modify(
          newFrame: control.IconBox(Symbol.Plus).ToInnerSquare().ToRectangle()));
      else
        _icons.SymbolPlus.Draw(grayed.Modify(
          newFrame: control.IconBox(Symbol.Plus).ToInnerSquare().ToRectangle()));
    }

    /// <summary>
    /// Shows the effective stroke width as a whole number of pixels.
    /// </summary>
    private void PaintControlContent(Graphics graphics, StrokeControl control, Color fill, Color text)
    {
      var value = Fallback(control);
      var label = $"{value.Stroke:0} pix";
      graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), text, label, control.Inner, TextAlignment.Center);
    }

    /// <summary>
    /// Draws a sample curve with the effective dash pattern. Solid and any value not listed leave
    /// bits null, so the pen stays solid.
    /// </summary>
    private void PaintControlContent(Graphics graphics, DashesControl control, Color fill, Color text)
    {
      var value = Fallback(control);
      float[] bits = null;
      switch (value.Dashes)
      {
        case Dashes.Short: bits = new[] { 1.0f, 1.0f }; break;
        case Dashes.Medium: bits = new[] { 1.5f, 1.5f }; break;
        case Dashes.Long: bits = new[] { 3.0f, 3.0f }; break;
        case Dashes.Varying: bits = new[] { 3.0f, 1.5f, 1.0f, 1.5f }; break;
      }
      using var pen = new Pen(text, 3.0f) { LineCap = PenLineCap.Round };
      if (bits is not null) pen.SetDash(bits);
      // The curve runs from 6 px inside the left edge to 6 px inside the right edge, with the two
      // middle control points taken from PointAt at the given fractions.
      var l = control.Inner.MiddleLeft.Move(6, 0);
      var m1 = control.Inner.PointAt(0.40f, -0.10f);
      var m2 = control.Inner.PointAt(0.60f, +1.10f);
      var r = control.Inner.MiddleRight.Move(-6, 0);
      graphics.DrawBezier(pen, new BezierF(l, m1, m2, r));
    }

    /// <summary>
    /// Shows the effective luster as a whole-number percentage.
    /// </summary>
    private void PaintControlContent(Graphics graphics, LusterControl control, Color fill, Color text)
    {
      var value = Fallback(control);
      var label = $"{value.Luster:0}%";
      graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, FontStyle.Bold), text, label, control.Inner, TextAlignment.Center);
    }

    private void PaintControlContent(Graphics graphics, StripeControl control, Color fill, Color text)
    {
      var value = Fallback(control);
      var context = new IconContext(Grasshopper2.Eto.Drawing.Context.CreateFromGraphics(graphics, fill), control.Inner, background: fill);
      var grayed = context.WithFilter(static (c) => c.WithA(0.30f));

      // An unset stripe highlights the Flat icon, the same as Flat itself.
      if (value.Stripe is Stripe.Flat or Stripe.Unset)
        _icons.StripeFlat.Draw(context.Modify(
          newFrame: control.IconBox(Stripe.Flat).ToInnerSquare().ToRectangle()));
      else
        _icons.StripeFlat.Draw(grayed.Modify(
          newFrame: control.IconBox(Stripe.Flat).ToInnerSquare().ToRectangle()));

      if (value.Stripe is Stripe.Thin)
        _icons.StripeThin.Draw(context.Modify(
          newFrame: control.IconBox(Stripe.Thin).ToInnerSquare().ToRectangle()));
      else
        _icons.StripeThin.Draw(grayed.Modify(
          newFrame: control.IconBox(Stripe.Thin).ToInnerSquare().ToRectangle()));

      if (value.Stripe is Stripe.Wide)
        _icons.StripeWide.Draw(context.Modify(
          newFrame: control.IconBox(Stripe.Wide).ToInnerSquare().ToRectangle()));
      else
        _icons.StripeWide.Draw(grayed.Modify(
          newFrame: control.IconBox(Stripe.Wide).ToInnerSquare().ToRectangle()));
    }

    /// <summary>
    /// Controls to highlight and connect for the current hover, built by the HoverControl setter;
    /// null or empty means nothing to draw.
    /// </summary>
    private GuiseControl[] _fallbackTrace;
    void PaintFallbackTrace(Graphics graphics)
    {
      var trace = _fallbackTrace;
      if (trace.IsNullOrEmpty()) return;

      var arcs = new List<ArcF>();
      var lines = new List<LineF>();
      // Connects each consecutive pair in the trace. Pairs whose nearest edge points lie within 20
      // px get an arc; pairs further apart get an arrow.
      for (int i = 0; i < trace.Length - 1; i++)
      {
        var sourceRectangle = trace[i].Outer;
        var targetRectangle = trace[i + 1].Outer;

        var sourcePoint = sourceRectangle.ClosestPointOn(targetRectangle.Center);
        var targetPoint = targetRectangle.ClosestPointOn(sourceRectangle.Center);

        if (sourcePoint.Distance(targetPoint) < 20)
          arcs.Add(GuiseControl.ConnectingArc(trace[i], trace[i + 1]));
        else
          lines.Add(GuiseControl.ConnectingLine(trace[i], trace[i + 1]));
      }

      // Shadows
      using (var shadow = new Pen(Colors.Black.WithA(0.06f), 1.0f) { LineJoin = PenLineJoin.Round, LineCap = PenLineCap.Round })
      {
        // Five passes of a 6% black pen at growing widths build up a soft shadow under the
        // connectors before the blue strokes are drawn.
        var thicknesses = new[] { 4.0f, 5.0f, 7.0f, 10.0f, 14.0f };
        foreach (var thickness in thicknesses)
        {
          shadow.Thickness = thickness;
          foreach (var arc in arcs) graphics.DrawArc(shadow, arc);
          foreach (var line in lines) graphics.DrawArrow(shadow, line, 2f);
        }
      }
      // Lines
      using (var higher = new Pen(OpenColor.Blue7, 3) { LineJoin = PenLineJoin.Miter, LineCap = PenLineCap.Round })
      using (var lower = new Pen(OpenColor.Blue2, 1) { LineJoin = PenLineJoin.Miter, LineCap = PenLineCap.Round })
      {
        foreach (var arc in arcs)
        {
          graphics.DrawArc(higher, arc);
          graphics.DrawArc(lower, arc);
        }
        foreach (var line in lines)
        {
          graphics.DrawArrow(higher, line, 2f);
          graphics.DrawArrow(lower, line, 2f);
        }
      }
    }

    // Helpers.

    private void GetEditableColours(GuiseControl c, out Color edge, out Color fill, out Color text)
    {
      // The blue trace colours apply only when no tip is showing, because the trace itself is not
      // painted while a tip is shown.
      var trace = _fallbackTrace;
      if (Tip is null && !trace.IsNullOrEmpty() && trace.Contains(c))
      {
        edge = OpenColor.Blue7;
        fill = OpenColor.Blue5;
        text = OpenColor.Blue1;
      }
      else if (c.Active && c.Selected)
      {
        edge = OpenColor.Yellow9;
        fill = OpenColor.Yellow7;
        text = OpenColor.Yellow2;
      }
      else
      {
        edge = OpenColor.Gray8;
        fill = OpenColor.Gray6;
        text = OpenColor.Gray1;
      }
    }
    #endregion
    #region types

    /// <summary>
    /// Down is set on press and Drag after the first move with the button held. Escape cancels only
    /// Drag states, and MouseUpHandler resets both to None.
    /// </summary>
    enum Mode
    {
      None,
      SymbolDown, SymbolDrag,
      StripeDown, StripeDrag,
      RadiusDown, RadiusDrag,
      StrokeDown, StrokeDrag,
      LusterDown, LusterDrag,
    }
    #endregion
  }
}
