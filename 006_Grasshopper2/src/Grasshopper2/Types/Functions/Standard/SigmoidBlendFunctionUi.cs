/*
 * Presents a sigmoid blend as four editable arguments: a midpoint grip that moves only
 * horizontally, the two limit functions held as referents, and a speed scalar. Whenever the
 * arguments change, the handler moves the midpoint grip vertically to halfway between the two
 * limits at its x, which is where the blend curve passes. CreateFromArguments builds a new blend
 * from the limits, the grip's x and the speed. The sigmoid kind is kept in a field, which the
 * context menu changes and which is stored alongside the base state.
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
/// UI for a <see cref="SigmoidBlendFunction"/>: the two limit functions, the transition's midpoint (which moves
/// horizontally, keeping its level halfway between the limits) and its speed.
/// </summary>
[IoId("00000000-b033-4cf5-946c-4bbc364fade9")]
internal sealed class SigmoidBlendFunctionUi : FunctionUi<SigmoidBlendFunction>
{
    private static readonly Nomen MidpointNomen = new("Midpoint", "Location of the transition. Moves horizontally; its level stays halfway between the two limits.");
    private static readonly Nomen MinimumNomen = new("Minimum", "Lower limit, approached on the left.");
    private static readonly Nomen MaximumNomen = new("Maximum", "Upper limit, approached on the right.");
    private static readonly Nomen SpeedNomen = new("Speed", "Steepness of the transition. Blending from 0 to 1, the slope at the midpoint equals the speed.");

    /// <summary>
    /// Argument keys shared by the constructor, the change handler and CreateFromArguments; each
    /// argument is added, looked up and read back under the same key.
    /// </summary>
    private const int MidpointIndex = 0;
    private const int MinimumIndex = 1;
    private const int MaximumIndex = 2;
    private const int SpeedIndex = 3;

    /// <summary>
    /// The kind is not one of the arguments, so it is held here: it is passed to every new blend,
    /// written under "SigmoidKind" and replaced from the menu.
    /// </summary>
    private SigmoidKind _kind;

    /// <inheritdoc cref="SigmoidBlendFunctionUi(SigmoidBlendFunction)"/>
    public SigmoidBlendFunctionUi(SigmoidBlendFunction function)
      : base(function, AbstractIcon.FromName("SigmoidBlendFunction"))
    {
        _kind = function.Kind;

        // At the midpoint every profile equals one half, so the curve passes through the average
        // of the limits there; with limits 0 and 1 the grip starts at (midpoint, 0.5). A
        // non-finite average falls back to 0.
        var midLevel = MidLevel(function.Minimum, function.Maximum, function.Midpoint, 0.0);
        Arguments.AddVector(MidpointIndex, int.MinValue, MidpointNomen,
          new Point2d(function.Midpoint, midLevel), GripShape.SolidDiamond, GripFlourish.HorizontalAxis).Motion = GripMotion.Horizontal;

        Arguments.AddReferent(MinimumIndex, 0, MinimumNomen, UiNumber.Standard(-10m, 10m, 0m, 2), function.Minimum);
        Arguments.AddReferent(MaximumIndex, 1, MaximumNomen, UiNumber.Standard(-10m, 10m, 0m, 2), function.Maximum);

        // The lower bound is 0, and the upper bound grows to the current speed, so a speed of 25
        // gives a range of 0 to 25.
        var speed = new UiNumber(2, (decimal)function.Speed, 0m, Math.Max(10m, (decimal)function.Speed));
        Arguments.AddScalar(SpeedIndex, 2, SpeedNomen, speed).CanBeReferenced = false;

        Arguments.ArgumentsChanged += ArgumentsChangedHandler;
    }

    /// <summary>Deserialization constructor.</summary>
    public SigmoidBlendFunctionUi(IReader reader) : base(reader)
    {
        // The kind is read back from its own key, and the midpoint grip is set to horizontal
        // motion again.
        _kind = (SigmoidKind)reader.Integer32("SigmoidKind");
        if (Arguments.FindVector(MidpointIndex) is { } v)
            v.Motion = GripMotion.Horizontal;
        Arguments.ArgumentsChanged += ArgumentsChangedHandler;
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
        base.Store(writer);
        writer.Integer32("SigmoidKind", (int)_kind);
    }

    /// <summary>
    /// The handler passes the grip's current height as the fallback, so where either limit is NaN
    /// or infinite the grip keeps its height instead of jumping.
    /// </summary>
    private static double MidLevel(Function minimum, Function maximum, double x, double fallback)
    {
        var y = 0.5 * (minimum.Y(x) + maximum.Y(x));
        return double.IsNaN(y) || double.IsInfinity(y) ? fallback : y;
    }

    /// <summary>Keep the midpoint grip halfway between the two limits; it only moves horizontally.</summary>
    private void ArgumentsChangedHandler(object? sender, ArgumentEventArgs e)
    {
        if (Arguments.FindVector(MidpointIndex) is not { } mid
          || Arguments.FindScalar(MinimumIndex) is not { } min
          || Arguments.FindScalar(MaximumIndex) is not { } max)
            return;

        var p = mid.Location;
        var y = MidLevel(min.ToFunction(), max.ToFunction(), p.X, p.Y);
        // The grip is reassigned only when its level differs. Events are suspended around the
        // assignment so the correction is not reported as a further argument change.
        if (!Equals(y, mid.Location.Y))
        {
            Arguments.SuspendEvents = true;
            mid.TryAssignValue(new Point2d(p.X, y));
            Arguments.SuspendEvents = false;
        }
    }

    /// <inheritdoc/>
    protected override SigmoidBlendFunction CreateFromArguments()
    {
        // Only the grip's x is used; its y just shows the level, which the handler recomputes from
        // the limits.
        return new SigmoidBlendFunction(
          Arguments[MinimumIndex].ToFunction(),
          Arguments[MaximumIndex].ToFunction(),
          Arguments[MidpointIndex].ToVector().X,
          Arguments[SpeedIndex].ToScalar(),
          _kind);
    }

    /// <inheritdoc/>
    public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
    {
        base.PopulateMenu(menu, coordinate, parameter);
        menu.AddSeparator();
        // Each kind gets one check item, checked when it matches the current kind; the kind is
        // passed to SetKindHandler as the command parameter.
        menu.AddItem(Cmd.CreateCheck("Erf(x)", "The cumulative density function of the normal distribution. Very quickly approaches the limits.",
          _kind == SigmoidKind.ErrorFunction, SetKindHandler, SigmoidKind.ErrorFunction));
        menu.AddItem(Cmd.CreateCheck("Logistic", "The logistic curve. Quickly approaches the limits.",
          _kind == SigmoidKind.Logistic, SetKindHandler, SigmoidKind.Logistic));
        menu.AddItem(Cmd.CreateCheck("Atan(x)", "The arc-tangent function. Slowly approaches the limits.",
          _kind == SigmoidKind.Arctangent, SetKindHandler, SigmoidKind.Arctangent));
        menu.AddItem(Cmd.CreateCheck("Algebraic", "Algebraic function which very slowly approaches the limits.",
          _kind == SigmoidKind.Algebraic, SetKindHandler, SigmoidKind.Algebraic));
    }

    private void SetKindHandler(object? sender, EventArgs e)
    {
        // Other senders and parameters of another type are ignored; the change is announced only
        // after the field holds the new kind.
        if (sender is Command { CommandParameter: SigmoidKind kind })
        {
            _kind = kind;
            OnFunctionChanged();
        }
    }
}
