using System;
using Grasshopper.Types.Functions;
using Grasshopper.UI.Slider;
using GrasshopperIO;

namespace Grasshopper.UI.Graphing
{
  /// <summary>
  /// A scalar <see cref="Argument"/> that can be assigned <see cref="decimal"/> values.
  /// </summary>
  [IoId("00000000-4667-44E6-B66B-55D79EF1788D")]
  public sealed class ScalarArgument : Argument
  {
    private UiNumber _state;
    
    #region Initialisers
    
    internal ScalarArgument(int index, int parentIndex, Nomen nomen, UiNumber initial, Function referent = null) : base(index, parentIndex, nomen)
    {
      // A scalar function referent is folded into a plain value, so constant functions are never
      // stored as references.
      if (referent is ScalarFunction sf)
      {
        initial = initial.WithValue((decimal)sf.A);
        referent = null;
      }

      _state = initial;
      Number = initial;
      // The saved state starts equal to the initial number, so the first revert goes back to
      // construction time.
      Referent = referent ?? null;
      ReferentId = Guid.Empty;
      CanBeReferenced = true;

      Layout = new ScalarLayout(this);
      Layout.Slider.SliderValueChanged += SliderValueChangedHandler;
    }

    private void SliderValueChangedHandler(object sender, SliderEventArgs e)
    {
      // The slider's average value is taken, so a slider with several values sets the argument to
      // their mean.
      TryAssignValue(e.Slider.Values.Average);
    }

    /// <summary>
    /// Initialises a new instance from serialised data.
    /// </summary>
    /// <param name="reader">Serialiser that holds the arguemnt.</param>
    public ScalarArgument(IReader reader) : base(reader)
    {
      Number = reader.Storable<UiNumber>("Number");
      // The saved state is stored under the key "Origin".
      _state = reader.Storable<UiNumber>("Origin");
      CanBeReferenced = reader.Boolean("CanBeReferenced");
      ReferentId = reader.Guid128("ReferentId");
      Referent = reader.Storable<Function>("Referent");

      Layout = new ScalarLayout(this);
      Layout.Slider.SliderValueChanged += SliderValueChangedHandler;
    }

    /// <summary>
    /// Serialises the argument to a serialisation stream.
    /// </summary>
    /// <param name="writer">Serialiser that holds the argument.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("Number", Number);
      writer.Storable("Origin", _state);
      writer.Boolean("CanBeReferenced", CanBeReferenced);
      writer.Guid128("ReferentId", ReferentId);
      // Referent is written only when it is present.
      if (Referent is not null) writer.Storable("Referent", Referent);
    }

    #endregion

    #region Assignment

    /// <summary>
    /// Tries to assign a double value to this argument. If the value has changed, this command will mutate this instance.
    /// </summary>
    /// <param name="newValue">Input decimal value.</param>
    /// <returns>True if the value was mutated as a result of this call. In other words, it returns true if the new value is different.</returns>
    public bool TryAssignValue(double newValue) => TryAssignValue((decimal)newValue);

    /// <summary>
    /// Tries to assign a decimal value to this argument. If the value has changed, this command will mutate this instance.
    /// </summary>
    /// <param name="newValue">Input decimal value.</param>
    /// <returns>True if the value was mutated as a result of this call. In other words, it returns true if the new value is different.</returns>
    public bool TryAssignValue(decimal newValue)
    {
      var item = Number.WithValue(newValue);
      // A referenced argument always reassigns, even to an equal value, since the assignment
      // breaks the reference.
      if (IsReferenced)
      {
        // NOTE: If this argument is a referenced argument. We need
        // to ignore all checks for changed numbers(for now...) and break any references.
        Referent = null;
        ReferentId = Guid.Empty;
      }
      else
      {
        if (item.Value == Number.Value)
        {
          // If the new value is equal to the current value, skip on assignment.
          return false;
        }
      }

      Number = item;
      // Pushing the value back into the slider may raise SliderValueChanged again; that call
      // returns early because the value is unchanged.
      Layout.Slider.Values.Assign(item.Value);
      OnArgumentChanged();
      return true;
    }

    /// <summary>
    /// Tries to assign a referenced value to this argument. If the value has changed, this command will mutate this instance.
    /// </summary>
    /// <param name="value">The input function reference.</param>
    /// <param name="source">The instance id.</param>
    /// <returns>True if the value was mutated as a result of this call. In other words, it returns true if the new value is different.</returns>
    public bool TryAssignValue(Function value, Guid source)
    {
      if (ReferenceEquals(value, Referent) && source.Equals(ReferentId))
        return false;
      // An unowned scalar function becomes a plain value and drops any existing reference.
      if (source == Guid.Empty && value is ScalarFunction sf)
        return TryAssignValue(sf.A);
      ReferentId = source;
      Referent = value;
      OnArgumentChanged();
      return true;
    }

    #endregion

    /// <summary>
    /// Gets the number for this argument.
    /// </summary>
    public UiNumber Number { get; private set; }

    /// <summary>
    /// Gets whether this argument can be the source of a <see cref="Function"/>.
    /// Default is true.
    /// </summary>
    public bool CanBeReferenced { get; set; }

    /// <summary>
    /// Gets whether this argument is currently referenced by a <see cref="Function"/>.
    /// </summary>
    /// <remarks>
    /// <para>This is equivalent to checking if <see cref="ScalarArgument.Referent"/> is not <see langword="null"/>.</para>
    /// </remarks>
    public bool IsReferenced => Referent != null;

    /// <summary>
    /// Gets the id of the function instance that owns <see cref="ScalarArgument.Referent"/>, if any.
    /// </summary>
    public Guid ReferentId { get; private set; }

    /// <summary>
    /// Gets a function that is used as value of this argument, if any.
    /// </summary>
    public Function Referent { get; private set; }

    /// <summary>
    /// Gets the user name for the current referencing function.
    /// </summary>
    public string ReferentName => Referent?.Nomen.Name;

    /// <summary>
    /// Reverts the value to the last save point.
    /// </summary>
    public void RevertToSavedState()
    {
      // Goes through normal assignment, so reverting also breaks a reference and raises a change
      // only if the value differs.
      TryAssignValue(_state.Value);
    }

    /// <summary>
    /// Updates save point to current state. Changes to
    /// current state can be undone.
    /// </summary>
    public void UpdateSavedState()
    {
      _state = Number;
    }

    internal ScalarLayout Layout { get; }
  }
}
