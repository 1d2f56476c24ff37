/*
 * Defines a tree-access parameter that plots one graph line per incoming curve, with the
 * horizontal axis picked from XAxis and the plotted quantity from YAxis. During a solution,
 * ProcessResult converts the tree items to Rhino curves and picks one colour per curve from the
 * gradient pin or a default hue gradient. It then samples each curve through CurveGraphSequence
 * and hands the array to CurveGraphAttributes for drawing. The three mode properties are set from
 * input panel toggles that record undo and expire the solution. Store writes them with the pins,
 * and the reader constructor reads them back.
 */
namespace Grasshopper2.Parameters.Special;

using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;

using Rhino;
using Rhino.Geometry;

[IoId("00000000-C7A9-4D3B-8F1E-2A5B3C4D5E6F")]
[Author("JRoe")]
public sealed class CurveGraphObject : BakeAwareParameter, IPinCushion
{
  public enum XAxis
  {
    Parameter,
    Length,
  }

  public enum YAxis
  {
    X,
    Y,
    Z,
    ArcLength,
    Parameter,
    Distance,
    Derivative,
    Curvature,
    Torsion,
  }

  public XAxis XMode { get; set; }

  /// <summary>
  /// A freshly created object starts on Distance, but the reader constructor falls back to
  /// Curvature when a file lacks the YMode item.
  /// </summary>
  public YAxis YMode { get; set; } = YAxis.Distance;

  public bool YLogarithmic { get; set; }

  /// <summary>
  /// The Code, Name and Unit helpers turn an axis value into short label, full label and unit text,
  /// and any value outside the enum yields "??" or an empty string.
  /// </summary>
  static internal string XCode(XAxis axis) => axis switch
  {
    XAxis.Parameter => "C(t)",
    XAxis.Length    => "length",
    _               => "??"
  };

  static internal string YCode(YAxis axis) => axis switch
  {
    YAxis.X           => "x",
    YAxis.Y           => "y",
    YAxis.Z           => "z",
    YAxis.Parameter   => "parameterisation",
    YAxis.ArcLength   => "length",
    YAxis.Distance    => "distance",
    YAxis.Derivative  => "derivative",
    YAxis.Curvature   => "curvature",
    YAxis.Torsion     => "torsion",
    _                 => "??"
  };

  static internal string XName(XAxis axis) => axis switch
  {
    XAxis.Parameter   => "Parameterisation",
    XAxis.Length      => "Arc-length",
    _                 => "??"
  };

  static internal string YName(YAxis axis) => axis switch
  {
    YAxis.X           => "x",
    YAxis.Y           => "y",
    YAxis.Z           => "z",
    YAxis.Parameter   => "Parameterisation",
    YAxis.ArcLength   => "Arc-length",
    YAxis.Distance    => "Distance from Start",
    YAxis.Derivative  => "Derivative Magnitude",
    YAxis.Curvature   => "Curvature Magnitude",
    YAxis.Torsion     => "Torsion",
    _                 => "??"
  };

  /// <summary>
  /// Arc-length is measured in the active Rhino document's model units, and without an active
  /// document the unit shows as "??".
  /// </summary>
  static internal string XUnit(XAxis axis) => axis switch
  {
    XAxis.Parameter   => "t",
    XAxis.Length      => RhinoDoc.ActiveDoc is { } doc ? Standard.UnitSystem.ToUnit(doc.ModelUnitSystem) : "??",
    _                 => String.Empty
  };

  /// <summary>
  /// The model unit is looked up once for all cases, and curvature and torsion are reported per
  /// unit length, for example "mm" becomes "mm⁻¹".
  /// </summary>
  static internal string YUnit(YAxis axis)
  {
    var unit = RhinoDoc.ActiveDoc is { } doc ? Standard.UnitSystem.ToUnit(doc.ModelUnitSystem) : "??";

    return axis switch
    {
      YAxis.X           => unit,
      YAxis.Y           => unit,
      YAxis.Z           => unit,
      YAxis.Parameter   => "t",
      YAxis.ArcLength   => unit,
      YAxis.Distance    => unit,
      YAxis.Derivative  => unit,
      YAxis.Curvature   => unit + "⁻¹",
      YAxis.Torsion     => unit + "⁻¹",
      _                 => String.Empty
    };
  }

  #region Ctor


  /// <summary>
  /// Only new objects receive the default curve as their value, while objects read from a file go
  /// through the reader constructor instead.
  /// </summary>
  public CurveGraphObject()
  : base(new Nomen("Curve Graph", "A graph which plots curve properties against parameters or arc-lengths.", "Params", "Util", 0, Rank.Obscure), Access.Tree)
  {
    Pins = new Pins(this);

    Set(DefaultCurve());
  }

  /// <summary>
  /// Builds an open, degree-5 NURBS curve from these 20 control points so that a new graph has
  /// something to plot.
  /// </summary>
  static Curve DefaultCurve()
  {
    var points = new Point3d[]
    {
      new( 0.00000d,  4.00000d, -1.00000d),
      new( 0.04197d,  4.15613d, -0.35136d),
      new( 0.12589d,  4.20423d,  0.97320d),
      new( 0.25195d,  3.46726d,  2.94002d),
      new( 0.42097d,  1.03546d,  4.60830d),
      new( 0.63540d, -2.58077d,  3.88295d),
      new( 0.85458d, -4.52102d,  0.70170d),
      new( 1.08036d, -3.42399d, -2.87407d),
      new( 1.31479d,  0.07029d, -4.35871d),
      new( 1.56056d,  3.41855d, -2.45246d),
      new( 1.82087d,  3.80330d,  1.42660d),
      new( 2.10040d,  0.57263d,  3.89227d),
      new( 2.40517d, -3.18173d,  1.96720d),
      new( 2.74507d, -2.73973d, -2.37585d),
      new( 3.13435d,  2.16954d, -3.05072d),
      new( 3.59967d,  2.77639d,  2.95529d),
      new( 4.06773d, -3.17933d,  1.58676d),
      new( 5.00000d,  0.00000d, -1.88233d),
      new( 7.00000d,  0.00000d,  0.00000d),
      new(10.00000d,  0.00000d,  0.00000d),
    };

    return NurbsCurve.Create(false, 5, points);
  }

  /// <summary>
  /// Each stored item is optional, so data that lacks a key still loads and keeps the fallback
  /// assigned just before it.
  /// </summary>
  public CurveGraphObject(IReader reader)
  : base(reader)
  {
    XMode = XAxis.Parameter;
    if (reader.HasItem("XMode"))
      XMode = (XAxis) reader.Integer32("XMode");

    YMode = YAxis.Curvature;
    if (reader.HasItem("YMode"))
      YMode = (YAxis) reader.Integer32("YMode");

    YLogarithmic = false;
    if (reader.HasItem("YLogarithmic"))
      YLogarithmic = reader.Boolean("YLogarithmic");
    Pins = new Pins(this, reader);
  }

  /// <summary>
  /// Writes the same keys the reader constructor looks for, with the enums stored as their integer
  /// values.
  /// </summary>
  public override void Store(IWriter writer)
  {
    writer.Integer32("XMode", (Int32) XMode);
    writer.Integer32("YMode", (Int32) YMode);
    writer.Boolean("YLogarithmic", YLogarithmic);
    Pins.Store(writer);
    base.Store(writer);
  }

  protected override IAttributes CreateAttributes()
  {
    return new CurveGraphAttributes(this);
  }

  #endregion

  #region Generalised

  public override ITypeAssistant TypeAssistantWeak => null;

  #endregion

  #region Input panel


  public override void AppendToInputPanel(InputPanel panel)
  {
    AppendUserNameInput(panel);
    AppendStateInput(panel, enabledState: true , displayState: true);
    AppendXAxis(panel);
    AppendYAxis(panel);
  }

  void AppendXAxis(InputPanel panel)
  {
    using var _ = panel.BeginCategory("X-Axis");
    var bar = panel.AddBar();
    bar.ElementHeight += 8;

    var icon1 = AbstractIcon.FromName("CurveGraphParameter");
    var icon2 = AbstractIcon.FromName("CurveGraphArcLength");
    var nomenX1 = new Nomen("Parameter", "X-axis maps to the curve's native parameter domain.", "X", "X");
    var nomenX2 = new Nomen("Length", "X-axis maps to the curve's arc-length.", "X", "X");
    // A radio callback fires with on = false for the toggle being switched off, and SetXMode
    // ignores those calls.
    bar.AddRadioToggle(icon1, nomenX1, XMode == XAxis.Parameter, on => SetXMode(XAxis.Parameter, on));
    bar.AddRadioToggle(icon2, nomenX2, XMode == XAxis.Length, on => SetXMode(XAxis.Length, on));
  }

  void AppendYAxis(InputPanel panel)
  {
    using var _ = panel.BeginCategory("Y-Axis");
    var nomenY1 = new Nomen("X", "Y-axis plots the value of the curve along the world X axis.", "Y", "Y");
    var nomenY2 = new Nomen("Y", "Y-axis plots the value of the curve along the world Y axis.", "Y", "Y");
    var nomenY3 = new Nomen("Z", "Y-axis plots the value of the curve along the world Z axis.", "Y", "Y");
    var bar1 = panel.AddBar();
    bar1.ElementHeight += 8;
    bar1.AddRadioToggle(null, nomenY1, YMode == YAxis.X, on => SetYMode(YAxis.X, on));
    bar1.AddRadioToggle(null, nomenY2, YMode == YAxis.Y, on => SetYMode(YAxis.Y, on));
    bar1.AddRadioToggle(null, nomenY3, YMode == YAxis.Z, on => SetYMode(YAxis.Z, on));

    var nomenY4 = new Nomen("Parameter", "Y-axis plots the value of the parameter along the curve.", "Y", "Y");
    var nomenY5 = new Nomen("Arc-Length", "Y-axis plots the length as measured along the curve from the start.", "Y", "Y");
    var nomenY6 = new Nomen("Distance", "Y-axis plots the distance as measured through space from the start.", "Y", "Y");
    var icon4 = AbstractIcon.FromName("CurveGraphParameter");
    var icon5 = AbstractIcon.FromName("CurveGraphArcLength");
    var icon6 = AbstractIcon.FromName("CurveGraphDistance");
    var bar2 = panel.AddBar();
    bar2.ElementHeight += 8;
    bar2.AddRadioToggle(icon4, nomenY4, YMode == YAxis.Parameter, on => SetYMode(YAxis.Parameter, on));
    bar2.AddRadioToggle(icon5, nomenY5, YMode == YAxis.ArcLength, on => SetYMode(YAxis.ArcLength, on));
    bar2.AddRadioToggle(icon6, nomenY6, YMode == YAxis.Distance, on => SetYMode(YAxis.Distance, on));

    var nomenY7 = new Nomen("Derivative", "Y-axis plots the magnitude of the first derivative of the curve.", "Y", "Y");
    var nomenY8 = new Nomen("Curvature", "Y-axis plots the magnitude of the curvature.", "Y", "Y");
    var nomenY9 = new Nomen("Torsion", "Y-axis plots the torsion of the curve.", "Y", "Y");
    var icon7 = AbstractIcon.FromName("CurveGraphDerivative");
    var icon8 = AbstractIcon.FromName("CurveGraphCurvature");
    var icon9 = AbstractIcon.FromName("CurveGraphTorsion");
    var bar3 = panel.AddBar();
    bar3.ElementHeight += 8;
    bar3.AddRadioToggle(icon7, nomenY7, YMode == YAxis.Derivative, on => SetYMode(YAxis.Derivative, on));
    bar3.AddRadioToggle(icon8, nomenY8, YMode == YAxis.Curvature, on => SetYMode(YAxis.Curvature, on));
    bar3.AddRadioToggle(icon9, nomenY9, YMode == YAxis.Torsion, on => SetYMode(YAxis.Torsion, on));

    // Ties the three Y bars into one bundle, so the nine Y toggles are grouped together although
    // they sit on separate rows.
    bar1.Bundle.Associate(bar2);
    bar1.Bundle.Associate(bar3);

    var log = new Nomen("log(abs(y)+1)", "Run the Y values through the natural logarithm.");
    var bar4 = panel.AddBar();
    bar4.AddRadioToggle(null, log, YLogarithmic, enable =>
    {
      // Returning early on an unchanged value keeps a repeated toggle event from adding an empty
      // undo record or triggering a needless expire.
      if (YLogarithmic == enable)
        return;
      // The undo record is added while the old value is still in place, and the property changes
      // only afterwards.
      AddUndoRecord(new VerbNoun("Set", "Property"),
        new Undo.Actions.PropertyAction(this, nameof(YLogarithmic),
          Undo.Effects.ExpireSolution, true));
      YLogarithmic = enable;
      // With no document there is nothing to expire, so the flag changes without a new solution.
      Document?.Solution.DelayedExpire(this);
    });
  }


  #endregion

  #region Pins

  public Pins Pins { get; }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return DisplayGradientPin.Id;
    }
  }

  #endregion

  /// <summary>
  /// Builds the graph data as a side effect and then returns the base result, so the data passing
  /// through the parameter is unchanged.
  /// </summary>
  protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
  {
    // Cancellation is checked once here and again for every curve, because sampling many curves
    // can take a long time.
    solution.Token.ThrowIfCancellationRequested();
    
    var tree = intermediateResult.Tree();

    var curves = new List<Curve>();
    // Null pears and items that CurveBroker cannot convert are dropped, so curves can hold fewer
    // entries than the tree has items.
    if (tree != null && tree.ItemCount > 0)
    {
      foreach (var pear in tree.AllPears)
      {
        if (pear is null)
          continue;
        
        var curve = CurveBroker.ToRhinoCurve(pear.Item);
        if (curve is not null)
          curves.Add(curve);
      }
    }

    Gradient gradient = null;
    // Only the first non-null gradient on the pin is used, and any further gradients are ignored.
    if (Pins.GetTree<Gradient>(solution, DisplayGradientPin.Id, out _, out var gradients) && 
        gradients.ItemCount > 0)
    {
      gradient = gradients.NonNullItems.First();
    }

    // Remapping the gradient to the range 0..Count lets the loop index pick the colours. For
    // example, with 4 curves the colours are read at 0, 1, 2 and 3. With no curves the remap is
    // skipped because there is nothing to colour.
    gradient ??= StandardGradients.Hue * 0.8;
    if (curves.Count > 0)
      gradient = gradient.Remap(0, curves.Count);

    var sequences = new CurveGraphSequence[curves.Count];
    for (var i = 0; i < curves.Count; i++)
    {
      solution.Token.ThrowIfCancellationRequested();
      
      var colour  = gradient.ColourAt(i);
      sequences[i] = CurveGraphSequence.Sample(curves[i], XMode, YMode, YLogarithmic, colour);
    }

    ((CurveGraphAttributes) Attributes).Sequences = sequences;
    // The layout is invalidated so the attributes lay out and redraw with the new sequences.
    Attributes.InvalidateLayout();

    return base.ProcessResult(solution, intermediateResult);
  }

  void SetXMode(XAxis mode, bool enable)
  {
    if (!enable)
      return;

    // Selecting the mode that is already active adds no undo record and does not expire the
    // solution.
    if (XMode == mode)
      return;

    AddUndoRecord(new VerbNoun("Set", "X-Axis"),
      new Undo.Actions.PropertyAction(this, nameof(XMode),
        Undo.Effects.ExpireSolution, true));

    XMode = mode;
    Document?.Solution.DelayedExpire(this);
  }

  /// <summary>
  /// Follows the same rules as SetXMode: switch-off calls and unchanged values are ignored, and
  /// undo is recorded before the change.
  /// </summary>
  void SetYMode(YAxis property, bool enable)
  {
    if (!enable)
      return;

    if (YMode == property)
      return;

    AddUndoRecord(new VerbNoun("Set", "Property"),
      new Undo.Actions.PropertyAction(this, nameof(YMode),
        Undo.Effects.ExpireSolution, true));

    YMode = property;
    Document?.Solution.DelayedExpire(this);
  }
}
