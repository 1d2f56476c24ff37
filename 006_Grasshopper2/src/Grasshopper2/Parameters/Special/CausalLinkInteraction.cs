/*
 * Runs the mouse interaction that drags a tentative wire out of a timer object and, on release
 * over an active object, adds that object as a timer target. The nested responder tracks the
 * cursor in content coordinates during drags. It takes as candidate the object whose bounds
 * contain the cursor, and it paints the wire after the canvas objects. Gaining focus subscribes
 * the paint handler, and losing focus unsubscribes it and clears the candidate, so the wire is
 * drawn only while the interaction is active.
 */
#region Using directives

using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;

#endregion

namespace Grasshopper2.Parameters.Special;

internal sealed class CausalLinkInteraction : IResponsive
  {
    public CausalLinkInteraction(Canvas canvas, TimerObject timer)
      {
        this.Responder = new LinkResponder(canvas, timer);
      }

    public Responses Responder { get; }

    private sealed class LinkResponder : Responses
      {
        private readonly Canvas _canvas;
        private readonly TimerObject _timer;
        /// <summary>
        /// The object currently under the cursor, or null when there is none. UpdateCandidate sets
        /// it, and Escape and focus loss clear it.
        /// </summary>
        private ActiveObject? _candidate;

        // Ending position.
        private PointF _cursor;
        /// <summary>
        /// Becomes true on the first drag and is reported through HadEffect.
        /// </summary>
        private bool _hadEffect;

        public LinkResponder(Canvas canvas, TimerObject timer) : base(CoordinateSystem.Content)
          {
            _canvas = canvas;
            _timer = timer;

            // Seeded from the current mouse position, so the wire has an end point before any drag
            // event arrives.
            _cursor = canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);

            this.GotFocus += (_, __) =>
              {
                // Start displaying the wire.
                _canvas.AfterPaintObjects += PaintHandler;
              };

            this.LostFocus += (_, __) =>
              {
                _canvas.AfterPaintObjects -= PaintHandler;
                _candidate = null;
              };
          }

        public override bool HadEffect => _hadEffect;

        public override Response MouseDrag(ResponseMouseArgs e)
          {
            _hadEffect = true;

            _cursor = e.ContentLocation;
            this.UpdateCandidate(_cursor);

            return Response.Handled;
          }

        public override Response MouseUp(ResponseMouseArgs e)
          {
            if (e.Buttons == MouseButtons.Primary)
              {
                // Undo is recorded before the target is added, and the canvas is repainted to show
                // the change. A primary release ends the interaction whether or not a candidate
                // exists.
                if (_candidate != null)
                  {
                    _timer.AddTargetUndoRecord("Add");
                    _timer.AddTarget(_candidate.InstanceId);
                    _canvas.Invalidate();
                  }

                return Response.Release;
              }

            return Response.Ignored;
          }

        public override Response KeyDown(KeyEventArgs e)
          {
            // Clearing the candidate before releasing means no target is added.
            if (e.Key == Keys.Escape)
              {
                _candidate = null;
                return Response.Release;
              }

            return Response.Ignored;
          }

        /// <summary>
        /// Looks up active objects near the point and keeps the first whose bounds actually contain
        /// it; being near is not enough. With no document, or no nearby objects, the candidate
        /// becomes null.
        /// </summary>
        private void UpdateCandidate(PointF contentPoint)
          {
            Document? document = _timer.Document;
            if (document == null)
              {
                _candidate = null;
                return;
              }

            var candidates = document.Objects.FindNear<ActiveObject>(contentPoint, 8, 1.0F);
            if (candidates.IsNullOrEmpty())
              {
                _candidate = null;
                return;
              }

            for (int i = 0; i < candidates.Length; i++)
              {
                var candidate = candidates[i];
                if (candidate.Attributes.Bounds.Contains(contentPoint))
                  {
                    _candidate = candidate;
                    return;
                  }
              }

            _candidate = null;
          }


        /// <summary>
        /// The wire starts at the timer's middle-right point. Without a candidate, it is an arc
        /// leaving horizontally towards the cursor, or a straight line when no such arc can be
        /// built. With a candidate, it is a causal wire to that object's bounds. The path and pen
        /// are disposed after each paint.
        /// </summary>
        private void PaintHandler(object? sender, CanvasPaintEventArgs e)
          {
            var start = _timer.Attributes.Bounds.MiddleRight;

            // Draw line from start to end.
            WireSkin tentative = _canvas.Skin.Wires[WireKind.Tentative];
            var pen = new Pen(tentative.Normal, 1.0F);
            (tentative.Inner ?? tentative.Outer).AssignToPen(pen);

            GraphicsPath path;
            if (this._candidate == null)
              {
                path = new GraphicsPath();
                var arc = ArcF.CreateTangent(start, _cursor, new SizeF(1.0F, 0.0F));
                if (arc.IsUnset)
                  path.AddLine(start, _cursor);
                else
                  path.AddArc(arc);
              }
            else
              {
                var candidate = new CausalWire(start, this._candidate.Attributes.Bounds);
                path = candidate.CreateGraphicsPath();
              }

            e.Graphics.Content.DrawPath(pen, path);
            path.Dispose();
            pen.Dispose();
          }
      }
  }
