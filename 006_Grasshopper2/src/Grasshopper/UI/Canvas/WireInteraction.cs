/*
 * Drives the drag of a new wire from one given parameter. Each mouse move looks for a target:
 * first a tentative grip on a nearby component that supports variable parameters, then a real
 * inlet or outlet that the canvas wire filter accepts. While dragging, it paints a two-colour
 * dashed wire from the given parameter to that target or to the mouse. Releasing the mouse
 * connects, disconnects or toggles the wire according to the current selection mode. OnBind
 * captures the skin colours and hooks the paint handler, and OnRelease clears any tentative grips
 * and unhooks it.
 */
using System;
using Eto.Drawing;
using Grasshopper.Collections;
using Grasshopper.Components;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;
using Grasshopper.Undo;
using PenLineCap = Eto.Drawing.PenLineCap;

namespace Grasshopper.UI.Canvas
{
  /// <summary>
  /// Implements a drag operation.
  /// </summary>
  internal sealed class WireInteraction : AbstractInteraction
  {
    /// <summary>
    /// Selection mode last read from the canvas; it picks both the wire colours and the action
    /// Perform takes.
    /// </summary>
    private SelectionMode _mode;

    /// <summary>
    /// Skin colours captured in OnBind; _colour0 switches between normal and remove, _colour1
    /// between normal and append.
    /// </summary>
    private Color _normal;
    private Color _append;
    private Color _remove;

    /// <summary>
    /// The two animated colours drawn as interleaved dashes; both stay null until the first
    /// UpdateMode call builds them.
    /// </summary>
    private Animated<Color> _colour0;
    private Animated<Color> _colour1;

    private ComponentAttributes _nearest;

    /// <summary>
    /// Creates a new instance of the <see cref="WireInteraction"/> class.
    /// </summary>
    public WireInteraction(Canvas canvas, Document document, IParameter parameter, bool parameterActsAsSource)
      : base(Nomen.Compose("Wiring", null, "Interaction", "Canvas", Rank.Important))
    {
      Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));

      Document = document ?? throw new ArgumentNullException(nameof(document));
      Found = default;

      // When GivenIsSource is true, the given parameter is the output end and targets are searched
      // among inlets; otherwise it is the input end and targets are outlets.
      Given = parameter ?? throw new ArgumentNullException(nameof(parameter));
      GivenIsSource = parameterActsAsSource;
    }

    protected override void OnBind()
    {
      // These colours must be set before UpdateMode, which builds its animations from them.
      _normal = Canvas.Skin.Wires[WireKind.Item].Normal;
      _append = Canvas.Skin.Wires[WireKind.Item].Selected;
      _remove = Canvas.Skin.Messaging.Error;

      UpdateMode();
      UpdateCursor();

      Canvas.AfterPaintObjects += PaintHandler;
    }
    protected override void OnRelease()
    {
      // Going through the property setter hides the tentative grips on the last highlighted
      // component.
      Nearest = null;

      Canvas.AfterPaintObjects -= PaintHandler;
    }

    public override bool IsInterruptable => false;

    private Canvas Canvas { get; }
    private Document Document { get; }
    private bool GivenIsSource { get; }
    private IParameter Given { get; }

    private EitherOr<IParameter, TentativeGrip> Found { get; set; }

    private void UpdateMode()
    {
      var current = Canvas.SelectionMode();
      // Returns early only once the animations exist and the mode is unchanged, so the first call
      // always builds them.
      if (_colour0 is not null && current == _mode)
      {
        return;
      }

      _mode = current;
      UpdateCursor();

      // The first build uses animations that are already finished, so the wire starts in its mode
      // colours without a fade. Later mode changes feed the new colours into the existing
      // animations through +=.
      if (_colour0 is null || _colour1 is null)
      {
        switch (_mode)
        {
          case SelectionMode.Promote:
            _colour0 = Animators.Finished(_normal, Duration.Normal, Motion.Linear);
            _colour1 = Animators.Finished(_normal, Duration.Normal, Motion.Linear);
            break;

          case SelectionMode.Include:
            _colour0 = Animators.Finished(_normal, Duration.Normal, Motion.Linear);
            _colour1 = Animators.Finished(_append, Duration.Normal, Motion.Linear);
            break;

          case SelectionMode.Exclude:
            _colour0 = Animators.Finished(_remove, Duration.Normal, Motion.Linear);
            _colour1 = Animators.Finished(_normal, Duration.Normal, Motion.Linear);
            break;

          case SelectionMode.Inverse:
            _colour0 = Animators.Finished(_remove, Duration.Normal, Motion.Linear);
            _colour1 = Animators.Finished(_append, Duration.Normal, Motion.Linear);
            break;

          default:
            throw new ArgumentOutOfRangeException();
        }
      }
      else
      {
        switch (_mode)
        {
          case SelectionMode.Promote:
            _colour0 += _normal;
            _colour1 += _normal;
            break;

          case SelectionMode.Include:
            _colour0 += _normal;
            _colour1 += _append;
            break;

          case SelectionMode.Exclude:
            _colour0 += _remove;
            _colour1 += _normal;
            break;

          case SelectionMode.Inverse:
            _colour0 += _remove;
            _colour1 += _append;
            break;

          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }
    private void UpdateCursor()
    {

    }

    /// <summary>
    /// Assigning the same component again does nothing. Changing it clears both tentative flags on
    /// the old component, then shows inputs on the new one when dragging from a source, or outputs
    /// otherwise.
    /// </summary>
    private ComponentAttributes Nearest
    {
      get => _nearest;
      set
      {

        // The component that owns the given parameter is never highlighted, so a wire cannot get a
        // grip on its own component.
        if (value != null && value.Owner == Given.FoundingObject)
          value = null;

        if (ReferenceEquals(_nearest, value))
          return;

        if (_nearest != null)
        {
          _nearest.ShowTentativeInputs = false;
          _nearest.ShowTentativeOutputs = false;
        }

        _nearest = value;

        if (_nearest != null)
        {
          if (GivenIsSource)
          {
            _nearest.ShowTentativeInputs = true;
          }
          else
          {
            _nearest.ShowTentativeOutputs = true;
          }
        }
      }
    }

    public override Response RespondToMouseMove(Eto.Forms.MouseEventArgs e)
    {
      // Mapping to content coordinates first matters because every hit test below works in content
      // space.
      e = e.MapToContent(Canvas);

      // Below 90 % zoom no component is highlighted, so no tentative grips are offered.
      if (Canvas.Projection.Zoom < 0.9f)
      {
        Nearest = null;
      }
      else
      {
        Nearest = FindNearestAttributes(e.Location);
      }

      var found = FindConnectingParameter(e.Location);

      // This runs before Found is replaced, so the sparkle logic can compare the new target with
      // the old one.
      UpdateSparkleAnimation(found);

      if (ReferenceEquals(Found, found))
      {
        return Response.Handled;
      }

      Found = found;

      return Response.Handled;
    }
    private ComponentAttributes FindNearestAttributes(PointF point)
    {
      // Returns the first found component that has ComponentAttributes and supports variable
      // parameters, or null when nothing qualifies or the search is empty.
      var found = Document.Objects.FindNear<Component>(point, 10, 50);

      if (found.IsNullOrEmpty())
        return null;

      for (int i = 0; i < found.Length; i++)
      {
        if (found[i].Attributes is ComponentAttributes at && found[i].SupportsVariableParameters)
          return at;
      }

      return null;
    }
    private EitherOr<IParameter, TentativeGrip> FindConnectingParameter(PointF point)
    {
      // Tentative grips within 5 units of the point win over real parameters.
      if (Nearest != null)
      {
        var candidates = GivenIsSource ? Nearest.TentativeInputs : Nearest.TentativeOutputs;

        foreach (var item in candidates)
        {
          if (point.Distance(item.Point) < 5)
          {
            return new EitherOr<IParameter, TentativeGrip>(item);
          }
        }
      }

      IParameter found;
      if (GivenIsSource)
      {
        found = Document.Objects.FindByInlet(point);
      }
      else
      {
        found = Document.Objects.FindByOutlet(point);
      }

      // Hovering over the given parameter itself, or over nothing, yields an empty result, so the
      // wire follows the mouse.
      if (found is null || ReferenceEquals(found, Given))
        return default;

      var contract = Canvas.AllowedActions.MakeWireFilter;

      if (contract != null)
      {
        // The filter always receives the pair as (output, input). When dragging from a source,
        // that is (Given, found); otherwise it is (found, Given).
        var returns = contract(new ValueTuple<IParameter, IParameter>(GivenIsSource ? Given : found, GivenIsSource ? found : Given));

        if (returns == false)
          return default;
      }

      return new EitherOr<IParameter, TentativeGrip>(found);
    }
    /// <summary>
    /// A sparkle appears only when the target changes to a non-empty one. It is placed at the inlet
    /// when dragging from a source and at the outlet otherwise.
    /// </summary>
    private void UpdateSparkleAnimation(EitherOr<IParameter, TentativeGrip> found)
    {
      if (found == Found)
        return;

      if (found.HasNeither)
        return;

      if (GivenIsSource)
      {
        Canvas.AddSparkle(new Sparkles.BlastSparkle(Sparkles.BlastRadius.Small, Inlet(found), Colors.Black));
      }
      else
      {
        Canvas.AddSparkle(new Sparkles.BlastSparkle(Sparkles.BlastRadius.Small, Outlet(found), Colors.Black));
      }
    }

    public override Response RespondToMouseUp(Eto.Forms.MouseEventArgs e)
    {
      if (e.Buttons == Eto.Forms.MouseButtons.Primary)
      {
        Perform();
        return Response.Release;
      }

      return base.RespondToMouseUp(e);
    }
    public override Response RespondToMouseDown(Eto.Forms.MouseEventArgs e)
    {
      // An alternate click performs the action but keeps the interaction alive, whereas a primary
      // release performs and then ends it.
      if (e.Buttons == Eto.Forms.MouseButtons.Alternate)
      {
        Perform();
      }

      return Response.Handled;
    }

    public override Response RespondToKeyDown(Eto.Forms.KeyEventArgs e)
    {
      if (e.Key == Eto.Forms.Keys.Escape)
      {
        // Escape ends the drag without calling Perform, so the document is left unchanged.
        return Response.Release;
      }

      // Pressing Ctrl or Shift can change the selection mode, so it is re-read and the wire
      // repainted.
      if (e.Control || e.Shift)
      {
        UpdateMode();
        Canvas.Invalidate();
        return Response.Handled;
      }

      return Response.Ignored;
    }
    public override Response RespondToKeyUp(Eto.Forms.KeyEventArgs e)
    {
      // Key up always re-reads the mode, because releasing a modifier can change it back.
      UpdateMode();
      Canvas.Invalidate();
      return Response.Handled;
    }

    private void Perform()
    {
      // Every change made below is collected into this list so it becomes a single undo record.
      ActionList history = new ActionList();

      VerbNoun verbNoun;
      AutoSaveReason reason;

      var consumer = Given;
      var source = Found.A;
      // A tentative grip becomes a real parameter only when a wire is being added. Otherwise
      // source comes from Found.A, and the method returns if that is null.
      if (Found.HasB && (_mode == SelectionMode.Promote || _mode == SelectionMode.Include))
        source = Found.B.CreateReal(history);

      if (source is null)
        return;

      // Orients the pair so that output always feeds input, whichever end the drag started from.
      var output = GivenIsSource ? consumer : source;
      var input = GivenIsSource ? source : consumer;

      bool perform = false;

      switch (_mode)
      {
        case SelectionMode.Promote:
          // Promote removes every other wire into the input, then connects; it performs if either
          // step reports a change.
          perform |= Connections.DisconnectAllInputsExcept(input, output.InstanceId, history) > 0;
          perform |= Connections.Connect(output, input, history);
          verbNoun = ("Create", "Wire");
          reason = AutoSaveReason.WireAdded;
          break;

        case SelectionMode.Include:
          perform |= Connections.Connect(output, input, history);
          verbNoun = ("Add", "Wire");
          reason = AutoSaveReason.WireAdded;
          break;

        case SelectionMode.Exclude:
          perform |= Connections.Disconnect(output, input, history);
          verbNoun = ("Remove", "Wire");
          reason = AutoSaveReason.WireRemoved;
          break;

        // Inverse first tries to connect and disconnects when Connect returns false. It always
        // performs, with the autosave reason matching the branch taken.
        case SelectionMode.Inverse:
          reason = AutoSaveReason.WireAdded;
          if (!Connections.Connect(output, input, history))
          {
            reason = AutoSaveReason.WireRemoved;
            Connections.Disconnect(output, input, history);
          }

          verbNoun = ("Toggle", "Wire");
          perform = true;
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }

      // The steps run in this order: autosave, then record the undo step, then repaint, then
      // restart the solution.
      if (perform)
      {
        Document.File.AutoSave(reason);

        Document.Undo.Do(verbNoun, history);

        Canvas.InvalidateSafe();

        Document.Solution.Start();
      }
    }

    /// <summary>
    /// Returns the grip point for a tentative grip. For a parameter it returns its attribute inlet,
    /// falling back to the middle-left of its bounds when the attributes are not
    /// IParameterAttributes. An empty pair throws.
    /// </summary>
    internal static PointF Inlet(EitherOr<IParameter, TentativeGrip> pair)
    {
      if (pair.HasB) { return pair.B.Point; }
      if (pair.HasA) { return (pair.A.Attributes as IParameterAttributes)?.Inlet ?? pair.A.Attributes.Bounds.MiddleLeft; }
      throw new ArgumentException("The pair input must have either a parameter or a tentative grip set.");
    }
    /// <summary>
    /// Same as Inlet, but uses the outlet and falls back to the middle-right of the bounds.
    /// </summary>
    internal static PointF Outlet(EitherOr<IParameter, TentativeGrip> pair)
    {
      if (pair.HasB) { return pair.B.Point; }
      if (pair.HasA) { return (pair.A.Attributes as IParameterAttributes)?.Outlet ?? pair.A.Attributes.Bounds.MiddleRight; }
      throw new ArgumentException("The pair input must have either a parameter or a tentative grip set.");
    }

    private void PaintHandler(object sender, CanvasPaintEventArgs e)
    {
      ResolveWireEndPoint(out PointF source, out PointF target);
      // Coinciding end points draw nothing.
      if (source.Equals(target))
        return;

      var shape = WireShape.Create(source, target);

      var primaryColour = _colour0.Value1;
      var secondaryColour = _colour1.Value1;

      // Without an associated control, the colours are the animations' Value1; with one, the
      // control animates them.
      if (e.Graphics.AssociatedControl != null)
      {
        primaryColour = e.Graphics.AssociatedControl.Animate(_colour0);
        secondaryColour = e.Graphics.AssociatedControl.Animate(_colour1);
      }

      // Both pens use a 3-on, 6-off dash pattern with a 9-unit period. The secondary offset of 4.5
      // is half that period, so its dashes fill the gaps left by the primary ones.
      using (var primaryPen = WirePenPrimary(primaryColour))
      {
        shape.Draw(e.Graphics.Content, primaryPen);
      }

      using (var secondaryPen = WirePenSecondary(secondaryColour))
      {
        shape.Draw(e.Graphics.Content, secondaryPen);
      }
    }
    /// <summary>
    /// The given parameter fixes one end. The other end goes to Found, or to the current mouse
    /// position mapped from screen to content coordinates when nothing is found.
    /// </summary>
    private void ResolveWireEndPoint(out PointF source, out PointF target)
    {
      if (GivenIsSource)
      {
        source = Outlet(new EitherOr<IParameter, TentativeGrip>(Given));
        if (Found.HasAny)
        {
          target = Inlet(Found);
        }
        else
          target = Canvas.Map(Eto.Forms.Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
      }
      else
      {
        target = Inlet(new EitherOr<IParameter, TentativeGrip>(Given));
        if (Found.HasAny)
        {
          source = Outlet(Found);
        }
        else
          source = Canvas.Map(Eto.Forms.Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
      }
    }

    /// <summary>
    /// The pen is returned undisposed; PaintHandler disposes it through a using block.
    /// </summary>
    private static Pen WirePenPrimary(Color colour)
    {
      Pen
        front = new Pen(colour, 1.0f);

      front.Thickness = 4.0f;
      front.DashStyle = new DashStyle(0, 3, 6);
      front.LineCap = PenLineCap.Round;

      return front;
    }
    private static Pen WirePenSecondary(Color colour)
    {
      Pen
        back = new Pen(colour, 1.0f);

      back.Thickness = 4.0f;
      back.DashStyle = new DashStyle(4.5f, 3, 6);
      back.LineCap = PenLineCap.Round;

      return back;
    }
  }
}
