/*
 * Solves a 2D constraint sketch held in a ConstraintSystem and outputs its edges and error markers
 * placed on an input plane. The sketch is set through CSystem, either by the editor window that
 * the attributes open on double-click or by other code. Each new assignment rebuilds the driver
 * inputs in VariableParameterMaintenance and schedules a new solution. Process feeds the driver
 * values to the system by name, iterates the solver until it settles or gives up, and maps the
 * result from world XY onto the plane. The attributes class draws a scaled preview of the same
 * system inside the component body.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

using GrasshopperIO;

using Rhino.Geometry;
using Grasshopper.Doc.Attributes;

using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Flex;
using Grasshopper.UI;
using Eto.Forms;
using System.ComponentModel;
using Grasshopper.Doc;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Extensions;
using Grasshopper.Data.Meta;
using Grasshopper.Expressions;
using Grasshopper.Data.Trees;
using Grasshopper.Types.Constraints;
using Grasshopper.Types.Colour;
using Grasshopper.Data;

namespace Grasshopper.Components.Standard
{
  /// <summary>
  /// An advanced component for solving constraint sketches.
  /// </summary>
  [IoId("00000000-44a9-443f-a00d-afaeb60830ca")]
  public sealed class ConstraintComponent : Component
  {
    #region Constructors
    /// <summary>
    /// Initialises a new instance of the Grasshopper.Components.Standard.ConstraintComponent class.
    /// </summary>
    public ConstraintComponent() : base(new Nomen("Constraint Sketch", "Solve a constraint sketch.", "Params", "Util", 2, Rank.Hidden))
    {
    }

    /// <summary>
    /// Initialises a new instance of the Grasshopper.Components.Standard.ConstraintComponent class.
    /// </summary>
    /// <param name="reader"></param>
    public ConstraintComponent(IReader reader) : base(reader)
    {
    }
    #endregion

    public override void Store(IWriter writer)
    {
      base.Store(writer);

    }

    /// <summary>
    /// Swaps in the custom attributes that draw the sketch preview and open the editor on
    /// double-click.
    /// </summary>
    protected override IAttributes CreateAttributes()
    {
      return new ConstraintComponentAttributes(this);
    }

    #region Input - Output
    /// <summary>
    /// Input 0 is the plane; loops over inputs elsewhere start at 1 to skip it and reach only the
    /// driver inputs.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Constraint sketch plane.")
        .Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      // Three twig outputs: index 0 holds solid edges, 1 dashed edges and 2 error circles, in the
      // order Process writes them.
      outputs.AddCurve("Primary Edges", "E1", "Primary edges in the sketch.", Access.Twig);
      outputs.AddCurve("Secondary Edges", "E2", "Secondary (or 'construction') edges in the sketch.", Access.Twig);
      CircleParameter err = outputs.AddCircle("Errors", "Er", "Error circles around overconstrained nodes.", Access.Twig);

      // Construction edges are not previewed by default, and error circles are drawn red so they
      // stand out.
      outputs[1].Preview = ObjectPreview.Hidden;
      err.ColourOverride = OpenColor.Red8;
    }
    #endregion

    #region Variable parameters
    /// <summary>
    /// Users cannot add or remove inputs from the UI; driver inputs are changed only by
    /// VariableParameterMaintenance to match the system's named constants.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index) => false;
    public override bool CanRemoveParameter(Side side, int index) => false;
    public override void DoCreateParameter(Side side, int index) { }
    public override void DoRemoveParameter(Side side, int index) { }

    /// <summary>
    /// Assigning null stores a new empty system. Re-assigning the same instance returns early, so
    /// no rebuild or expiry happens. Any other value rebuilds the driver inputs and schedules a
    /// recompute.
    /// </summary>
    public ConstraintSystem CSystem
    {
      get => _system;
      set
      {
        if (value == null)
          value = new ConstraintSystem();
        if (_system == value)
          return;

        _system = value;
        UpdateParameters();
      }
    }
    /// <summary>
    /// Starts null, so Process produces nothing until a system is assigned.
    /// </summary>
    private ConstraintSystem _system = null;
    private void UpdateParameters()
    {
      VariableParameterMaintenance();
      // Null-conditional because the component may not belong to a document yet.
      Document?.Solution.DelayedExpire(this);
    }

    /// <summary>
    /// Reconciles driver inputs with the system's named constants: nc holds number constant names
    /// and pn holds point names. Inputs are first matched by FallbackName, then leftover inputs are
    /// renamed to reuse them, surplus inputs are removed and missing ones are created. Example: nc
    /// = [a, b] with number inputs named b and c keeps b, renames c to a, and adds or removes
    /// nothing.
    /// </summary>
    public override void VariableParameterMaintenance()
    {
      // A null system is treated as empty, which removes all drivers.
      var cs = CSystem ?? new ConstraintSystem();
      cs.Constants(out var nc, out var pn);

      var cp = new List<Point2Parameter>(Parameters.InputCount);
      var cr = new List<NumberParameter>(Parameters.InputCount);
      // Index 0 is the plane and is never touched; inputs of other types are ignored.
      for (int i = 1; i < Parameters.InputCount; i++)
        switch (Parameters.Input(i))
        {
          case NumberParameter p:
            cr.Add(p);
            break;

          case Point2Parameter p:
            cp.Add(p);
            break;
        }

      // Pass 1: a constant whose name already has an input is settled, so both the name and the
      // input leave the pending lists. i steps back because RemoveAt shifts the later names down.
      for (int i = 0; i < nc.Length; i++)
      {
        foreach (var p in cr)
          if (string.Equals(nc[i], p.FallbackName))
          {
            nc = nc.RemoveAt(i);
            cr.Remove(p);
            i--;
            break;
          }
      }
      for (int i = 0; i < pn.Length; i++)
      {
        foreach (var p in cp)
          if (string.Equals(pn[i], p.FallbackName))
          {
            pn = pn.RemoveAt(i);
            cp.Remove(p);
            i--;
            break;
          }
      }

      // Pass 2: each remaining name is given to the first unmatched input of the same kind, so
      // existing wires survive a rename.
      for (int i = 0; i < nc.Length; i++)
      {
        foreach (var p in cr)
        {
          p.FallbackName = nc[i];
          nc = nc.RemoveAt(i);
          cr.Remove(p);
          i--;
          break;
        }
      }
      for (int i = 0; i < pn.Length; i++)
      {
        foreach (var p in cp)
        {
          p.FallbackName = pn[i];
          pn = pn.RemoveAt(i);
          cp.Remove(p);
          i--;
          break;
        }
      }

      // Inputs still unmatched have no constant left and are dropped.
      foreach (var p in cr)
        Parameters.RemoveInput(p);
      foreach (var p in cp)
        Parameters.RemoveInput(p);

      for (int i = 0; i < nc.Length; i++)
      {
        var p = new NumberParameter(Nomen.Empty, Access.Item)
        {
          FallbackName = nc[i],
          Requirement = Requirement.MayBeMissing
        };
        // New number inputs go in at the index of the first point input, with InputCount as the
        // second argument, keeping numbers grouped ahead of points. MayBeMissing lets a driver
        // stay unwired.
        Parameters.AddInput(p, Parameters.IndexOfFirstInputOfType(typeof(Point2Parameter), Parameters.InputCount));
      }
      for (int i = 0; i < pn.Length; i++)
      {
        var p = new Point2Parameter(Nomen.Empty, Access.Item)
        {
          FallbackName = pn[i],
          Requirement = Requirement.MayBeMissing
        };
        // Point drivers are appended at the end.
        Parameters.AddInput(p, Parameters.InputCount);
      }


      // Display names are rebuilt for every driver, including reused ones, from the FallbackName
      // that identifies the constant.
      for (int i = 1; i < Parameters.InputCount; i++)
      {
        var parameter = Parameters.Input(i);
        string name = parameter.FallbackName;
        parameter.ModifyNameAndInfo("Driver " + name, $"Driver constant '{name}' for constraint system.");
      }
    }
    #endregion

    /// <summary>
    /// Reads the plane and driver values, solves the system, then outputs edges and error circles
    /// mapped from world XY onto the plane.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      var constraints = CSystem;
      if (constraints is null)
        return;

      // The return value is discarded; the plane input has a WorldXY default.
      _ = access.GetItem(0, out Plane plane);
      var transform = Transform.PlaneToPlane(Plane.WorldXY, plane);
      var resolver = Resolver.Empty;
      // Only drivers that supplied a value are added to the resolver, keyed by their constant
      // name; unwired drivers are left out.
      for (int i = 1; i < Parameters.InputCount; i++)
      {
        switch (Parameters.Input(i))
        {
          case NumberParameter np:
            if (access.GetItem<double>(i, out var nv))
            {
              resolver = resolver.Append(np.FallbackName, nv);
            }
            break;

          case Point2Parameter pp:
            if (access.GetItem<Point2d>(i, out var pv))
            {
              resolver = resolver.Append(pp.FallbackName, pv);
            }
            break;
        }
      }

      // Only the local is reassigned; the CSystem property is never reassigned in Process.
      constraints = constraints.MoveNamedPoints(resolver, true);

      double error = 0.0;
      // Runs at most 499 iterations (i runs from 1 to 499), checking cancellation before each and
      // stopping once the returned error drops below 0.0001.
      for (int i = 1; i < 500; i++)
      {
        access.Solution.Token.ThrowIfCancellationRequested();
        constraints = constraints.Iterate(resolver, access.Solution.Token, out error);
        if (error < 0.0001)
          break;
      }

      // The test is strict greater-than, so an error of exactly 0.0001 neither stops the loop nor
      // raises this message.
      if (error > 0.0001)
        access.AddError("Unresolved System", $"System failed to settle and retained a deviation of {error}");

      double overError = 0.0;
      var cs = new List<Circle>();
      // Every node whose error exceeds 1e-3 gets a circle with a radius equal to that error, and
      // the largest such error is reported.
      for (int i = 0; i < constraints.NodeCount; i++)
      {
        var node = constraints.NodeAt(i);
        switch (node.Type)
        {
          case NodeType.Overconstrained:
            if (node.Error > 1e-3)
            {
              overError = Math.Max(overError, node.Error);
              // Plane is a struct, so plc is a copy; moving its origin to the node's sketch
              // coordinates on the plane leaves plane itself untouched.
              var plc = plane;
              plc.Origin = plc.PointAt(node.Location.X, node.Location.Y);
              cs.Add(new Circle(plc, node.Error));
            }
            break;
          default:
            if (node.Error > 1e-3)
            {
              overError = Math.Max(overError, node.Error);
              var plc = plane;
              plc.Origin = plc.PointAt(node.Location.X, node.Location.Y);
              cs.Add(new Circle(plc, node.Error));
            }
            break;
        }
      }

      if (overError > 0.0)
        access.AddError("Overconstrained System", $"System failed to reach zero energy and retained an error of {overError}.");

      var r = new List<object>();
      var dr = new List<object>();
      // Dashed edges go to the secondary list and the rest to the primary list; each is moved from
      // world XY onto the input plane. Edge types other than these three are skipped.
      foreach ((var curve, bool isDashed) in constraints.EdgeCurves)
      {
        var l = isDashed ? dr : r;
        switch (curve.Type)
        {
          case EdgeType.Arc:
            {
              Arc arc = curve.ToArc();
              arc.Transform(transform);
              l.Add(arc);
            }
            break;
          case EdgeType.Line:
            {
              Line line = curve.ToLine();
              line.Transform(transform);
              l.Add(line);
            }
            break;
          case EdgeType.Circle:
            {
              Circle circle = curve.ToCircle();
              circle.Transform(transform);
              l.Add(circle);
            }
            break;
        }
      }

      // Output order matches AddOutputs.
      access.SetTwig(0, r.ToArray());
      access.SetTwig(1, dr.ToArray());
      access.SetTwig(2, cs.ToArray());
    }
  }

  /// <summary>
  /// Sizes the component body from its parameter count, draws the sketch preview and hosts the
  /// editor window.
  /// </summary>
  sealed class ConstraintComponentAttributes : ComponentAttributes
  {
    #region Constructors
    public ConstraintComponentAttributes(ConstraintComponent component) : base(component)
    {
    }
    #endregion

    /// <summary>
    /// Height is the largest of 20 px per input, 20 px per output and 120; for example, 8 inputs
    /// and 3 outputs give max(160, 60, 120) = 160. Width is fixed at 160.
    /// </summary>
    protected override void LayoutCentralBox(FontDescription font)
    {
      int w = 20 * Owner.Parameters.InputCount;
      int e = 20 * Owner.Parameters.OutputCount;
      int m = 120;
      int h = Maths.Max(w, e, m);

      int width = 160;
      CentralBox = Eto.Drawing.RectangleF.FromCenter(Pivot.ToPoint(), new Size(width, h));
      ContentBox = Eto.Drawing.RectangleF.FromCenter(CentralBox.Center, new SizeF(24,24));
    }
    protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      DrawIcon(context, skin, capsule, shade);
    }

    /// <summary>
    /// Fits the sketch's bounding box into content while keeping its aspect ratio, then draws edges
    /// and node markers; a sketch with no edges shows a prompt instead.
    /// </summary>
    protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      var icon = CentralBox.AdjustSides(0, -2);
      var content = icon.AdjustSides(-4);
      context.Graphics.FillRectangle(shade.Apex.Lighten(0.5f), icon);

      if (((ConstraintComponent)Owner).CSystem is ConstraintSystem cs && cs.EdgeCount > 0)
      {
        cs.BoundingBox(out double min_x, out double max_x, out double min_y, out double max_y);
        // Width and height are clamped to 0.001 so a degenerate box, such as one axis-aligned
        // line, does not divide by zero.
        double width = Math.Max(max_x - min_x, 0.001);
        double height = Math.Max(max_y - min_y, 0.001);

        double off_x = 0.5 * min_x + 0.5 * max_x;
        double off_y = 0.5 * min_y + 0.5 * max_y;
        var plane = Plane.WorldXY;
        plane.OriginX = off_x;
        plane.OriginY = off_y;
        // Uses one uniform scale set by the tighter axis: a 10 x 5 box in a 100 x 100 content area
        // gives min(10, 20) = 10.
        double scale = Math.Min(content.Width / width, content.Height / height);

        var move = Transform.Translation(content.MiddleX - off_x, content.MiddleY - off_y, 0);
        // Scales about the box centre with Y negated because screen Y grows downward; t applies
        // dilate first, then move puts the box centre at the content middle.
        var dilate = Transform.Scale(plane, scale, -scale, 0);
        var t = move * dilate;

        using (var edge = new Pen(shade.Edge, 2))
        using (var dash = new Pen(shade.Edge, 1))
        {
          dash.SetDash(2, 2);
          foreach ((var curve, bool isDashed) in cs.EdgeCurves)
          {
            var pen = isDashed ? dash : edge;
            switch (curve.Type)
            {
              case Grasshopper.Types.Constraints.EdgeType.Arc:
                {
                  Arc arc = curve.ToArc();
                  arc.Transform(t);
                  var eArc = ArcF.CreateThreePoint(arc.StartPoint.ToPointF(), arc.MidPoint.ToPointF(), arc.EndPoint.ToPointF());
                  context.Graphics.DrawArc(pen, eArc);
                }
                break;
              case Grasshopper.Types.Constraints.EdgeType.Line:
                {
                  Line line = curve.ToLine();
                  line.Transform(t);
                  context.Graphics.DrawLine(pen, (LineF)line);
                }
                break;
              case Grasshopper.Types.Constraints.EdgeType.Circle:
                {
                  Circle circle = curve.ToCircle();
                  circle.Transform(t);
                  context.Graphics.DrawCircle(pen, (CircleF)circle);
                }
                break;
            }
          }
        }

        var innerContent = content.AdjustSides(1);

        using (var fill = new SolidBrush(shade.Edge))
          for (int i = 0; i < cs.NodeCount; i++)
          {
            var node = cs.NodeAt(i);
            var location = node.Location;
            location.Transform(t);
            var ePoint = location.ToPointF();
            // Nodes whose mapped location falls outside innerContent are skipped.
            if (!innerContent.Contains(ePoint))
              continue;


            // Align2D nodes show a cross, Fixed nodes a diamond and all others a dot.
            switch (node.Type)
            {
              case NodeType.Align2D:
                context.Graphics.DrawLine(shade.Edge, 2, new LineF(ePoint.Move(-3, 0f), ePoint.Move(+3, 0f)));
                context.Graphics.DrawLine(shade.Edge, 2, new LineF(ePoint.Move(0f, -3), ePoint.Move(0f, +3)));
                break;
              case NodeType.Fixed:
                context.Graphics.FillDiamond(fill, ePoint, 4);
                break;
              default:
                context.Graphics.FillCircle(fill, new CircleF(ePoint, 3));
                break;
            }
          }
      }
      else
      {
        var text = new FormattedText()
        {
          MaximumWidth = content.Width,
          MaximumHeight = content.Height,
          Wrap = FormattedTextWrapMode.Word,
          Alignment = FormattedTextAlignment.Center,
          ForegroundBrush = new SolidBrush(shade.Text.MoveTo(shade.Apex, 0.5f, true)),
          Trimming = FormattedTextTrimming.CharacterEllipsis,
          Font = StandardFonts.Mono(FontSize.Normal, FontStyle.Italic),
          Text = "Empty sketch. Double click here to start a new constraint system…"
        };
        context.Graphics.DrawText(text, content.Location);
      }

      context.Graphics.DrawRectangle(shade.EdgePen, icon);
    }

    #region Mouse Events
    /// <summary>
    /// Non-null while an editor window is open, so further double-clicks don't open a second one.
    /// </summary>
    private Grasshopper.Types.Constraints.Editor _editor = null;
    /// <summary>
    /// Opens a non-modal editor on the current system when the body is double-clicked; the click
    /// counts as handled even if a window is already open.
    /// </summary>
    protected override Response HandleDoubleClick(MouseEventArgs args)
    {
      if (CentralBox.Contains(args.Location))
      {
        if (_editor is null)
        {
          var component = (ConstraintComponent)Owner;
          _editor = new Grasshopper.Types.Constraints.Editor(component.CSystem);

          var editorWindow = new Form()
          {
            Title = "Constraint Editor",
            ShowInTaskbar = false,
            Minimizable = false,
            Maximizable = false,
            MinimumSize = new Size(300, 300),
            Content = _editor
          };
          // On close, the edited system is written back through CSystem, which rebuilds the
          // drivers, and _editor is cleared so a later double-click opens a fresh window.
          editorWindow.Closing += (_, __) =>
          {
            component.CSystem = _editor.CurrentSystem;
            component.Document?.Solution.DelayedExpire(component);
            _editor = null;
          };
          editorWindow.Owner = Grasshopper.UI.Editor.ThisOrRhino;
          editorWindow.Show();
        }

        return Response.Handled;
      }
      return Response.Ignored;
    }
    #endregion
  }
}
