/*
 * Runs a canvas drag that moves the wires of one parameter onto another parameter picked under the
 * mouse. Mouse moves update Found. The paint handler, bound in OnBind, draws dashed previews from
 * Found (or from the cursor) to the current partners of Given. A primary button release or a
 * secondary button press calls Perform, which reconnects through Connections, autosaves, repaints
 * and starts a new solution. GivenIsSource picks the side: outputs when true, inputs when false.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Sparkles;

namespace Grasshopper.UI.Canvas;

internal sealed class RewireInteraction : AbstractInteraction
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RewireInteraction"/> class.
    /// </summary>
    /// <param name="canvas">The parent canvas.</param>
    /// <param name="document">The document to which the <paramref name="parameter"/> belongs.</param>
    /// <param name="parameter">The starting parameter around which to rewire.</param>
    /// <param name="parameterActsAsSource">If true, <paramref name="parameter"/> acts as an output.</param>
    public RewireInteraction(Canvas canvas, Document document, IParameter parameter, bool parameterActsAsSource)
        : base(Nomen.Compose("Wiring", null, "Interaction", "Canvas", Rank.Important))
    {
        Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
        Document = document ?? throw new ArgumentNullException(nameof(document));
        // Found starts as Given. Releasing without hovering anything else puts back the same
        // wires, and the first hover over Given itself raises no sparkle.
        Found = parameter;
        Given = parameter ?? throw new ArgumentNullException(nameof(parameter));
        GivenIsSource = parameterActsAsSource;
    }

    protected override void OnBind()
    {
        Canvas.AfterPaintObjects += PaintHandler;
    }

    protected override void OnRelease()
    {
        Canvas.AfterPaintObjects -= PaintHandler;
    }

    public override bool IsInterruptable => false;

    private Canvas Canvas { get; }
    private Document Document { get; }
    private bool GivenIsSource { get; }
    private IParameter Given { get; }
    private IParameter? Found { get; set; }

    /// <summary>
    /// Uses the middle of the left bounds edge when the attributes don't implement
    /// IParameterAttributes. Outlet below does the same on the right edge.
    /// </summary>
    private static PointF Inlet(IParameter parameter)
    {
        var attributes = parameter.Attributes;
        return attributes is IParameterAttributes invisible ? invisible.Inlet : attributes.Bounds.MiddleLeft;
    }

    private static PointF Outlet(IParameter parameter)
    {
        var attributes = parameter.Attributes;
        return attributes is IParameterAttributes invisible ? invisible.Outlet : attributes.Bounds.MiddleRight;
    }

    public override Response RespondToMouseMove(MouseEventArgs e)
    {
        // Mouse coordinates are mapped into canvas content space, the same space the paint handler
        // maps the cursor into.
        e = e.MapToContent(Canvas);
        var parameter = FindConnectingParameter(e.Location);
        // The sparkle runs before Found is updated, because UpdateSparkleAnimation compares the
        // new hit with the previous Found so it fires only on a change.
        UpdateSparkleAnimation(parameter);

        if (ReferenceEquals(Found, parameter))
            return Response.Handled;

        Found = parameter;
        return Response.Handled;
    }

    /// <summary>
    /// When Given is a source, the candidates are outputs under the point. A parameter already
    /// listed in Given.Outputs gives null, the same as empty space. The input side mirrors this.
    /// </summary>
    private IParameter? FindConnectingParameter(PointF point)
    {
        if (GivenIsSource)
        {
            var target = Document.Objects.FindByOutlet(point);
            if (target is not null && Given.Outputs.IndexOf(target.InstanceId) >= 0)
                return null;
            return target;
        }
        else
        {
            var source = Document.Objects.FindByInlet(point);
            if (source is not null && Given.Inputs.IndexOf(source.InstanceId) >= 0)
                return null;
            return source;
        }
    }

    private void UpdateSparkleAnimation(IParameter? found)
    {
        if (found is null)
            return;

        if (ReferenceEquals(found, Found))
            return;

        // The burst sits on the connector that will take the wires: the outlet of a new source, or
        // the inlet of a new target.
        if (GivenIsSource)
            Canvas.AddSparkle(new BlastSparkle(BlastRadius.Small, Outlet(found), Colors.Black));
        else
            Canvas.AddSparkle(new BlastSparkle(BlastRadius.Small, Inlet(found), Colors.Black));
    }

    public override Response RespondToMouseUp(MouseEventArgs e)
    {
        // A primary release replaces the wires and ends the interaction. If Found is null at that
        // moment, the existing wires are still disconnected, so Given loses every wire on that
        // side.
        if (e.Buttons == MouseButtons.Primary)
        {
            Perform(true);
            return Response.Release;
        }

        return base.RespondToMouseUp(e);
    }

    public override Response RespondToMouseDown(MouseEventArgs e)
    {
        // A secondary press copies the wires onto Found without removing those of Given, and the
        // interaction stays active for further presses.
        if (e.Buttons == MouseButtons.Alternate)
            Perform(false);

        return Response.Handled;
    }

    public override Response RespondToKeyDown(KeyEventArgs e)
    {
        // Escape releases the interaction without calling Perform, so nothing is rewired or saved.
        if (e.Key == Keys.Escape)
            return Response.Release;

        // Control and Shift presses are consumed; other keys are reported as ignored.
        if (e.Control || e.Shift)
            return Response.Handled;

        return Response.Ignored;
    }

    public override Response RespondToKeyUp(KeyEventArgs e)
    {
        return Response.Handled;
    }

    private void Perform(bool removeExistingWires)
    {
        if (GivenIsSource)
            PerformSource(removeExistingWires);
        else
            PerformTarget(removeExistingWires);

        // Both flags are passed because Perform may add wires, remove them, or both.
        Document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved);

        Canvas.InvalidateSafe();
        Document.Solution.Start();
    }

    private void PerformSource(bool removeExistingWires)
    {
        var source = Given;
        var target = Found;
        // The output ids are copied first because they are read after DisconnectAllOutputs has
        // changed the outputs of Given.
        var forwards = source.Outputs.ToArray();

        if (removeExistingWires)
            Connections.DisconnectAllOutputs(source);

        if (target is null)
            return;

        // Ids that no longer resolve to a parameter are skipped. Example: Given feeds A and B and
        // Found is C; after a primary release C feeds A and B, and Given feeds nothing.
        foreach (var id in forwards)
        {
            var parameter = Document.Objects.FindParameter(id);
            if (parameter is not null)
                Connections.Connect(target, parameter);
        }
    }

    /// <summary>
    /// Mirrors PerformSource: the upstream sources of Given are copied, optionally cut, then
    /// connected into Found.
    /// </summary>
    private void PerformTarget(bool removeExistingWires)
    {
        var source = Found;
        var target = Given;
        var backwards = target.Inputs.ToArray();

        if (removeExistingWires)
            Connections.DisconnectAllInputs(target);

        if (source is null)
            return;

        foreach (var id in backwards)
        {
            var parameter = Document.Objects.FindParameter(id);
            if (parameter is not null)
                Connections.Connect(parameter, source);
        }
    }

    private void PaintHandler(object? sender, CanvasPaintEventArgs e)
    {
        if (GivenIsSource)
            DrawRewireFromSource(e);
        else
            DrawRewireFromTarget(e);
    }

    /// <summary>
    /// Draws a preview wire from the resolved endpoint to the inlet of each parameter that Given
    /// currently feeds.
    /// </summary>
    private void DrawRewireFromSource(CanvasPaintEventArgs e)
    {
        ResolveWireEndPoint(out var source, out _);
        using var pen = WirePen();

        foreach (var id in Given.Outputs.Forwards)
        {
            var parameter = Document.Objects.FindParameter(id);
            if (parameter is null)
                continue;

            var shape = WireShape.Create(source, Inlet(parameter));
            shape.Draw(e.Graphics.Content, pen);
        }
    }

    private void DrawRewireFromTarget(CanvasPaintEventArgs e)
    {
        ResolveWireEndPoint(out _, out var target);
        using var pen = WirePen();

        foreach (var id in Given.Inputs.Forwards)
        {
            var parameter = Document.Objects.FindParameter(id);
            if (parameter is null)
                continue;

            var shape = WireShape.Create(Outlet(parameter), target);
            shape.Draw(e.Graphics.Content, pen);
        }
    }

    /// <summary>
    /// Both out parameters get the same point because every out must be assigned; each caller
    /// discards the one it doesn't use. The point is the connector of Found, or the cursor mapped
    /// from screen to content space when nothing valid is hovered.
    /// </summary>
    private void ResolveWireEndPoint(out PointF source, out PointF target)
    {
        if (GivenIsSource)
            target = source = Found is null
                ? Canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content)
                : Outlet(Found);

        else
            source = target = Found is null
                ? Canvas.Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content)
                : Inlet(Found);
    }

    /// <summary>
    /// The Thickness of 4 replaces the width of 1 given to the constructor. The dash array
    /// alternates stroke and gap lengths, drawn with round caps.
    /// </summary>
    private Pen WirePen()
    {
        return new Pen(Canvas.Skin.Wires[Skinning.WireKind.Item].Normal, 1.0f)
        {
            Thickness = 4.0f,
            DashStyle = new DashStyle(0, new[] { 3.0f, 2.0f, 1.0f, 2.0f }),
            LineCap = PenLineCap.Round
        };
    }
}
