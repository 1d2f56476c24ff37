/*
 * Lets the user drag the wires on one parameter's outlet or inlet over to another parameter, with
 * a dashed preview while dragging. The canvas routes mouse and key events to RewireResponsive.
 * Dragging hit-tests the document for a candidate outlet (when the given parameter is a source) or
 * inlet (when it is a target), stores it in Found, and fires a sparkle when the candidate changes.
 * Releasing the primary button moves the wires and pressing the alternate button copies them; each
 * records one undo step, then autosaves, repaints and starts a new solution. The preview paint
 * handler is attached only while the responder has focus.
 */
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Sparkles;
using Grasshopper2.Undo;
using System;
using DrawingRectangle = Eto.Drawing.RectangleF;
using EtoRectangle = Eto.Drawing.Rectangle;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Canvas;

/// <summary>
/// Exposes the rewire responder to the canvas through IResponsive.
/// </summary>
sealed class RewireInteraction : IResponsive {
  public RewireInteraction(Canvas canvas, Document document, IParameter parameter, bool parameterIsSource) {
    Responder = new RewireResponsive(canvas, document, parameter, parameterIsSource);
  }

  public Responses Responder { get; }

  sealed class RewireResponsive : Responses {
    public override bool HadEffect => _hadEffect;
    /// <summary>
    /// Set on the first drag and never cleared, so HadEffect stays false until the mouse actually
    /// moves.
    /// </summary>
    bool _hadEffect;

    public RewireResponsive(Canvas canvas, Document document, IParameter parameter, bool parameterIsSource) : base(CoordinateSystem.Control) {
      Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
      Document = document ?? throw new ArgumentNullException(nameof(document));
      // Found starts as the given parameter itself, so until the first drag the preview anchors at
      // that parameter's own outlet or inlet.
      Found = parameter;
      Given = parameter ?? throw new ArgumentNullException(nameof(parameter));
      GivenIsSource = parameterIsSource;
      // The paint handler is added on focus and removed on lost focus, so the preview is drawn
      // only while this interaction is active and the canvas does not keep the handler afterwards.
      GotFocus += (_, _) => Canvas.AfterPaintObjects += PaintHandler;
      LostFocus += (_, _) => Canvas.AfterPaintObjects -= PaintHandler;
    }

    Canvas Canvas { get; }
    Document Document { get; }
    bool GivenIsSource { get; }
    IParameter Given { get; }
    IParameter? Found { get; set; }

    /// <summary>
    /// Uses the parameter's declared inlet when its attributes provide one, otherwise the middle of
    /// the left edge of its bounds; Outlet below does the same with the right edge.
    /// </summary>
    static global::Eto.Drawing.PointF Inlet(IParameter parameter) {
      var atts = parameter.Attributes;
      return atts is IParameterAttributes p ? p.Inlet : atts.Bounds.MiddleLeft;
    }
    static global::Eto.Drawing.PointF Outlet(IParameter parameter) {
      var atts = parameter.Attributes;
      return atts is IParameterAttributes p ? p.Outlet : atts.Bounds.MiddleRight;
    }

    public override Response MouseDrag(ResponseMouseArgs e) {
      _hadEffect = true;
      // The sparkle is tested against the previous Found before Found is replaced, so it fires
      // only when the candidate changes to a different non-null parameter.
      var found = FindConnectingParameter(e.ContentLocation);
      UpdateSparkleAnimation(found);
      if (ReferenceEquals(Found, found)) {
        return Response.Handled;
      }
      Found = found;
      return Response.Handled;
    }
    /// <summary>
    /// A hit whose id is already among the given parameter's outputs (or inputs, for a target)
    /// returns null, the same as no hit, so the preview falls back to the mouse position.
    /// </summary>
    IParameter? FindConnectingParameter(global::Eto.Drawing.PointF point) {
      if (GivenIsSource) {
        var found = Document.Objects.FindByOutlet(point);
        if (found is not null && Given.Outputs.IndexOf(found.InstanceId) >= 0) {
          return null;
        }
        return found;
      } else {
        var found = Document.Objects.FindByInlet(point);
        if (found is not null && Given.Inputs.IndexOf(found.InstanceId) >= 0) {
          return null;
        }
        return found;
      }
    }
    void UpdateSparkleAnimation(IParameter? found) {
      if (found is null) {
        return;
      }
      if (ReferenceEquals(found, Found)) {
        return;
      }
      if (GivenIsSource) {
        Canvas.AddSparkle(new BlastSparkle(BlastRadius.Small, Outlet(found), global::Eto.Drawing.Colors.Black));
      } else {
        Canvas.AddSparkle(new BlastSparkle(BlastRadius.Small, Inlet(found), global::Eto.Drawing.Colors.Black));
      }
    }
    public override Response MouseUp(ResponseMouseArgs e) {
      // Primary release moves the wires (old ones removed) and ends the interaction.
      if (e.Buttons == MouseButtons.Primary) {
        Perform(true);
        return Response.Release;
      }
      return Response.Ignored;
    }
    public override Response MouseDown(ResponseMouseArgs e) {
      // Alternate press adds copies of the wires without removing the old ones, and the
      // interaction stays active.
      if (e.Buttons == MouseButtons.Alternate) {
        Perform(false);
      }
      return Response.Handled;
    }
    public override Response KeyDown(KeyEventArgs e) {
      // Escape ends the interaction without changing any wires.
      if (e.Key == Keys.Escape) {
        return Response.Release;
      }
      if (e.Control || e.Shift) {
        return Response.Handled;
      }
      return Response.Ignored;
    }
    public override Response KeyUp(KeyEventArgs e) {
      return Response.Handled;
    }

    /// <summary>
    /// All wire edits go into one ActionList so they undo as a single step; if nothing changed, no
    /// undo record, autosave, repaint or solution happens.
    /// </summary>
    void Perform(bool removeExistingWires) {
      var undo = new ActionList();
      bool changed;
      if (GivenIsSource) {
        changed = PerformSource(removeExistingWires, undo);
      } else {
        changed = PerformTarget(removeExistingWires, undo);
      }
      if (!changed) {
        return;
      }
      var classification = removeExistingWires ? new VerbNoun("Rewire", "Wire") : new VerbNoun("Add", "Wire");
      Document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved);
      Document.Undo.Do(classification, undo);
      Canvas.InvalidateSafe();
      Document.Solution.Start(SolutionMode.Regular);
    }
    /// <summary>
    /// A single output is connected to a whole bunch of inputs.
    /// </summary>
    bool PerformSource(bool removeExistingWires, ActionList undo) {
      var given = Given;
      var found = Found;
      // Target ids are copied before any disconnection, so reconnection uses the wiring that
      // existed when the drag started. With Found null, a primary release only removes wires.
      var originalMemberIds = given.Outputs.ToArray();
      bool changed = false;
      if (removeExistingWires) {
        changed |= Connections.DisconnectAllOutputs(given, undo) > 0;
      }
      if (found is not null) {
        foreach (var originalMemberId in originalMemberIds) {
          var originalMember = Document.Objects.FindParameter(originalMemberId);
          if (originalMember is not null) {
            // Ids that no longer resolve to a parameter are skipped; changed is true if any single
            // disconnect or connect did something.
            changed |= Connections.Connect(found, originalMember, undo);
          }
        }
      }
      return changed;
    }
    /// <summary>
    /// A bunch of outputs are connected to a single input.
    /// </summary>
    bool PerformTarget(bool removeExistingWires, ActionList undo) {
      var given = Given;
      var found = Found;
      // Same as PerformSource with the roles swapped: the copied source ids are each wired into
      // the found parameter's inlet.
      var originalMemberIds = given.Inputs.ToArray();
      bool changed = false;
      if (removeExistingWires) {
        changed |= Connections.DisconnectAllInputs(given, undo) > 0;
      }
      if (found is not null) {
        foreach (var originalMemberId in originalMemberIds) {
          var originalMember = Document.Objects.FindParameter(originalMemberId);
          if (originalMember is not null) {
            changed |= Connections.Connect(originalMember, found, undo);

          }
        }
      }
      return changed;
    }
    /// <summary>
    /// Draw a preview of the rewire that is about to happen when Super-LMB is released.
    /// </summary>
    void PaintHandler(object? sender, CanvasPaintEventArgs e) {
      if (GivenIsSource) {
        DrawRewireFromSource(e);
      } else {
        DrawRewireFromTarget(e);
      }
    }
    void DrawRewireFromSource(CanvasPaintEventArgs e) {
      // Each current target of the given parameter gets a wire from the resolved start point,
      // which is Found's outlet or the mouse in content coordinates.
      ResolveWireEndPoint(out var source, out _);
      using (var pen = WirePen()) {
        foreach (var targetId in Given.Outputs.Forwards) {
          var target = Document.Objects.FindParameter(targetId);
          if (target is not null) {
            var wire = WireShape.Create(source, Inlet(target));
            wire.Draw(e.Graphics.Content, pen);
          }
        }
      }
    }
    void DrawRewireFromTarget(CanvasPaintEventArgs e) {
      // Each current source of the given parameter gets a wire ending at the resolved point, which
      // is Found's inlet or the mouse.
      ResolveWireEndPoint(out _, out var target);
      using (var pen = WirePen()) {
        foreach (var sourceId in Given.Inputs.Forwards) {
          var source = Document.Objects.FindParameter(sourceId);
          if (source is not null) {
            var wire = WireShape.Create(Outlet(source), target);
            wire.Draw(e.Graphics.Content, pen);
          }
        }
      }
    }
    /// <summary>
    /// When Found is null, the mouse position is mapped from screen to content coordinates. The
    /// unused output is set to the same point so both out parameters are always assigned.
    /// </summary>
    void ResolveWireEndPoint(out global::Eto.Drawing.PointF source, out global::Eto.Drawing.PointF target) {
      if (GivenIsSource) {
        if (Found is null) {
          source = Canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
        } else {
          source = Outlet(Found);
        }
        target = source;
      } else {
        if (Found is null) {
          target = Canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
        } else {
          target = Inlet(Found);
        }
        source = target;
      }
    }
    global::Eto.Drawing.Pen WirePen() {
      // Takes the normal item-wire colour from the skin. The thickness set on the next line
      // replaces the 1f passed to the constructor.
      var pen = new global::Eto.Drawing.Pen(Canvas.Skin.Wires[WireKind.Item].Normal, 1f);
      pen.Thickness = 4f;
      pen.DashStyle = new global::Eto.Drawing.DashStyle(0f, 3f, 2f, 1f, 2f);
      pen.LineCap = global::Eto.Drawing.PenLineCap.Round;
      return pen;
    }
  }
}
