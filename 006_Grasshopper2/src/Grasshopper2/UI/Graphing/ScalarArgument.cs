/*
 * Represents one numeric argument of a graphed function, holding either a literal UiNumber tied to
 * a slider or a reference to another function. Slider moves, value assignments and domain changes
 * all update Number and raise OnArgumentChanged. Assigning a literal value drops any reference. A
 * saved copy of the number, stored as Origin, lets the value be reverted or the saved point moved.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI.Slider;

namespace Grasshopper2.UI.Graphing;

[IoId("00000000-4667-44E6-B66B-55D79EF1788D")]
public sealed class ScalarArgument : Argument
{
    #region Fields
    private UiNumber _state;
    #endregion

    #region Constructors
    internal ScalarArgument(int index, int parentIndex, Nomen nomen, UiNumber initial, Function referent = null)
        : base(index, parentIndex, nomen)
    {
        // A constant referent is folded into the initial value instead of being kept as a
        // reference. For example, a ConstantFunction of 2.5 gives Number 2.5 and no Referent.
        if (IsConstant(referent, out var c))
        {
            initial = initial.WithValue(c);
            referent = null;
        }

        _state = initial;

        Number = initial;
        Referent = referent;
        ReferentId = Guid.Empty;
        CanBeReferenced = true;

        Layout = new ScalarLayout(this);

        Layout.Slider.SliderValueChanged += SliderValueChangedHandler;
    }
    /// <summary>
    /// The slider's average value is assigned through TryAssignValue, so moving the slider also
    /// drops any reference.
    /// </summary>
    private void SliderValueChangedHandler(object sender, SliderEventArgs e)
    {
        _ = TryAssignValue(e.Slider.Values.Average);
    }
    public ScalarArgument(IReader reader)
        : base(reader)
    {
        Number = reader.Storable<UiNumber>("Number");
        // Origin holds the saved state, which is separate from the current Number.
        _state = reader.Storable<UiNumber>("Origin");
        CanBeReferenced = reader.Boolean("CanBeReferenced");
        ReferentId = reader.Guid128("ReferentId");
        Referent = reader.Storable<Function>("Referent");

        Layout = new ScalarLayout(this);

        Layout.Slider.SliderValueChanged += SliderValueChangedHandler;
    }

    public override void Store(IWriter writer)
    {
        base.Store(writer);
        writer.Storable("Number", Number);
        writer.Storable("Origin", _state);
        writer.Boolean("CanBeReferenced", CanBeReferenced);
        writer.Guid128("ReferentId", ReferentId);

        // Referent is stored only when present, whereas ReferentId is always written.
        if (Referent is not null)
            writer.Storable("Referent", Referent);
    }
    #endregion

    #region Value Handling
    public bool TryAssignValue(double newValue) => TryAssignValue((decimal)newValue);

    public bool TryAssignValue(decimal newValue)
    {
        var n = Number.WithValue(newValue);

        // A referenced argument always accepts the assignment and becomes a literal, even when the
        // value is unchanged. An unreferenced argument returns false on an equal value and raises
        // no event.
        if (IsReferenced)
        {
            Referent = null;
            ReferentId = Guid.Empty;
        }
        else if (n.Value == Number.Value)
        {
            return false;
        }

        Number = n;
        Layout.Slider.Values.Assign(n.Value);
        OnArgumentChanged();
        return true;
    }

    public bool TryAssignDomain(decimal lower, decimal upper, int decimals)
    {
        var n = Number.WithDecimals(decimals).WithLimits(lower, upper);
        n = n.WithValue(n.Value); //Value could have been clamped by new domain

        // A referenced argument is always converted back to a literal here, even if the domain and
        // value are unchanged.
        if (!IsReferenced && n.Value == Number.Value && n.Lower == Number.Lower && n.Upper == Number.Upper)
            return false;

        Referent = null;
        ReferentId = Guid.Empty;
        Number = n;

        Layout.Slider.SetLimits(n);
        OnArgumentChanged();
        return true;
    }

    public bool TryAssignValue(Function value, Guid source)
    {
        // The same instance with the same source means nothing changed.
        if (ReferenceEquals(value, Referent) && source.Equals(ReferentId))
            return false;

        // An unsourced ScalarFunction is applied as a plain value instead of being kept as a
        // reference.
        if (source == Guid.Empty && value is ScalarFunction scalar)
            return TryAssignValue((decimal)scalar.A);

        ReferentId = source;
        Referent = value;
        OnArgumentChanged();
        return true;
    }

    /// <summary>
    /// Return the vaue of a constant.
    /// </summary>
    /// <param name="function">A constant-valued function, or null.</param>
    /// <param name="value">The constant value, zero otherwise.</param>
    /// <returns>True if the function has a constant value.</returns>
    private static bool IsConstant(Function function, out decimal value)
    {
        value = default;
        double result = double.NaN;

        if (function is ScalarFunction scalarFunction)
            result = scalarFunction.A;
        else if (function is ConstantFunction constantFunction)
            result = constantFunction.Constant;
        else
            return false; //It's not a constant-valued function

        // NaN, infinities and doubles outside the decimal range are rejected, so the cast to
        // decimal below cannot overflow.
        if (double.IsNaN(result) || double.IsInfinity(result))
            return false;

        if (result < (double)decimal.MinValue || result > (double)decimal.MaxValue)
            return false;

        value = (decimal)result;
        return true;
    }
    #endregion

    #region State
    public UiNumber Number { get; private set; }
    #endregion

    #region Reference

    public bool CanBeReferenced { get; set; }

    public bool IsReferenced => Referent is not null;

    public Guid ReferentId { get; private set; }
    public Function Referent { get; private set; }
        
    public string ReferentName => Referent?.Nomen.Name;

    #endregion

    /// <summary>
    /// Reverting goes through TryAssignValue, so it also clears any reference and moves the slider.
    /// </summary>
    public void RevertToSavedState() => TryAssignValue(_state.Value);
    /// <summary>
    /// Takes a snapshot of the current Number as the saved state, which Store writes as Origin.
    /// </summary>
    public void UpdateSavedState() => _state = Number;

    internal ScalarLayout Layout { get; }
}
