/*
 * Edits a sigmoid through four point grips: low and high asymptote grips that share one x, a
 * centre grip that moves horizontally at the mid level, and a tangent grip whose offset from the
 * centre gives the slope at the inflection. After each change the handler restores these
 * constraints and carries the tangent along with the centre's height. CreateFromArguments reads
 * the asymptote heights, the centre's x and the tangent's rise over run, and rebuilds the function
 * through FromSlope. The kind is held in a field that the menu sets and that is stored separately.
 */
using System;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// UI for a <see cref="SigmoidFunction"/>: the two asymptotes (sharing a horizontal grip), the
/// inflection point and the slope at it.<br/>
/// The slope is read from the centre→tangent line, whose grip is kept to the right of the centre.
/// </summary>
[IoId("00000000-51a0-4b10-9c31-0a1b2c3d5e02")]
internal sealed class SigmoidFunctionUi : FunctionUi<SigmoidFunction>
{
    private static readonly Nomen LowNomen = new("Low", "Lower asymptote. Shares its $x$ with the upper limit; drag vertically to set the level.");
    private static readonly Nomen HighNomen = new("High", "Upper asymptote. Shares its $x$ with the lower limit; drag vertically to set the level.");
    private static readonly Nomen CentreNomen = new("Centre", "Inflection point. Moves horizontally; its level stays halfway between the two limits.");
    private static readonly Nomen TangentNomen = new("Tangent", "Slope at the inflection. The centre→tangent line is the inflection tangent; drag it up/down to steepen or flip.");

    private const int LowIndex = 0;
    private const int HighIndex = 1;
    private const int CentreIndex = 2;
    private const int TangentIndex = 3;
    /// <summary>
    /// Smallest horizontal gap between centre and tangent; it keeps the slope's divisor positive,
    /// so a tangent dragged onto or behind the centre still gives a finite slope.
    /// </summary>
    private const double MinDx = 1e-4;

    private SigmoidKind _kind;

    /// <inheritdoc cref="SigmoidFunctionUi(SigmoidFunction)"/>
    public SigmoidFunctionUi(SigmoidFunction function)
      : base(function, AbstractIcon.FromName("SigmoidFunction"))
    {
        _kind = function.Kind;

        var mid = function.MidLevel;
        // The tangent grip lies on the inflection tangent. For the default sigmoid (centre 0,
        // limits 0 and 1, scale 0.5, logistic) the slope is 1 · 0.25 / 0.5 = 0.5 and dx = max(1,
        // 0.5) = 1, so the tangent starts at (1, 1) and the asymptote grips at x = −1.5.
        var slopeAtCentre = function.SlopeAtCentre;
        // Start the tangent grip a couple of widths in front of the inflection point.
        var dx = Math.Max(2.0 * Math.Abs(function.Scale), 0.5);
        var xLeft = function.Centre - Math.Max(3.0 * Math.Abs(function.Scale), 1.0);

        // Both asymptote grips share xLeft; only their heights feed the function.
        Arguments.AddVector(LowIndex, int.MinValue, LowNomen, new Point2d(xLeft, function.Low), GripShape.OpenDisc, GripFlourish.HorizontalAxis);
        Arguments.AddVector(HighIndex, int.MinValue, HighNomen, new Point2d(xLeft, function.High), GripShape.OpenDisc, GripFlourish.HorizontalAxis);
        Arguments.AddVector(CentreIndex, int.MinValue, CentreNomen,
          new Point2d(function.Centre, mid), GripShape.SolidDiamond, GripFlourish.HorizontalAxis).Motion = GripMotion.Horizontal;
        Arguments.AddVector(TangentIndex, 2, TangentNomen, new Point2d(function.Centre + dx, mid + slopeAtCentre * dx),
          GripShape.SolidArrow, GripFlourish.LineFromParent);

        Arguments.ArgumentsChanged += ArgumentsChangedHandler;
    }

    /// <summary>Deserialization constructor.</summary>
    public SigmoidFunctionUi(IReader reader) : base(reader)
    {
        // Reads the kind from its own key and restores horizontal-only motion on the centre grip.
        _kind = (SigmoidKind)reader.Integer32("SigmoidKind");
        if (Arguments.FindVector(CentreIndex) is { } vector)
            vector.Motion = GripMotion.Horizontal;
        Arguments.ArgumentsChanged += ArgumentsChangedHandler;
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
        base.Store(writer);
        writer.Integer32("SigmoidKind", (int)_kind);
    }

    /// <summary>Keep the asymptotes on a shared horizontal $x$, put the centre grip at
    /// their midpoint and move the tangent with it, and keep the tangent ahead of the centre.</summary>
    private void ArgumentsChangedHandler(object? sender, ArgumentEventArgs e)
    {
        if (Arguments.FindVector(LowIndex) is not { } low
          || Arguments.FindVector(HighIndex) is not { } high
          || Arguments.FindVector(CentreIndex) is not { } centre
          || Arguments.FindVector(TangentIndex) is not { } tangent)
            return;

        // Events stay suspended across all four write-backs so these corrections are not reported
        // as further changes.
        Arguments.SuspendEvents = true;

        var l = low.Location;
        var h = high.Location;
        var c = centre.Location;
        var t = tangent.Location;

        // The moved asymptote's x is copied to the other, and the low one wins if both changed.
        // The centre is reset to the new mid level and the tangent is shifted by the same amount,
        // which keeps the slope. Lowering low from 0 to −1 with high at 1 drops the mid level from
        // 0.5 to 0 and moves a tangent at (1, 1) to (1, 0.5).
        if (e.Arguments.Contains(LowIndex) || e.Arguments.Contains(HighIndex))
        {
            if (e.Arguments.Contains(LowIndex)) h.X = l.X;
            else l.X = h.X;

            var mid = 0.5 * (l.Y + h.Y);
            var dy = mid - c.Y;
            c.Y = mid;
            t.Y += dy;
        }

        // This runs on every change: dragging the centre past the tangent pushes the tangent along
        // to just right of it, so the centre→tangent run stays positive.
        t.X = Math.Max(t.X, c.X + MinDx);

        // All four grips are written back, whether changed or not.
        low.TryAssignValue(l);
        high.TryAssignValue(h);
        centre.TryAssignValue(c);
        tangent.TryAssignValue(t);

        Arguments.SuspendEvents = false;
    }

    /// <inheritdoc/>
    protected override SigmoidFunction CreateFromArguments()
    {
        var low = Arguments.FindVector(LowIndex).Location.Y;
        var high = Arguments.FindVector(HighIndex).Location.Y;
        var centre = Arguments.FindVector(CentreIndex).Location.X;
        var tangent = Arguments.FindVector(TangentIndex).Location;
        // The slope is measured from the asymptotes' mid level, not from the centre grip's height.
        // With low 0, high 1, centre 0 and tangent (1, 1) the slope is 0.5 and FromSlope gives
        // scale 1 · 0.25 / 0.5 = 0.5; a tangent below the mid level gives a negative slope.
        var mid = 0.5 * (low + high);
        var dx = Math.Max(tangent.X - centre, MinDx);
        var slope = (tangent.Y - mid) / dx;
        return SigmoidFunction.FromSlope(centre, low, high, slope, _kind);
    }

    /// <inheritdoc/>
    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
    {
        base.PopulateMenu(menu, coordinate, parameter);
        menu.AddSeparator();
        // Each kind gets one check item, checked when it is current, and passes its kind as the
        // command parameter.
        menu.AddItem(Cmd.CreateCheck("Erf(x)", "The cumulative density function of the normal distribution. Very quickly approaches the limits.",
          _kind == SigmoidKind.ErrorFunction, SetKindHandler, SigmoidKind.ErrorFunction));
        menu.AddItem(Cmd.CreateCheck("Logistic", "The logistic map, or hyperbolic tangent. Quickly approaches the limits.",
          _kind == SigmoidKind.Logistic, SetKindHandler, SigmoidKind.Logistic));
        menu.AddItem(Cmd.CreateCheck("Atan(x)", "The arc-tangent function. Slowly approaches the limits.",
          _kind == SigmoidKind.Arctangent, SetKindHandler, SigmoidKind.Arctangent));
        menu.AddItem(Cmd.CreateCheck("Algebraic", "Algebraic function which very slowly approaches the limits.",
          _kind == SigmoidKind.Algebraic, SetKindHandler, SigmoidKind.Algebraic));
    }

    private void SetKindHandler(object? sender, EventArgs e)
    {
        // Only the kind changes. Because FromSlope rebuilds from the tangent's slope, a new kind
        // keeps the slope at the centre and changes the scale instead: slope 0.5 over a rise of 1
        // gives scale 0.5 for the logistic kind but 2/π ≈ 0.64 for the arc-tangent kind.
        if (sender is Command { CommandParameter: SigmoidKind kind })
        {
            _kind = kind;
            OnFunctionChanged();
        }
    }
}
