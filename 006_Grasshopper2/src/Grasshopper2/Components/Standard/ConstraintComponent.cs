/*
 * Hosts a geometric constraint sketch in a component whose parameters follow the sketch. The Plane
 * input and Edges output stay first, the sketch's driving names become inputs, and its codes
 * become outputs. When SetSketch replaces the sketch, MaintainInputs and MaintainOutputs add,
 * remove, rename and reorder parameters, and the solution is expired. In Process, the plane and
 * any wired values go into a Resolver; name clashes are reported, the sketch is solved, and the
 * solved sketch is written to each output according to its parameter type. The sketch and its
 * figure script are saved with the component, and the input panel can load them from or save them
 * to text files.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Documentation;
using Grasshopper2.Expressions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Constraints;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// Solves a system of geometric constraints in the plane of a plane.
  /// </summary>
  [IoId("00000000-44a9-443f-a00d-afaeb60830ca")]
  [Author("ObleDor")]
  public sealed class ConstraintComponent : Component
  {
    private const string EdgesInfo = "The sketch's curves, leaving out construction geometry, joined into chains and loops.";
    /// <summary>
    /// Used only as the Edges output's fallback name.
    /// </summary>
    private const string EdgesCode = "𝌜";
    /// <summary>
    /// Keys under which the sketch text and the figure script are stored; SketchItem also labels
    /// the panel buttons and the Load undo record.
    /// </summary>
    private const string SketchItem = "Sketch";
    private const string FigureItem = "Figure";

    protected override IAttributes CreateAttributes() { return new ConstraintComponentAttributes(this); }

    // The sketch is a parameter of the component: it is saved with the
    // file, and editing it marks any downstream solution out of date.
    private Sketch _sketch = Sketch.Empty;
    
    // The figure script kept beside the sketch, saved with the file and
    // with exported sketches.
    private string _figure = string.Empty;

    public ConstraintComponent() : base(new Nomen("Constraint System", "Draw and solve a constraint system.", "Params", "Util", 0, Rank.Normal, null))
    {
    }

    /// <summary>
    /// The base reads the stored parameters, so the sketch is only restored here and the parameters
    /// are not rebuilt. Parse problems are logged as warnings and do not stop the load. A null
    /// parse result becomes the empty sketch in RestoreSketch.
    /// </summary>
    public ConstraintComponent(IReader reader) : base(reader)
    {
      if (reader.HasItem(SketchItem))
      {
        var parsed = Sketch.Parse(reader.String(SketchItem), out var problems);
        foreach (var problem in problems) Logger.Add(Level.Warning, $"Constraint sketch: {SketchConventions.Describe(problem)}");
        RestoreSketch(parsed);
      }
      
      if (reader.HasItem(FigureItem)) 
        _figure = reader.String(FigureItem) ?? string.Empty;
    }

    /// <inheritdoc/>
    /// <param name="writer">The writer.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // The sketch is written even when empty, with three to twelve decimals, so 2.5 becomes
      // "2.500". SaveHandler uses the same format.
      writer.String(SketchItem, _sketch.ToText("0.000#########"));
      // An empty figure is left out, and the constructor reads a missing item as empty, so the
      // value survives saving and loading.
      if (_figure.Length > 0)
      {
        writer.String(FigureItem, _figure);
      }
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // Input 0 is never touched by MaintainInputs, whose loops start at index 1.
      inputs.AddPlane("Plane", "Pl", "Constraint sketch plane.", Access.Item, Requirement.MustExist).Set(new[] { Plane.WorldXY });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      // The chains and loops of the sketch's curves. Further outputs follow
      // the codes in the sketch.
      outputs.AddCurve("Edges", string.Empty, EdgesInfo, Access.Twig).FallbackName = EdgesCode;
    }

    /// <summary>
    /// Users can't add or remove parameters because the sketch alone decides them. For that reason
    /// the Do methods below do nothing.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index)
    {
      return false;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      return false;
    }

    public override void DoCreateParameter(Side side, int index, ActionList undo) { }

    public override void DoRemoveParameter(Side side, int index, ActionList undo) { }

    // The inputs follow the names in the sketch, and the outputs follow its
    // codes, in the same order they have in the sketch. Whatever is not
    // wanted anymore is taken away, and what is missing is added.

    private bool MaintainInputs(ActionList undo)
    {
      // Names that clash across kinds are dropped here and reported by ReportClashes. Distances
      // map to numbers, angles to angles and fixed point locations to generic inputs.
      SketchConventions.Inputs(_sketch, out var distances, out var angles, out var locations, out _);
      var wanted = distances.Select(name => (name, typeof(NumberParameter)))
                   .Concat(angles.Select(name => (name, typeof(AngleParameter))))
                   .Concat(locations.Select(name => (name, typeof(GenericParameter))))
                   .ToArray();

      var changed = false;
      // Counting down keeps the indices still to be visited valid as inputs are removed, and
      // stopping at 1 keeps the Plane input.
      for (var index = Parameters.InputCount - 1; index >= 1; index--)
      {
        var input = Parameters.Input(index);
        // A match needs both the same type and the same name in any casing. A name that changes
        // from distance to angle therefore loses its old input and wire and gets a new input.
        if (!wanted.Any(want => Matches(input, want)))
        {
          Parameters.RemoveInput(input, undo);
          changed = true;
        }
      }

      foreach (var want in wanted)
      {
        var exists = false;
        for (var index = 1; index < Parameters.InputCount; index++)
        {
          exists = exists || Matches(Parameters.Input(index), want);
        }

        if (!exists)
        {
          // New inputs are appended at the end. Unlike outputs, existing inputs are never
          // reordered.
          Parameters.AddInput(CreateInput(want.Item1, want.Item2), Parameters.InputCount, undo);
          changed = true;
        }
      }
      
      // Tells SetSketch whether the layout must be refreshed.
      return changed;
    }

    private bool MaintainOutputs(Sketch previous, ActionList undo)
    {
      // Outputs whose kind is null are codes that clash across kinds; they get no parameter and
      // are reported by ReportClashes.
      var wanted = SketchConventions.Outputs(_sketch)
                                    .Where(output => output.Item2.HasValue)
                                    .Select(output => (output.Item1, ParameterTypeOf(output.Item2!.Value))).ToArray();

      // A code keeps the parameter that carries it, so the way the rest of
      // the file drives it survives the code's renaming.
      var changed = RenameOutputs(previous, wanted, undo);

      // Then outputs are taken away and added, and the survivors put into the
      // order of the sketch.
      for (var index = Parameters.OutputCount - 1; index >= 1; index--)
      {
        var output = Parameters.Output(index);
        if (!wanted.Any(want => Matches(output, want)))
        {
          Parameters.RemoveOutput(output, undo);
          changed = true;
        }
      }

      // For each output, this finds the index in wanted of the code it matches, with -1 for Edges
      // so Edges sorts first. Outputs [Edges, B, A] with wanted [A, B] give [-1, 1, 0].
      var positions = Enumerable.Range(0, Parameters.OutputCount)
                                .Select(index => index == 0 ? -1 : Array.FindIndex(wanted, want => Matches(Parameters.Output(index), want))).ToArray();
      // The order is wrong if any adjacent pair descends; [-1, 1, 0] does at (1, 0), so the
      // positions go to SortOutputs. The undo action is created before the sort.
      if (positions.Zip(positions.Skip(1), (a, b) => a > b).Any(descending => descending))
      {
        undo?.Add(new ParameterOrderAction(this, Side.Output));
        Parameters.SortOutputs(positions);
        changed = true;
      }

      // After sorting, wanted[i] belongs at output 1 + i. A missing slot or a mismatch means that
      // code has no parameter, so one is inserted there. Outputs [Edges, A] with wanted [A, B] add
      // B at index 2.
      for (var i = 0; i < wanted.Length; i++)
      {
        if (1 + i >= Parameters.OutputCount || !Matches(Parameters.Output(1 + i), wanted[i]))
        {
          Parameters.AddOutput(CreateOutput(wanted[i].Item1, wanted[i].Item2, AccessOf(_sketch, wanted[i].Item1, wanted[i].Item2)), 1 + i, undo);
          changed = true;
        }
      }

      // Access is corrected on every call, and those corrections do not count toward the returned
      // value.
      MaintainAccess(undo);
      return changed;
    }
    
    /// <summary>
    /// Edges gets Item access when the sketch's edge curves join into one chain. Every other output
    /// takes its access from AccessOf. Only AbstractParameter outputs can be overridden, and the
    /// undo entry is added before the change.
    /// </summary>
    private void MaintainAccess(ActionList? undo)
    {
      for (var index = 0; index < Parameters.OutputCount; index++)
      {
        var output = Parameters.Output(index);
        var wanted = index == 0 ? AccessFor(SketchChains.Join(_sketch, EdgeCurves(_sketch)).Length) : AccessOf(_sketch, output.Nomen.Name, output.GetType());
        if (output is AbstractParameter parameter && parameter.Access != wanted)
        {
          undo?.Add(new PropertyAction(parameter, "Access", Effects.ExpireSolution, true));
          parameter.OverrideAccess(wanted, false);
        }
      }
    }
    
    /// <summary>
    /// Points and measures are counted one by one, while curves are counted after joining into
    /// chains. Three connected lines coded the same way form one chain and give Item access.
    /// </summary>
    internal static Access AccessOf(Sketch sketch, string code, Type kind)
    {
      if (kind == typeof(Point3Parameter)) return AccessFor(SketchConventions.PointsCoded(sketch, code).Count());
      if (kind == typeof(NumberParameter) || kind == typeof(AngleParameter)) return AccessFor(SketchConventions.MeasuresCoded(sketch, code).Count());
      return AccessFor(SketchChains.Join(sketch, SketchConventions.CurvesCoded(sketch, code)).Length);
    }
    
    /// <summary>
    /// A count of zero also gives Twig, so an unused code produces an empty twig.
    /// </summary>
    private static Access AccessFor(int count) { return count == 1 ? Access.Item : Access.Twig; }

    // Gives an output whose code is no longer wanted the name and info of a
    // new code, when exactly one unclaimed code of the same kind carries
    // the same things the old code carried in the previous sketch. The
    // output is renamed rather than replaced, so its wires survive.
    private bool RenameOutputs(Sketch previous, (string, Type)[] wanted, ActionList? undo)
    {
      // candidates is evaluated lazily in each pass, after earlier renames. An output renamed
      // earlier therefore claims its code, and later outputs can't take that code again.
      var changed = false;
      // Index 0 is the chains; it keeps its name.
      for (var index = 1; index < Parameters.OutputCount; index++)
      {
        var output = Parameters.Output(index);
        if (wanted.Any(want => Matches(output, want))) continue;

        // Carrying gives what the old code carried in the previous sketch. That set is compared
        // with what each candidate code carries in the new sketch.
        var carried = SketchConventions.Carrying(previous, output.Nomen.Name);
        var candidates = wanted.Where(want => want.Item2 == output.GetType())
                               .Where(want => !Parameters.Outputs.Any(other => Matches(other, want)));
        var target = candidates.Where(want => SketchConventions.Carrying(_sketch, want.Item1).SetEquals(carried)).ToArray();
        // If the old code carried nothing, any empty new code would match, so it is skipped. If
        // zero or several codes match, the rename is ambiguous and also skipped. For example, a
        // code on two points renamed to a new code on the same two points keeps its output.
        if (carried.Count == 0 || target.Length != 1) continue;

        var (name, kind) = target[0];
        // A throwaway output supplies the name, info and fallback name a fresh output for this
        // code would get. The access is kept here and corrected later by MaintainAccess.
        var surviving = CreateOutput(name, kind, output.Access);
        undo?.Add(new OutputCodeAction(output));
        output.ModifyNameAndInfo(surviving.Nomen.Name, surviving.Nomen.Info);
        output.FallbackName = surviving.FallbackName;
        changed = true;
      }

      return changed;
    }

    private static bool Matches(IParameter parameter, (string Name, Type Kind) want)
    {
      // The type must match exactly, so a subclass of the wanted type does not match.
      return parameter.GetType() == want.Kind && string.Equals(parameter.Nomen.Name, want.Name, StringComparison.OrdinalIgnoreCase);
    }

    private static IParameter CreateInput(string name, Type kind)
    {
      IParameter parameter;
      if (kind == typeof(AngleParameter)) parameter = new AngleParameter(new Nomen(name, $"Drives the angles named {name}, and every angle whose expression uses it."), Access.Item);
      else if (kind == typeof(GenericParameter)) parameter = new GenericParameter(new Nomen(name, $"Drives the fixed points named {name}, and every fixed point whose expression uses it. Takes a 2D point, a 3D point or a curve. A 2D point gives coordinates in the sketch plane. A 3D point is projected onto the sketch plane. A curve is intersected with the sketch plane, and the crossing nearest the fixed point is used. A curve lying in the plane holds the fixed point at the nearest spot on the curve."), Access.Item);
      else parameter = new NumberParameter(new Nomen(name, $"Drives the dimensions named {name}, and every dimension whose expression uses it."), Access.Item);
      parameter.FallbackName = name;
      // An unwired input leaves the solve running; ReadInputs skips it, and the sketch keeps its
      // own value for that name.
      parameter.Requirement = Requirement.MayBeMissing;
      return parameter;
    }

    private static Type ParameterTypeOf(SketchOutputKind kind)
    {
      switch (kind)
      {
        case SketchOutputKind.Point: return typeof(Point3Parameter);
        case SketchOutputKind.Number: return typeof(NumberParameter);
        case SketchOutputKind.Angle: return typeof(AngleParameter);
      }

      // Any other kind, curves included, is given a curve output.
      return typeof(CurveParameter);
    }

    private static IParameter CreateOutput(string code, Type kind, Access access)
    {
      if (kind == typeof(Point3Parameter)) return new Point3Parameter(new Nomen(code, $"The points coded {code} in the sketch."), access) { FallbackName = code };
      if (kind == typeof(NumberParameter)) return new NumberParameter(new Nomen(code, $"The distances, lengths and radii measured by the measures coded {code} in the sketch."), access) { FallbackName = code };
      if (kind == typeof(AngleParameter)) return new AngleParameter(new Nomen(code, $"The angles measured by the measures coded {code} in the sketch."), access) { FallbackName = code };
      // Any type not listed above gets a curve output.
      return new CurveParameter(new Nomen(code, $"The curves coded {code} in the sketch, joined into chains and loops."), access) { FallbackName = code };
    }

    internal Sketch Sketch
    {
      get { return _sketch; }
      // Setting the sketch through the property records no undo.
      set { SetSketch(value, null); }
    }

    internal void SetSketch(Sketch sketch, ActionList? undo)
    {
      // The previous sketch is kept so that RenameOutputs can compare what each old code carried
      // with the new sketch.
      var previous = _sketch;
      
      RestoreSketch(sketch);
      
      // The non-short-circuit | makes both methods run; with || the outputs would go unmaintained
      // whenever the inputs changed.
      if (MaintainInputs(undo) | MaintainOutputs(previous, undo))
      {
        OnLayoutChanged();
      }

      // The solution is expired even when no parameter changed, because the sketch itself did.
      // Document is null while the component is not in a document.
      Document?.Solution.DelayedExpire(this);
    }

    /// <summary>
    /// Swaps the sketch without touching parameters, undo or the solution; null becomes the empty
    /// sketch.
    /// </summary>
    internal void RestoreSketch(Sketch sketch)
    {
      _sketch = sketch ?? Sketch.Empty;
    }

    internal string FigureScript
    {
      get { return _figure; }
      // Null becomes empty so the figure is never null.
      set { _figure = value ?? string.Empty; }
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      
      AppendImportExportToInputPanel(panel);
    }
    
    private void AppendImportExportToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Content"))
      {
        var bar = panel.AddBar();
        bar.ElementHeight = 24;
        
        var load = new Nomen("Load", "Load the constraint system from a file.", SketchItem, SketchItem);
        var save = new Nomen("Save", "Save the constraint system to a file.", SketchItem, SketchItem);
        var loadButton = bar.AddPushButton(AbstractIcon.FromName("GroupInclude"), load, LoadHandler);
        var saveButton = bar.AddPushButton(AbstractIcon.FromName("GroupExclude"), save, SaveHandler);
        loadButton.Style = IconTextStyle.Both;
        saveButton.Style = IconTextStyle.Both;
      }
      
      void LoadHandler()
      {
        var dialog = new OpenFileDialog { Title = "Import Constraint Sketch" };
        dialog.Filters.Add(new FileFilter("Constraint Files", ".txt"));
        // Nothing happens unless the user confirms the dialog.
        if (dialog.ShowDialog(UI.Editor.ThisOrRhino) == DialogResult.Ok)
        {
          try
          {
            var text = File.ReadAllText(dialog.FileName);
            var sketch = Sketch.Parse(text, out var problems);
            // Problems are printed to the command line, but any non-null parsed sketch is still
            // applied.
            if (problems.Length > 0)
            {
              RhinoApp.WriteLine("Errors reading sketch file:");
              foreach (var problem in problems)
              {
                RhinoApp.WriteLine($"  {SketchConventions.Describe(problem)}");
              }
            }
            
            if (sketch != null)
            {
              // The undo action is created before the figure and sketch change, and the record is
              // added once both are set.
              var undo = new ActionList(new SketchAction(this));
              // The figure script is taken from the same file text that SaveHandler builds with
              // SketchFigures.Combine.
              FigureScript = SketchFigures.ScriptOf(text);
              SetSketch(sketch, undo);
              AddUndoRecord(undo.ToRecord(new VerbNoun("Load", SketchItem)));
            }
          }
          catch (Exception ex)
          {
            // Any failure while reading, parsing or applying the sketch is logged together with
            // the file name.
            Logger.Add(ex, $"{nameof(ConstraintComponent)}.{nameof(LoadHandler)}({dialog.FileName})");
          }
        }
      }

      void SaveHandler()
      {
        var text = Sketch?.ToText("0.000#########");
        // An empty or blank sketch text saves nothing and shows no dialog.
        if (string.IsNullOrWhiteSpace(text)) return;

        text = SketchFigures.Combine(FigureScript, text);

        var dialog = new SaveFileDialog { Title = "Export Constraint Sketch" };
        dialog.Filters.Add(new FileFilter("Constraint Files", ".txt"));
        if (dialog.ShowDialog(UI.Editor.ThisOrRhino) == DialogResult.Ok)
        {
          try
          {
            File.WriteAllText(dialog.FileName, text);
            // The cache key is "sketch=" followed by the file name without its extension, so
            // saving hinge.txt wipes "sketch=hinge".
            Docs.WipeImageCaches($"sketch={System.IO.Path.GetFileNameWithoutExtension(dialog.FileName)}");
          }
          catch (Exception ex)
          {
            Logger.Add(ex, $"{nameof(ConstraintComponent)}.{nameof(SaveHandler)}({dialog.FileName})");
          }
        }
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);

      var units = ReadInputs(access, plane);
      // Clashes are reported as errors, but solving still goes ahead with the inputs that were
      // read.
      ReportClashes(access);
      
      // The solution's token is passed to the solver. The component's own _sketch is not replaced;
      // outputs come from solution.Sketch.
      var solution = SketchSolving.Solve(_sketch, units, null, access.Solution.Token);
      ReportSolution(access, solution);
      
      WriteOutputs(access, solution.Sketch, plane);
    }
    
    // Collects the values wired into the named inputs of the sketch, each
    // under its own name.
    private Resolver ReadInputs(IDataAccess access, Plane plane)
    {
      // Append's result is reassigned each time, so each wired input adds one more name to the
      // resolver.
      var resolver = Resolver.Empty;
      for (var index = 1; index < Parameters.InputCount; index++)
      {
        var parameter = Parameters.Input(index);
        var name = parameter.Nomen.Name;
        switch (parameter)
        {
          case AngleParameter:
            {
              // Unwired or empty inputs are skipped, leaving the sketch's own value; angles are
              // passed in degrees.
              if (!access.GetItem(index, out Angle angle)) continue;
              resolver = resolver.Append(Input(name, angle.Degrees));
              break;
            }
          case GenericParameter or Point3Parameter:
            {
              // A value that gives no location in the plane is skipped, so the fixed point stays
              // where it is.
              if (!access.GetItem(index, out object generic) || !FixedPointLocation(access, generic, name, plane, out var point)) continue;
              resolver = resolver.Append(Input(name, point));
              break;
            }
          case NumberParameter:
            {
              if (access.GetItem(index, out double number)) resolver = resolver.Append(Input(name, number));
              break;
            }
        }
      }

      return resolver;
    }

    // Where a value wired into a fixed point input puts that point in the
    // sketch plane: a 2D point as it is, a 3D point (or anything that
    // converts to one) projected onto the plane, or the crossing of a curve
    // with the plane nearest the fixed point. False when there is none,
    // leaving the fixed point where it is.
    private bool FixedPointLocation(IDataAccess access, object value, string name, Plane plane, out Point2d location)
    {
      location = Point2d.Unset;
      switch (value)
      {
        case Point2d point:
          location = point;
          return true;
        case Point3d spatial:
          return ToPlane(spatial, out location);
      }

      // A value that is not a point is tried as a curve first. Failing that, it is converted to a
      // 3D point, and if that fails too an error is added.
      var curve = CurveBroker.ToRhinoCurve(value);
      if (curve is null)
      {
        if (Types.Conversion.ConversionServer.Convert(value, out Point3d converted)) return ToPlane(converted, out location);
        access.AddError("Not a point or curve", $"The value wired into {name} is neither a point nor a curve, so the fixed point stays where it is.");
        return false;
      }
      
      // The crossing of the curve with the sketch plane nearest the fixed
      // point; where the curve lies in the plane, the nearest spot on the
      // overlapping portion.
      access.GetTolerance(out double tolerance);
      // The fixed point's current spot in 3D, which decides which crossing is nearest.
      var reference = FixedPointReference(name, plane);
      var crossings = Intersection.CurvePlane(curve, plane, tolerance);
      var nearest = double.PositiveInfinity;
      var hold = Point3d.Unset;
      // A null intersection result counts as no crossings.
      foreach (var crossing in crossings ?? Enumerable.Empty<IntersectionEvent>())
      {
        var point = crossing.PointA;
        if (crossing.IsOverlap)
        {
          // For an overlap, the curve is trimmed to the overlap's domain and the closest spot to
          // the reference is used. If trimming or the closest point fails, the overlap's start
          // point is kept.
          var portion = curve.Trim(crossing.OverlapA);
          if (portion is not null && portion.ClosestPoint(reference, out var parameter))
          {
            point = portion.PointAt(parameter);
          }
        }
        
        // Squared distances keep the same order without a square root: crossings 3 and 5 away
        // compare as 9 and 25. On a tie, the earlier crossing is kept.
        var distance = point.DistanceToSquared(reference);
        if (distance < nearest)
        {
          nearest = distance;
          hold = point;
        }
      }
      
      // hold stays unset only when there were no crossings.
      if (hold.IsValid) return ToPlane(hold, out location);
      access.AddWarning("Disjoint Curve", "Curves must cross the sketch plane in order to override fixed points.");
      return false;

      bool ToPlane(Point3d point, out Point2d at)
      {
        // The plane's u and v become the 2D sketch coordinates, so (4, 2, 7) on WorldXY gives (4,
        // 2).
        var found = plane.ClosestParameter(point, out var u, out var v);
        at = found ? new Point2d(u, v) : Point2d.Unset;
        return found;
      }
    }

    // Where the fixed point an input drives sits in the sketch now, or the
    // plane's origin when no point is driven by that name.
    private Point3d FixedPointReference(string name, Plane plane)
    {
      var sketch = _sketch;
      foreach (var point in sketch.Entities.OfType<Point>())
      {
        // The first point whose driving name matches in any casing is used, mapped into 3D on the
        // plane.
        if (string.Equals(SketchConventions.DrivingName(sketch, point.Id), name, StringComparison.OrdinalIgnoreCase)) return SketchGeometry.At(sketch, point, plane);
      }
      
      return plane.Origin;
    }

    private void ReportClashes(IDataAccess access)
    {
      SketchConventions.Inputs(_sketch, out _, out _, out _, out var clashed);
      foreach (var name in clashed)
      {
        access.AddError("Name conflict", $"'{name}' names things of different kinds, such as an angle and a distance, so it can't be an input.");
      }

      foreach (var output in SketchConventions.Outputs(_sketch).Where(output => output.Item2 is null))
      {
        access.AddError("Code conflict", $"'{output.Item1}' codes things of different kinds, such as curves and points, so it can't be an output.");
      }
    }

    private static void ReportSolution(IDataAccess access, SketchSolution solution)
    {
      foreach (var problem in solution.Problems) access.AddWarning("Expression Problem", problem);
      // A collapsed system is only a remark, and the solution is still written.
      if (solution.Collapsed is string description)
      {
        access.AddRemark("Reduced System", description);
      }

      // Non-convergence is an error, and a converged but inexact result is a remark. An exact
      // solution adds no message.
      if (!solution.Result.Converged)
      {
        access.AddError("Unsolvable System", "The constraints cannot all be met at once.");
      }
      else if (!solution.Result.Exact)
      {
        access.AddRemark("Approximate Solution", "The constraints cannot all be met exactly. The sketch settled on the nearest compromise.");
      }
    }

    private void WriteOutputs(IDataAccess access, Sketch solved, Plane plane)
    {
      // Edges are rebuilt from the solved sketch on every solve.
      WriteCurves(access, 0, "Edges", SketchGeometry.ToCurves(solved, EdgeCurves(solved), plane));
      for (var index = 1; index < Parameters.OutputCount; index++)
      {
        var parameter = Parameters.Output(index);
        // Each output's name is its code, and the parameter type decides which entities it reads.
        var code = parameter.Nomen.Name;
        switch (parameter)
        {
          case CurveParameter: WriteCurves(access, index, code, SketchGeometry.ToCurves(solved, SketchConventions.CurvesCoded(solved, code), plane)); break;
          case Point3Parameter: Write(access, index, code, SketchConventions.PointsCoded(solved, code).Select(point => SketchGeometry.At(solved, point, plane)).ToArray()); break;
          case NumberParameter: Write(access, index, code, SketchConventions.MeasuresCoded(solved, code).Select(measure => measure.Measure.Evaluate(solved)).ToArray()); break;
          // Angle measures evaluate to degrees, which Angle.FromDegrees converts.
          case AngleParameter: Write(access, index, code, SketchConventions.MeasuresCoded(solved, code).Select(measure => Angle.FromDegrees(measure.Measure.Evaluate(solved))).ToArray()); break;
        }
      }
    }

    // Every entity of the sketch except its points and its construction
    // geometry.
    private static IEnumerable<Entity> EdgeCurves(Sketch sketch)
    {
      // Used both by MaintainAccess on the current sketch and by WriteOutputs on the solved one.
      return sketch.Entities.Where(entity => entity is not Point && !SketchConventions.IsConstruction(sketch, entity));
    }

    private static void WriteCurves(IDataAccess access, int index, string code, object[] curves)
    {
      // An item output gets the curves joined, when they join into exactly
      // one curve.
      if (access.AccessOut(index) == Access.Item && curves.Length > 1)
      {
        access.GetTolerance(out double tolerance);
        // Values that don't convert to Rhino curves are dropped before joining. Four lines forming
        // a rectangle join into one closed curve and are set as the item.
        var joined = Rhino.Geometry.Curve.JoinCurves(curves.Select(new Func<object, Rhino.Geometry.Curve>(CurveBroker.ToRhinoCurve)).Where(curve => curve is not null).Cast<Rhino.Geometry.Curve>(), tolerance);
        if (joined is not null && joined.Length == 1)
        {
          access.SetItem(index, joined[0]);
          return;
        }
      }

      // When the curves don't join into exactly one curve, Write gives the first of them with a
      // warning.
      Write(access, index, code, curves);
    }

    // Any output other than an item output gets all values. An item output
    // gets the first value, with a warning when there are more.
    private static void Write<T>(IDataAccess access, int index, string code, T[] values)
    {
      if (access.AccessOut(index) != Access.Item)
      {
        // A twig output is set even when values is empty.
        access.SetTwig(index, values);
        return;
      }

      // An item output with no values is left unset.
      if (values.Length == 0) return;
      if (values.Length > 1) access.AddWarning("Split Output", $"'{code}' should give one value, but this solution gave {values.Length}. Only the first is output.");
      access.SetItem(index, values[0]);
    }

    // Resolves the input's name, in any casing, to its value.
    private static Resolve Input(string name, object value)
    {
      // The resolver ignores path and item. It gives the same value for its name in any casing and
      // returns false for every other name.
      return (string wanted, int path, int item, out object result) =>
      {
        result = value;
        return string.Equals(wanted, name, StringComparison.OrdinalIgnoreCase);
      };
    }
  }
}
