/*
 * Runs the canvas gesture that drags a wire from one parameter and drops it on another parameter
 * or on a tentative socket. A WireInteraction hands the canvas a nested responder. While that
 * responder has focus, it tracks drags to find a drop candidate, paints a two-colour dashed
 * preview wire after the canvas objects, and on commit turns the current selection mode into
 * connect, disconnect or toggle undo actions. The mode comes from the canvas, and an option
 * modifier decides whether the source's name is carried to the target. GotFocus must run before
 * any painting, because it sets the colours and subscribes the paint handler that LostFocus
 * removes.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Collections;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Sparkles;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.UI.Canvas
{
  /// <summary>
  /// Wraps a WireResponsive so the canvas can drive the drag through Responder. The given parameter
  /// is the end the drag starts from, and parameterIsSource says whether that end is the wire's
  /// source.
  /// </summary>
  internal sealed class WireInteraction : IResponsive
  {
    public WireInteraction(Canvas canvas, Document document, IParameter parameter, bool parameterIsSource)
    {
      Responder = new WireResponsive(canvas, document, parameter, parameterIsSource);
    }

    public Responses Responder { get; }

    private sealed class WireResponsive : Responses
    {
      private readonly Canvas Canvas;
      private readonly Document Document;
      private readonly IParameter Given;

      /// <summary>
      /// When true, drops look for inlets and the preview starts at Given's outlet. When false,
      /// both are reversed.
      /// </summary>
      private readonly bool GivenIsSource;

      private bool _hadEffect;
      public override bool HadEffect => _hadEffect;
      private SelectionMode _mode;
      private bool _carryName;
      /// <summary>
      /// Zoom at or above which tentative sockets are shown and hit-tested. It is fixed at 1 here,
      /// apart from the separate 0.9 cut-off in MouseDrag.
      /// </summary>
      private float TentativeZoomThreshold { get; }
      /// <summary>
      /// The current drop candidate: A is a real parameter and B is a tentative grip. The default
      /// holds neither and means there is no candidate.
      /// </summary>
      private EitherOr<IParameter, TentativeGrip> Found { get; set; }
      private Color _normal;
      private Color _append;
      private Color _remove;
      private Color _carry0;
      private Color _carry1;
      /// <summary>
      /// Animated colours for the two interleaved dash sets. They stay null until the first
      /// UpdateMode call.
      /// </summary>
      private Animated<Color> _colour0;
      private Animated<Color> _colour1;

      public WireResponsive(Canvas canvas, Document document, IParameter parameter, bool isSource)
        : base(CoordinateSystem.Control)
      {
        Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
        Document = document ?? throw new ArgumentNullException(nameof(document));
        Given = parameter ?? throw new ArgumentNullException(nameof(parameter));
        GivenIsSource = isSource;
        TentativeZoomThreshold = 1.0f;

        // Set up the skin.

        GotFocus += (_, _) =>
          {
            // Skin colours are re-read on every focus gain, and they must be set before UpdateMode
            // picks its colour targets.
            _normal = Canvas.Skin.Wires[WireKind.Item].Normal;
            _append = Canvas.Skin.Wires[WireKind.Item].Selected;
            _remove = Canvas.Skin.Messaging.Error;
            _carry0 = OpenColor.Blue8;
            _carry1 = OpenColor.Blue4;

            UpdateMode();
            UpdateCursor();
            Canvas.AfterPaintObjects += PaintHandler;
          };
        LostFocus += (_, _) =>
          {
            // Clearing Nearest through its setter also hides any tentative sockets it had
            // revealed.
            Nearest = null;
            Canvas.AfterPaintObjects -= PaintHandler;
          };
      }

      private void UpdateMode()
      {
        var mode = Canvas.SelectionMode();
        var carryName = Keyboard.Modifiers.HasOption();
        // Returns early only once the colours exist, so the first call always builds them.
        if (_colour0 is not null && mode == _mode && carryName == _carryName)
        {
          // Nothing to really update.
          return;
        }

        _mode = mode;
        _carryName = carryName;
        UpdateCursor();

        (Color, Color) target = _mode switch
        {
          SelectionMode.Promote => (_normal, _normal),
          SelectionMode.Include => (_normal, _append),
          SelectionMode.Exclude => (_remove, _normal),
          SelectionMode.Inverse => (_remove, _append),
          _ => throw new ArgumentOutOfRangeException()
        };
        // Carry colours replace the mode's pair in every mode but Exclude. For example, Include
        // with carry shows blue instead of normal/append.
        if (_carryName && _mode != SelectionMode.Exclude)
        {
          target = (_carry0, _carry1);
        }

        // The first call creates animations that are already finished at the target, so there is
        // no fade. Later calls hand the new target to the existing animations with +=.
        if (_colour0 is null || _colour1 is null)
        {
          _colour0 = Animators.Finished(target.Item1, Duration.Normal, Motion.Linear);
          _colour1 = Animators.Finished(target.Item2, Duration.Normal, Motion.Linear);
        }
        else
        {
          _colour0 += target.Item1;
          _colour1 += target.Item2;
        }
      }

      private void UpdateCursor()
      {
      }

      private ComponentAttributes _nearest;

      /// <summary>
      /// The setter rejects Given's own component and hides the sockets of the previous component.
      /// On the new one, it shows inputs when Given is a source and outputs otherwise, but only at
      /// or above the zoom threshold.
      /// </summary>
      private ComponentAttributes Nearest
      {
        get => _nearest;
        set
        {
          if (value is not null && ReferenceEquals(value.Owner, Given.FoundingObject))
          {
            // Toggling a wire on its own component is forbidden and should not show sockets.
            value = null;
          }
          // Assigning the same object again returns before any socket flags are touched.
          if (ReferenceEquals(_nearest, value)) return;

          if (_nearest is not null)
          {
            _nearest.ShowTentativeInputs = false;
            _nearest.ShowTentativeOutputs = false;
          }
          _nearest = value;
          // Below the threshold the component is still stored but shows no sockets.
          // FindConnectingParameter applies the same zoom check, so hidden sockets are never hit.
          if (_nearest is not null && Canvas.Projection.Zoom >= TentativeZoomThreshold)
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

      public override Response MouseDrag(ResponseMouseArgs e)
      {
        // Any drag marks the interaction as effective, even if nothing is dropped.
        _hadEffect = true;
        UpdateMode();

        var point = e.ContentLocation;

        // Below 0.9 no component is tracked. Between 0.9 and 1 one is tracked, but its sockets
        // stay hidden.
        if (Canvas.Projection.Zoom < 0.9f) Nearest = null;
        else Nearest = FindNearestAttributes(point);

        var found = FindConnectingParameter(point);
        // Runs before Found is replaced, so the sparkle can compare the new candidate with the old
        // one.
        UpdateSparkleAnimation(found);

        // Both paths return Handled; the equality check only skips assigning an equal value.
        if (Equals(Found, found)) return Response.Handled;

        Found = found;
        return Response.Handled;
      }

      // The attributes of the component nearest the cursor, or null if there is none. Used to
      // reveal tentative sockets; only components which support variable parameters qualify.
      private ComponentAttributes FindNearestAttributes(PointF point)
      {
        const int maximumResults = 10;
        // The result order decides which qualifying component wins, since the loop returns the
        // first match.
        var components = Document.Objects.FindNear<Components.Component>(point, maximumResults, 50f);
        if (components.IsNullOrEmpty()) return null;

        // Return the first component which has component attributes and supports variable parameters.
        foreach (var component in components)
        {
          if (component.Attributes is ComponentAttributes attributes && component.SupportsVariableParameters)
            return attributes;
        }

        return null;
      }

      private EitherOr<IParameter, TentativeGrip> FindConnectingParameter(PointF point)
      {
        // Are we hovering over a tentative socket?
        if (Nearest is not null && Canvas.Projection.Zoom >= TentativeZoomThreshold)
        {
          // A source drag needs inputs on the nearby component; a target drag needs outputs.
          var choices = GivenIsSource ? Nearest.TentativeInputs : Nearest.TentativeOutputs;
          foreach (var choice in choices)
          {
            // Each socket accepts an 8 by 4 box around its point. For example, a socket at
            // (100,50) accepts x from 96 to 104 and y from 48 to 52. Sockets are tested before
            // real parameters, so they win where both overlap.
            var searchArea = RectangleF.FromCenter(choice.Point, new SizeF(8.0f, 4.0f));
            if (searchArea.Contains(point))
            {
              return new(choice);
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

        // We can't connect a parameter to itself.
        if (found is null || ReferenceEquals(found, Given)) return default;

        // Optional canvas veto. It always receives the pair in wire direction, whichever end was
        // dragged. A rejected candidate becomes default, giving no sparkle and no drop.
        var filter = Canvas.AllowedActions.MakeWireFilter;
        if (filter is not null)
        {
          var (source, target) = GivenIsSource ? (Given, found) : (found, Given);
          if (!filter((source, target)))
          {
            return default;
          }
        }

        return new(found);
      }

      private void UpdateSparkleAnimation(EitherOr<IParameter, TentativeGrip> found)
      {
        // A sparkle appears only when the candidate changes to a non-empty one. Moving within the
        // same target, or off all targets, adds none.
        if (found == Found) return;
        if (found.HasNeither) return;

        // Add the little sparkle speck wherever the wire gets connected.
        if (GivenIsSource)
        {
          Canvas.AddSparkle(new BlastSparkle(BlastRadius.Small,
            Inlet(found),
            Colors.Black));
        }
        else
        {
          Canvas.AddSparkle(new BlastSparkle(BlastRadius.Small,
            Outlet(found),
            Colors.Black));
        }
      }

      public override Response MouseUp(ResponseMouseArgs e)
      {
        // A primary release commits and ends the interaction. Other buttons are ignored, so the
        // drag continues.
        if (e.Buttons == MouseButtons.Primary)
        {
          Perform();
          return Response.Release;
        }

        return Response.Ignored;
      }

      public override Response MouseDown(ResponseMouseArgs e)
      {
        // An alternate press commits but returns Handled rather than Release, so the responder
        // stays active.
        if (e.Buttons == MouseButtons.Alternate)
        {
          Perform();
        }

        return Response.Handled;
      }

      public override Response KeyDown(KeyEventArgs e)
      {
        // Escape ends the interaction without calling Perform, so nothing is changed.
        if (e.Key == Keys.Escape)
        {
          return Response.Release;
        }

        // Modifier presses recompute the mode and repaint, so the wire colours and the name
        // balloon follow the keys during the drag.
        if (e.Control || e.Shift || e.Alt)
        {
          UpdateMode();
          Canvas.Invalidate();
          return Response.Handled;
        }

        return Response.Ignored;
      }

      public override Response KeyUp(KeyEventArgs e)
      {
        UpdateMode();
        Canvas.Invalidate();
        return Response.Handled;
      }

      // The name to give the connection result: the source parameter's user name if it has
      // one, otherwise its fallback name.
      private static string CarriedName(IParameter source)
      {
        // A null source, such as a grip or no candidate, yields no name and therefore no balloon.
        if (source is null) return null;
        var name = source.UserName;
        if (string.IsNullOrEmpty(name)) name = source.FallbackName;
        return name;
      }

      private void Perform()
      {
        var actions = new ActionList();
        VerbNoun command;

        var (given, found) = (Given, Found.A);
        if (Found.HasB)
        {
          // If we're including and a real parameter hasn't been created yet, we must do so.
          if ((_mode == default) || (_mode == SelectionMode.Include))
          {
            found = Found.B.CreateReal(actions);
          }
        }

        // With no real parameter to wire to, nothing is recorded or saved.
        if (found is null) return;

        // Orders the pair so Connections always receives the output end first, whichever end was
        // dragged.
        var (source, target) = GivenIsSource ? (given, found) : (found, given);
        var changed = false;
        var carryRename = false;
        AutoSaveReason autoSaveReason;

        switch (_mode)
        {
          case SelectionMode.Promote:
            // Promote replaces the target's wiring: it removes every input except the source, then
            // connects. The result counts as changed if anything was removed or connected.
            changed |= Connections.DisconnectAllInputsExcept(target, source.InstanceId, actions) > 0;
            changed |= Connections.Connect(source, target, actions);
            command = ("Create", "Wire");
            autoSaveReason = AutoSaveReason.WireAdded;
            carryRename = true;
            break;
          case SelectionMode.Include:
            changed |= Connections.Connect(source, target, actions);
            command = ("Add", "Wire");
            autoSaveReason = AutoSaveReason.WireAdded;
            carryRename = true;
            break;
          case SelectionMode.Exclude:
            changed |= Connections.Disconnect(source, target, actions);
            command = ("Remove", "Wire");
            autoSaveReason = AutoSaveReason.WireRemoved;
            break;
          case SelectionMode.Inverse:
            autoSaveReason = AutoSaveReason.WireAdded;
            // Inverse first tries to connect. If Connect returns false, it disconnects instead and
            // switches the autosave reason. It always counts as changed.
            if (Connections.Connect(source, target, actions))
            {
              // We connected, so the name may be carried.
              carryRename = true;
            }
            else
            {
              autoSaveReason = AutoSaveReason.WireRemoved;
              Connections.Disconnect(source, target, actions);
            }
            command = ("Toggle", "Wire");
            changed = true;
            break;
          default: throw new ArgumentOutOfRangeException();
        }

        // Carrying the name gives the target the source's name. Only when an actual connection
        // was made, and only changed names are recorded so that a no-op carry adds no undo step.
        if (carryRename && _carryName)
        {
          var name = CarriedName(source);
          // The comparison is ordinal, so a name that differs only by case, such as "Pt" versus
          // "pt", still counts as a change.
          if (!string.IsNullOrEmpty(name) && !string.Equals(target.UserName, name, StringComparison.Ordinal))
          {
            // The action is constructed before the assignment, while the target still holds its
            // old name.
            actions.Add(new RenameAction(target));
            target.UserName = name;
            target.Attributes?.InvalidateLayout();
            changed = true;
          }
        }

        // A drop that changed nothing leaves no undo step, autosave, redraw or solution run.
        if (changed)
        {
          Document.File.AutoSave(autoSaveReason);
          Document.Undo.Do(command, actions);
          Canvas.InvalidateSafe();
          Document.Solution.Start(SolutionMode.Regular);
        }
      }

      /// <summary>
      /// Where a wire enters the candidate: the grip's point, the parameter attributes' inlet, or
      /// the middle-left of its bounds. It throws when the pair is empty, so callers check HasAny
      /// first.
      /// </summary>
      internal static PointF Inlet(EitherOr<IParameter, TentativeGrip> pair)
      {
        if (pair.HasB)
        {
          return pair.B.Point;
        }
        else if (pair.HasA)
        {
          if (pair.A.Attributes is IParameterAttributes attributes)
          {
            return attributes.Inlet;
          }

          return pair.A.Attributes.Bounds.MiddleLeft;
        }

        throw new ArgumentException("The pair input must have either a parameter or a tentative grip set.");
      }

      /// <summary>
      /// Mirror of Inlet for the wire's start: the grip's point, the attributes' outlet, or the
      /// middle-right of the bounds.
      /// </summary>
      internal static PointF Outlet(EitherOr<IParameter, TentativeGrip> pair)
      {
        if (pair.HasB)
        {
          return pair.B.Point;
        }
        else if (pair.HasA)
        {
          if (pair.A.Attributes is IParameterAttributes attributes)
          {
            return attributes.Outlet;
          }

          return pair.A.Attributes.Bounds.MiddleRight;
        }

        throw new ArgumentException("The pair input must have either a parameter or a tentative grip set.");
      }

      private void PaintHandler(object sender, CanvasPaintEventArgs e)
      {
        ResolveWireEndPoint(out var sourceLocation, out var targetLocation);

        // A zero-length wire is skipped, for example when both ends resolve to the same point.
        if (sourceLocation.Equals(targetLocation)) return;
        var link = WireShape.Create(sourceLocation, targetLocation);

        // Value1 is the fallback when no control is available to animate; otherwise the control
        // supplies the colour to draw now.
        var colour0 = _colour0.Value1;
        var colour1 = _colour1.Value1;
        if (e.Graphics.AssociatedControl is not null)
        {
          colour0 = e.Graphics.AssociatedControl.Animate(_colour0);
          colour1 = e.Graphics.AssociatedControl.Animate(_colour1);
        }

        // Both pens use 3 on and 6 off, a period of 9, and the secondary starts offset by 4.5.
        // This places its dashes midway along the primary's 6-unit gaps, so the wire alternates
        // between the two colours.
        using (var pen = WirePenPrimary(colour0)) link.Draw(e.Graphics.Content, pen);
        using (var pen = WirePenSecondary(colour1)) link.Draw(e.Graphics.Content, pen);

        // While carrying a name the connection result adopts the source's name, so show it at the
        // receiving end. Omitted for exclusion, where the wire is removed and no name is gained.
        if (_carryName && _mode != SelectionMode.Exclude)
        {
          // A real name is known only for Given as source, or for a real Found parameter. Grips
          // give null.
          var source = GivenIsSource ? Given : Found.HasA ? Found.A : null;
          var name = CarriedName(source);
          if (!string.IsNullOrEmpty(name))
          {
            // The balloon is drawn at the receiving end: the target point when Given is the
            // source, the source point otherwise.
            DrawNameBalloon(e.Graphics.Content, GivenIsSource ? targetLocation : sourceLocation, name);
          }
        }
      }

      // Draws the source's name in a little filled balloon just above the wire's receiving end,
      // so it shows which name the connection result will carry. The anchor is where the wire
      // meets the receiving parameter, on the same path the wire itself follows.
      private void DrawNameBalloon(Graphics graphics, PointF anchor, string name)
      {
        var text = "\"" + name + "\"";
        var font = StandardFonts.Sans(FontSize.Small);
        var textSize = graphics.MeasureString(font, text);

        // Picks whichever carry colour differs more in luminance from the canvas background. The
        // text is then drawn in the background colour on top of it.
        var background = Canvas.Skin.Canvas.Background;
        var colour = _carry0;
        if (Math.Abs(_carry1.GetLuminance() - background.GetLuminance()) >
            Math.Abs(_carry0.GetLuminance() - background.GetLuminance())) colour = _carry1;

        // Balloon: a rounded rectangle centred above the anchor with a small pointed tail down
        // to the receiving parameter, so it reads unambiguously as attached to that parameter.
        var center = anchor.Move(0, -10f - 0.5f * textSize.Height);
        // The frame is the text size plus padding of 10 by 6. For example, 40 by 12 text gives a
        // 50 by 18 balloon whose centre sits 16 units above the anchor.
        var frame = RectangleF.FromCenter(center, textSize + new SizeF(10f, 6f));
        // The tail is a triangle 8 wide, running from the anchor up 8 units to meet the frame's
        // lower edge.
        var tail = new[] { anchor, anchor.Move(-4f, -8f), anchor.Move(4f, -8f) };

        graphics.FillPolygon(colour, tail);
        using (var rounded = frame.ToRoundedRectangle(4f))
          graphics.FillPath(colour, rounded);
        graphics.DrawCenteredText(frame.Center, font, background, text);
      }

      private void ResolveWireEndPoint(out PointF source, out PointF target)
      {
        if (GivenIsSource)
        {
          source = Outlet(new(Given));
          if (Found.HasAny) { target = Inlet(Found); return; }
          // With no candidate, the free end follows the mouse, mapped from screen to content
          // coordinates.
          target = Canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
        }
        else
        {
          target = Inlet(new(Given));
          if (Found.HasAny) { source = Outlet(Found); return; }
          source = Canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
        }
      }

      /// <summary>
      /// The primary dash set starts at offset 0, so the two pens interleave as described in
      /// PaintHandler.
      /// </summary>
      private static Pen WirePenPrimary(Color colour)
      {
        return new Pen(colour, 1.0f)
        {
          Thickness = 4.0f,
          DashStyle = new DashStyle(0.0f, [+3.0f, +6.0f]),
          LineCap = PenLineCap.Round,
        };
      }

      private static Pen WirePenSecondary(Color colour)
      {
        return new Pen(colour, 1.0f)
        {
          Thickness = 4.0f,
          DashStyle = new DashStyle(+4.5f, [+3.0f, +6.0f]),
          LineCap = PenLineCap.Round,
        };
      }
    }
  }
}
