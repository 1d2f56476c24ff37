using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;

using GrasshopperIO;

using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Components {
  /// <summary>
  /// Collection of this component's input and output parameters.
  /// </summary>
  [IoId("00000000-1193-48a8-aaee-b330e55149a0")]
  public sealed class ComponentParameters : IEnumerable<IParameter>, IStorable {

    #region fields
    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentParameters"/> class.
    /// Creates an empty collection of parameters.
    /// </summary>
    /// <param name="component">Component to which these parameters belong.</param>
    public ComponentParameters(Component component) {
      _in = new IParameter[0];
      _out = new IParameter[0];
      _component = component ?? throw new ArgumentNullException(nameof(component));
      MetaMixingBehaviour = MixingBehaviour.Default;
    }
    readonly Component _component;
    IParameter[] _in;
    IParameter[] _out;
    #endregion

    #region serialization
    void IStorable.Store(IWriter writer) {
      writer.StorableArray("in", _in);
      writer.StorableArray("out", _out);
      writer.Integer32("MetaMixingBehaviour", (int)MetaMixingBehaviour);
      if (MetaMixingRecipe is MixingRecipe recipe) {
        writer.Storable("MetaMixingRecipe", recipe);
      }
    }
    /// <summary>
    /// Reads the Component parameters from an archive.
    /// </summary>
    /// <param name="reader">Reader with which you can read data from an archive.</param>
    public void Restore(IReader reader) {
      // Both arrays are read before anything is added, so a failing read leaves the collection
      // unchanged.
      var inputs = reader.StorableArray<IParameter>("in");
      var outputs = reader.StorableArray<IParameter>("out");

      for (int i = 0; i < inputs.Length; i++) {
        // A null undo record means restoring a file never shows up as user edits. Each parameter
        // goes through AddInput, so it gets its parent, attributes and event subscriptions just
        // like a live addition.
        AddInput(inputs[i], null);
      }
      for (int i = 0; i < outputs.Length; i++) {
        AddOutput(outputs[i], null);
      }

      // Archives without this item restore as Default. A recipe is only written when one exists,
      // so this read may yield nothing.
      if (reader.HasItem("MetaMixingBehaviour")) {
        MetaMixingBehaviour = (MixingBehaviour)reader.Integer32("MetaMixingBehaviour");
      } else {
        MetaMixingBehaviour = MixingBehaviour.Default;
      }
      MetaMixingRecipe = reader.Storable<MixingRecipe>("MetaMixingRecipe");
    }
    internal ComponentParameters(IReader reader) {
      // The component has to exist before parameters can be attached to it, so this constructor
      // always throws and callers must construct with a component and then call Restore.
      throw new Exception("You must use the 'Restore(IReader)' method to successfully deserialise a ComponentParameters instance.");
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the combined number of input and output parameters.
    /// </summary>
    public int Count => InputCount + OutputCount;

    /// <summary>
    /// Gets the number of input parameters in this collection.
    /// </summary>
    public int InputCount => _in.Length;
    /// <summary>
    /// Gets the number of output parameters in this collection.
    /// </summary>
    public int OutputCount => _out.Length;

    /// <summary>
    /// Gets or sets this component's mixing behaviour.
    /// </summary>
    public MixingBehaviour MetaMixingBehaviour { get; set; }
    /// <summary>
    /// Gets or sets this component's mixing recipe.
    /// </summary>
    public MixingRecipe MetaMixingRecipe { get; set; }
    /// <summary>
    /// Gets a lookup table for computing linked parameter values.
    /// </summary>
    public int[][] MetaMixingTable
      => MetaMixingBehaviour == MixingBehaviour.User
      ? MetaMixingRecipe.ToLookupTable(this)
      : MixingRecipeExtensions.ToLookupTable(MetaMixingBehaviour, this);
    #endregion

    #region events
    /// <summary>
    /// Called when a parameter has been added to this.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterAdded;
    /// <summary>
    /// Called when a parameter has been removed from this.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterRemoved;
    /// <summary>
    /// Called when a parameter has expired.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterExpired;
    /// <summary>
    /// Represents the method that will handle a parameter rename event.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterRenamed;
    /// <summary>
    /// Called when an IParameter has been enabled/disabled.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterEnabledChanged;
    /// <summary>
    /// Called when an IParameter's layout has changed.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterLayoutChanged;
    /// <summary>
    /// Called when an IParameter's display attributes have changed.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterDisplayChanged;
    /// <summary>
    /// Called when an IParameter's list of sources has changed.
    /// </summary>
    public event EventHandler<ParametersEventArgs> ParameterMaintenanceRequired;
    #endregion

    #region parameter events
    /// <summary>
    /// Event handlers receive only the sender, so the side and the current index are looked up
    /// again on every event. Inputs are searched before outputs.
    /// </summary>
    private ParameterEventArgs CreateParameterEventArgs(object sender) {
      if (!(sender is IParameter parameter)) { throw new InvalidOperationException("Event did not originate at an IParameter type."); }

      int index = IndexOfInput(parameter);
      if (index >= 0) { return new ParameterEventArgs(_component, parameter, Side.Input, index); }

      index = IndexOfOutput(parameter);
      if (index >= 0) { return new ParameterEventArgs(_component, parameter, Side.Output, index); }

      // Reaching this means the handlers were still attached after removal. Removal detaches them
      // before clearing the parent, so this throw catches a stale subscription.
      throw new InvalidOperationException("An event was handled by a parameter which is no longer part of this component.");
    }
    void Parameter_NameChanged(object sender, ObjectNameEventArgs e) =>
      ParameterRenamed?.Invoke(_component, CreateParameterEventArgs(sender));
    void Parameter_LayoutChanged(object sender, ObjectEventArgs e) {
      // Layout is invalidated before listeners run, so handlers of ParameterLayoutChanged see a
      // component that will re-measure.
      _component.Attributes?.InvalidateLayout();
      _component.OnLayoutChanged();
      ParameterLayoutChanged?.Invoke(_component, CreateParameterEventArgs(sender));
    }
    void Parameter_DisplayChanged(object sender, ObjectEventArgs e) =>
      ParameterDisplayChanged?.Invoke(_component, CreateParameterEventArgs(sender));
    void Parameter_EnabledChanged(object sender, ObjectEventArgs e) =>
      ParameterEnabledChanged?.Invoke(_component, CreateParameterEventArgs(sender));
    #endregion

    #region convenience getters
    /// <summary>
    /// Gets the input parameter at the specified index.
    /// </summary>
    /// <param name="index">Zero based index of the input parameter.</param>
    /// <returns>Input parameter at the specified index.</returns>
    [Pure]
    public IParameter Input(int index) => _in[index];

    /// <summary>
    /// Gets an input parameter.
    /// </summary>
    /// <param name="id">Id of the input parameter to retrieve.</param>
    /// <returns>
    /// The input parameter with the given instance identifier.
    /// If the id does not identify an input parameter, this method returns null.
    /// </returns>
    [Pure]
    public IParameter Input(Guid id) {
      int index = IndexOfInput(id);
      return index >= 0 ? _in[index] : null;
    }

    /// <summary>
    /// Gets the output parameter at the specified index.
    /// </summary>
    /// <param name="index">Zero based index of the output parameter.</param>
    /// <returns>The output parameter at the specified index.</returns>
    [Pure]
    public IParameter Output(int index) => _out[index];

    /// <summary>
    /// Gets an output parameter.
    /// </summary>
    /// <param name="id">Id of the output parameter to retrieve.</param>
    /// <returns>
    /// The output parameter with the given instance identifier.
    /// If the id does not identify an output parameter, this method returns null.
    /// </returns>
    [Pure]
    public IParameter Output(Guid id) {
      int index = IndexOfOutput(id);
      return index >= 0 ? _out[index] : null;
    }

    /// <summary>
    /// Gets the requirement of an input parameter.
    /// </summary>
    /// <param name="index">The absolute position of the target parameter.</param>
    /// <returns>The requirement of the input parameter.</returns>
    /// <exception cref="IndexOutOfRangeException">Thrown if the specified index is outside the valid range.</exception>
    [Pure]
    public Requirement Requirement(int index) => _in[index].Requirement;

    /// <summary>
    /// Gets the requirement of an input parameter.
    /// </summary>
    /// <param name="id">The target parameter's instance id.</param>
    /// <returns>The requirement for the given id.</returns>
    [Pure]
    public Requirement Requirement(Guid id) {
      // This throws when the id does not match an input.
      int index = IndexOfInput(id);
      if (index < 0) {
        throw new IndexOutOfRangeException($"No input curve with id {id} is part of this component.");
      }
      return _in[index].Requirement;
    }
    #endregion

    #region removing / adding
    /// <summary>
    /// Only reports whether an input parameter is part of this collection.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if the parameter is part of this collection.</returns>
    [Pure]
    public bool IsInput(IParameter parameter) => IndexOfInput(parameter) >= 0;
    /// <summary>
    /// Only reports whether an input parameter is part of this collection.
    /// </summary>
    /// <param name="id">The parameters instance id</param>
    /// <returns>True if the parameter is part of this collection.</returns>
    [Pure]
    public bool IsInput(Guid id) => IndexOfInput(id) >= 0;
    /// <summary>
    /// Only reports whether an output parameter is part of this collection.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>True if the parameter is part of this collection.</returns>
    [Pure]
    public bool IsOutput(IParameter parameter) => IndexOfOutput(parameter) >= 0;
    /// <summary>
    /// Only reports whether an output parameter is part of this collection.
    /// </summary>
    /// <param name="id">The parameters instance id</param>
    /// <returns>True if the parameter is part of this collection.</returns>
    [Pure]
    public bool IsOutput(Guid id) => IndexOfOutput(id) >= 0;

    /// <summary>
    /// Find the zero-based index of an input parameter that is part of this component.
    /// </summary>
    /// <param name="parameter">Input parameter to look for.</param>
    /// <returns>
    /// -1 if the parameter does not exist in this collection.
    /// </returns>
    [Pure]
    public int IndexOfInput(IParameter parameter) {
      // Matching is by reference, so a different instance with the same InstanceId is not found
      // here.
      for (int i = 0; i < _in.Length; i++) {
        if (ReferenceEquals(_in[i], parameter)) { return i; }
      }
      return -1;
    }
    /// <summary>
    /// Find the zero-based index of an input parameter that is part of this component.
    /// </summary>
    /// <param name="id">The instance id of the input parameter to look for.</param>
    /// <returns>
    /// -1 if the parameter does not exist in this collection.
    /// </returns>
    [Pure]
    public int IndexOfInput(Guid id) {
      for (int i = 0; i < _in.Length; i++) {
        if (_in[i].InstanceId == id) { return i; }
      }
      return -1;
    }
    /// <summary>
    /// Find the zero-based index of an output parameter that is part of this component.
    /// </summary>
    /// <param name="parameter">Output parameter to look for.</param>
    /// <returns>
    /// -1 if the parameter does not exist in this collection.
    /// </returns>
    [Pure]
    public int IndexOfOutput(IParameter parameter) {
      for (int i = 0; i < _out.Length; i++) {
        if (ReferenceEquals(_out[i], parameter)) { return i; }
      }
      return -1;
    }
    /// <summary>
    /// Find the zero-based index of an output parameter that is part of this component.
    /// </summary>
    /// <param name="id">The instance id of the output parameter to look for.</param>
    /// <returns>
    /// -1 if the parameter does not exist in this collection.
    /// </returns>
    [Pure]
    public int IndexOfOutput(Guid id) {
      for (int i = 0; i < _out.Length; i++) {
        if (_out[i].InstanceId == id) { return i; }
      }
      return -1;
    }

    /// <summary>
    /// Find the first input parameter of a specific type provided it is part of this component.
    /// </summary>
    /// <param name="parameterType">Type of Input parameter to locate.</param>
    /// <param name="fallback">Fallback value to return, defaults to -1.</param>
    /// <returns>
    /// Zero based index of input parameter or fallback if no parameter of the requested type was found.
    /// </returns>
    public int IndexOfFirstInputOfType(Type parameterType, int fallback = -1) {
      for (int i = 0; i < _in.Length; i++) {
        // IsAssignableFrom also matches subclasses and implementers, so the first parameter
        // deriving from parameterType wins.
        if (parameterType.IsAssignableFrom(_in[i].GetType())) { return i; }
      }
      return fallback;
    }

    /// <summary>
    /// Find the first output parameter of a specific type provided it is part of this component.
    /// </summary>
    /// <param name="parameterType">Type of Output parameter to locate.</param>
    /// <param name="fallback">Fallback value to return, defaults to -1.</param>
    /// <returns>
    /// Zero based index of output parameter or fallback if no parameter of the requested type was found.
    /// </returns>
    public int IndexOfFirstOutputOfType(Type parameterType, int fallback = -1) {
      for (int i = 0; i < _out.Length; i++) {
        if (parameterType.IsAssignableFrom(_out[i].GetType())) { return i; }
      }
      return fallback;
    }

    /// <summary>Gets current input states.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void GetInputStates(out IParameter[] inputs, out Access[] access) {
      // Copies are returned so callers can hold on to a snapshot while the collection keeps
      // changing.
      inputs = _in.Duplicate();
      access = inputs.Convert(p => p.Access);
    }
    /// <summary>Gets current output states.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void GetOutputStates(out IParameter[] outputs, out Access[] access) {
      outputs = _out.Duplicate();
      access = outputs.Convert(p => p.Access);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void GetPinStates(out IParameter[] pins) {
      pins = _component is IPinCushion cushion ? cushion.Pins.ResolvePins() : null;
      // Both a non-cushion component and an empty pin set come out as an empty array, never null.
      if (pins.IsNullOrEmpty()) { pins = Array.Empty<IParameter>(); }
    }

    /// <summary>
    /// Adds an input parameter to the end of this collection.
    /// Setting this requires changes to the interface of the component.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void AddInput(IParameter parameter) => AddInput(parameter, InputCount, null);
    /// <summary>
    /// Adds an input parameter to the end of this collection.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void AddInput(IParameter parameter, ActionList undo)
      => AddInput(parameter, InputCount, undo);
    /// <summary>
    /// Adds an input parameter to this collection at a particular location.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="index">Zero based insertion index.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void AddInput(IParameter parameter, int index) => AddInput(parameter, index, null);
    /// <summary>
    /// Adds an input parameter to this collection at a particular location.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="index">Zero based insertion index.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void AddInput(IParameter parameter, int index, ActionList undo) {
      if (parameter == null) { throw new ArgumentNullException("parameter"); }
      // A parameter can belong to only one owner. These checks run before any state changes, so a
      // rejected add leaves everything untouched.
      if (parameter.ParentObject != null) { throw new ArgumentException("The parameter may not already have a parent."); }
      if (parameter.Document != null) { throw new ArgumentException("The parameter may not already be part of a document."); }
      if (IsInput(parameter) || IsOutput(parameter)) { throw new ArgumentException("Parameter is already registered with this component."); }
      if (index < 0) { throw new IndexOutOfRangeException("Parameter index must be equal to or larger than zero."); }
      // index equal to InputCount is allowed and appends; for example, with 3 inputs the valid
      // range is 0 to 3.
      if (index > InputCount) { throw new IndexOutOfRangeException("Parameter index must be equal to or smaller than InCount."); }

      // The parent, document, attributes and subscriptions are set before insertion, so events
      // raised by the parameter already resolve to this component.
      parameter.ParentObject = _component; parameter.Document = _component.Document;
      parameter.OverrideAttributes(new InputParameterAttributes(parameter));
      SubscribeToAllParameterEvents(parameter);

      _in = _in.Insert(index, parameter);
      _component.Attributes?.InvalidateLayout();
      _component.Expire();
      _component.ForgetDisplayCapable();
      // The undo entry records only the side and the index, so the index must match where the
      // parameter actually went.
      undo?.Add(new InsertParameterAction(_component, Side.Input, index));
      ParameterAdded?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Input, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    /// <summary>
    /// Adds an output parameter at the end of this collection.
    /// Setting this requires changes to the interface of the component.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void AddOutput(IParameter parameter) => AddOutput(parameter, OutputCount, null);
    /// <summary>
    /// Adds an output parameter at the end of this collection.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void AddOutput(IParameter parameter, ActionList undo)
      => AddOutput(parameter, OutputCount, undo);
    /// <summary>
    /// Adds an output parameter to this collection at a specific location.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="index">Zero based insertion location.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void AddOutput(IParameter parameter, int index) => AddOutput(parameter, index, null);
    /// <summary>
    /// Adds an output parameter to this collection at a specific location.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="index">Zero based insertion location.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void AddOutput(IParameter parameter, int index, ActionList undo) {
      if (parameter == null) { throw new ArgumentNullException("parameter"); }
      if (parameter.ParentObject != null) { throw new ArgumentException("The parameter may not already have a parent."); }
      if (parameter.Document != null) { throw new ArgumentException("The parameter may not already be part of a document."); }
      if (IsInput(parameter) || IsOutput(parameter)) { throw new ArgumentException("Parameter is already registered with this component."); }
      if (index < 0) { throw new IndexOutOfRangeException("Parameter index must be equal to or larger than zero."); }
      // index equal to OutputCount appends; for example, with 2 outputs the valid range is 0 to 2.
      if (index > OutputCount) { throw new IndexOutOfRangeException("Parameter index must be equal to or smaller than OutCount."); }

      parameter.ParentObject = _component; parameter.Document = _component.Document;
      parameter.OverrideAttributes(new OutputParameterAttributes(parameter));
      SubscribeToAllParameterEvents(parameter);

      _out = _out.Insert(index, parameter);
      _component.Attributes?.InvalidateLayout();
      _component.Expire();
      _component.ForgetDisplayCapable();
      undo?.Add(new InsertParameterAction(_component, Side.Output, index));
      ParameterAdded?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Output, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    /// <summary>
    /// Remove an existing input parameter from this collection.
    /// </summary>
    /// <param name="parameter">Parameter to remove.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void RemoveInput(IParameter parameter) => RemoveInput(parameter, null);
    /// <summary>
    /// Remove an existing input parameter from this collection.
    /// </summary>
    /// <param name="parameter">Parameter to remove.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void RemoveInput(IParameter parameter, ActionList undo) {
      int index = IndexOfInput(parameter);
      if (index >= 0) { RemoveInput(index, undo); }
    }
    /// <summary>
    /// Remove an existing input parameter from this collection.
    /// </summary>
    /// <param name="index">Removal location.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void RemoveInput(int index) => RemoveInput(index, null);
    /// <summary>
    /// Remove an existing input parameter from this collection.
    /// </summary>
    /// <param name="index">Removal location.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void RemoveInput(int index, ActionList undo) {
      if (index < 0 || index >= InputCount) { throw new IndexOutOfRangeException("Removal index must be equal to or larger than zero and smaller than InCount"); }
      var parameter = _in[index];
      // Wires are only cut when the parameter is in a document, and those disconnections go into
      // the same undo record before the removal entry.
      if (parameter.Document != null) { Connections.DisconnectAllInputs(parameter, undo); }

      // The removal is recorded before the array changes, while index still points at this
      // parameter.
      undo?.Add(new RemoveParameterAction(_component, Side.Input, index));
      _in = _in.RemoveAt(index);
      _component.Attributes?.InvalidateLayout();
      _component.Expire();
      _component.ForgetDisplayCapable();
      // Handlers are detached before the parent is cleared, so no late event hits
      // CreateParameterEventArgs for a parameter that is gone.
      UnsubscribeFromAllParameterEvents(parameter);
      parameter.Document = null; parameter.ParentObject = null;
      // The event carries the index the parameter had before removal.
      ParameterRemoved?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Input, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }
    /// <summary>
    /// Remove an existing output parameter from this collection.
    /// </summary>
    /// <param name="parameter">Parameter to remove.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void RemoveOutput(IParameter parameter) => RemoveOutput(parameter, null);
    /// <summary>
    /// Remove an existing output parameter from this collection.
    /// </summary>
    /// <param name="parameter">Parameter to remove.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void RemoveOutput(IParameter parameter, ActionList undo) {
      int index = IndexOfOutput(parameter);
      if (index >= 0) { RemoveOutput(index, undo); }
    }
    /// <summary>
    /// Remove an existing output parameter from this collection.
    /// </summary>
    /// <param name="index">Removal index.</param>
    [Obsolete("Use the overload which records undo actions.")]
    public void RemoveOutput(int index) => RemoveOutput(index, null);
    /// <summary>
    /// Remove an existing output parameter from this collection.
    /// </summary>
    /// <param name="index">Removal index.</param>
    /// <param name="undo">Undo record which changes to this collection will be added to. Use null to omit undo.</param>
    public void RemoveOutput(int index, ActionList undo) {
      if (index < 0 || index >= OutputCount) { throw new IndexOutOfRangeException("Removal index must be equal to or larger than zero and smaller than OutCount"); }
      var parameter = _out[index];
      // Outgoing wires are cut only for a parameter that lives in a document, and those changes
      // are added to the undo record first.
      if (parameter.Document != null) { Connections.DisconnectAllOutputs(parameter, undo); }

      undo?.Add(new RemoveParameterAction(_component, Side.Output, index));
      _out = _out.RemoveAt(index);
      _component.Attributes?.InvalidateLayout();
      _component.Expire();
      _component.ForgetDisplayCapable();
      UnsubscribeFromAllParameterEvents(parameter);
      parameter.Document = null; parameter.ParentObject = null;
      ParameterRemoved?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Output, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }
    #endregion

    #region sorting
    /// <summary>
    /// Sorts input parameters based on a key value.
    /// </summary>
    /// <param name="keys">An array of integers that contains the keys to sort the associated values by.</param>
    public void SortInputs(int[] keys) {
      // Nothing is expired or announced when the key count is wrong or the keys are already in
      // order.
      if (!Sort(_in, keys)) { return; }

      _component.Expire();
      _component.Attributes?.InvalidateLayout();
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }
    /// <summary>
    /// Sorts input parameters based on a key value.
    /// </summary>
    /// <param name="keys">An array of double values that contains the keys to sort the associated values by.</param>
    public void SortInputs(double[] keys) {
      if (!Sort(_in, keys)) { return; }

      _component.Expire();
      _component.Attributes?.InvalidateLayout();
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }
    /// <summary>
    /// Sorts output parameters based on a key value.
    /// </summary>
    /// <param name="keys">An array of integers that contains the keys to sort the associated values by.</param>
    public void SortOutputs(int[] keys) {
      if (!Sort(_out, keys)) { return; }

      _component.Expire();
      _component.Attributes?.InvalidateLayout();
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }
    /// <summary>
    /// Sorts output parameters based on a key value.
    /// </summary>
    /// <param name="keys">An array of double values that contains the keys to sort the associated values by.</param>
    public void SortOutputs(double[] keys) {
      if (!Sort(_out, keys)) { return; }

      _component.Expire();
      _component.Attributes?.InvalidateLayout();
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    static bool Sort<T>(IParameter[] parameters, T[] keys) where T : IComparable<T> {
      // A key count that differs from the parameter count is silently ignored rather than thrown.
      if (keys.Length != parameters.Length) { return false; }

      bool alreadySorted = true;
      for (int i = 0; i < keys.Length - 1; i++) {
        // An ascending order including ties counts as sorted; for example, keys {1,1,2} cause no
        // change.
        if (keys[i].CompareTo(keys[i + 1]) > 0) { alreadySorted = false; break; }
      }
      if (alreadySorted) { return false; }

      // Array.Sort reorders the keys array too, so the caller's keys come back sorted. It also
      // reorders the backing parameter array in place, because the collection's own field is
      // passed in. The sort is not stable, so parameters with equal keys may swap.
      Array.Sort(keys, parameters);
      for (int i = 0; i < parameters.Length; i++) { parameters[i].Attributes?.InvalidateLayout(); }
      return true;
    }
    #endregion

    #region parameter settings
    /// <summary>
    /// Every handler added here must be removed in UnsubscribeFromAllParameterEvents; otherwise a
    /// removed parameter keeps raising events that throw in CreateParameterEventArgs.
    /// </summary>
    void SubscribeToAllParameterEvents(IParameter parameter) {
      parameter.NameChanged += Parameter_NameChanged;
      parameter.ActivityChanged += Parameter_EnabledChanged;
      parameter.LayoutChanged += Parameter_LayoutChanged;
      parameter.DisplayChanged += Parameter_DisplayChanged;
    }
    void UnsubscribeFromAllParameterEvents(IParameter parameter) {
      parameter.NameChanged -= Parameter_NameChanged;
      parameter.ActivityChanged -= Parameter_EnabledChanged;
      parameter.LayoutChanged -= Parameter_LayoutChanged;
      parameter.DisplayChanged -= Parameter_DisplayChanged;
    }
    #endregion

    #region naming
    /// <summary>
    /// Recommend a new name for an input parameter that will not clash with any of the existing names of this component's input parameters.
    /// The format of the new name will be "A", "B", "C"... "Z", "AA", "AB"... and so on.
    /// </summary>
    /// <param name="format">
    /// A composite format string to be constructed, where {0} is a placeholder for the increasing letters.
    /// </param>
    /// <param name="symbols">The symbols from which to construct the new name. This allows you to support other languages.</param>
    /// <returns>First available unique name.</returns>
    [Pure]
    public string CreateUniqueInputName(string format = "{0}", string symbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
      => CreateUniqueName(format, symbols, Inputs);

    /// <summary>
    /// Recommend a new name for an output parameter that will not clash with any of the existing names of this
    /// component's output parameters.
    /// The format of the new name will be "A", "B", "C"... "Z", "AA", "AB"... and so on.
    /// </summary>
    /// <param name="format">
    /// A composite format string to be constructed, where {0} is a placeholder for the increasing letters.
    /// </param>
    /// <param name="symbols">The symbols from which to construct the new name. This allows you to support other languages.</param>
    /// <returns>First available unique name.</returns>
    [Pure]
    public string CreateUniqueOutputName(string format = "{0}", string symbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
      => CreateUniqueName(format, symbols, Outputs);

    [Pure]
    static string CreateUniqueName(string format, string symbols, IEnumerable<IDocumentObject> objectsWithNames)
      => CreateUniqueName(format, symbols, objectsWithNames, (o) => o.DisplayName);
    [Pure]
    static string CreateUniqueName<T>(
      string format,
      string symbols,
      IEnumerable<T> existingNames,
      Func<T, string> extractName
    ) {
      // A blank format falls back to the bare letters.
      if (string.IsNullOrWhiteSpace(format)) { format = "{0}"; }
      if (string.IsNullOrEmpty(symbols)) { throw new ArgumentNullException(nameof(symbols)); }

      // idx holds digits, least significant first, starting at -1 so the first bump yields the
      // first symbol.
      var idx = new List<int> { -1 };
      string NextName() {
        char[] name = new char[idx.Count];
        // The digits are written right to left, so idx {0,1} becomes "BA" with the default
        // symbols.
        for (int i = 0; i < idx.Count; i++) { name[name.Length - i - 1] = symbols[idx[i]]; }
        return string.Format(format, new string(name));
      }
      void BumpIndex(int offset) {
        idx[offset]++;
        // Overflow carries like an odd base-N counter: after "Z" comes "AA", not "BA". A new digit
        // starts at -1 so the carry bumps it to 0.
        if (idx[offset] == symbols.Length) {
          idx[offset] = 0;
          if (offset == idx.Count - 1) { idx.Add(-1); }
          BumpIndex(offset + 1);
        }
      }

      string candidate;
      bool isUniqueName;
      do {
        BumpIndex(0);
        candidate = NextName();
        isUniqueName = true;
        foreach (var o in existingNames) {
          // Names are compared ignoring case, so an existing "a" blocks "A".
          if (!string.Equals(extractName(o), candidate, StringComparison.OrdinalIgnoreCase)) { continue; }

          isUniqueName = false;
          break;
        }
      } while (!isUniqueName);

      return candidate;
    }
    #endregion

    #region automatic signature maintenance
    /// <summary>
    /// This is an automatic input parameter management. The method will attempt to maintain the correct count and
    /// order of input signatures.
    /// </summary>
    /// <param name="nameFormat">
    /// Input parameter name format. May contain {index}, {number} and {ordinal}.
    /// </param>
    /// <param name="infoFormat">
    /// Input parameter description format. May contain {index}, {number} and {ordinal}.
    /// </param>
    /// <param name="userFormat">
    /// User name format. May contain {index}.
    /// </param>
    /// <param name="indexMap">
    /// Method that converts 'perceived' index to 'actual' index. Use null for linear sequence.
    /// </param>
    /// <param name="requirement">Requirement for inputs.</param>
    public void AutoInputMaintenance(
      string nameFormat,
      string infoFormat,
      string userFormat,
      Func<int, int> indexMap,
      Requirement requirement
    ) => AutoMaintenance(Inputs, nameFormat, infoFormat, userFormat, indexMap, requirement);
    /// <summary>
    /// This is an automatic output parameter management. The method will attempt to maintain the correct count and
    /// order of output signatures.
    /// </summary>
    /// <param name="nameFormat">
    /// Output parameter name format. May contain {index}, {number} and {ordinal}.
    /// </param>
    /// <param name="infoFormat">
    /// Output parameter description format. May contain {index}, {number} and {ordinal}.
    /// </param>
    /// <param name="userFormat">
    /// User name format. May contain {index}.
    /// </param>
    /// <param name="indexMap">
    /// Method that converts 'perceived' index to 'actual' index. Use null for linear sequence.
    /// </param>
    public void AutoOutputMaintenance(string nameFormat, string infoFormat, string userFormat, Func<int, int> indexMap) {
      AutoMaintenance(Outputs, nameFormat, infoFormat, userFormat, indexMap, null);
    }
    void AutoMaintenance(
      IEnumerable<IParameter> parameters,
      string nameFormat,
      string infoFormat,
      string userFormat,
      Func<int, int> indexMap,
      Requirement? requirement
    ) {
      int counter = -1;
      foreach (var param in parameters) {
        counter++;

        int index = counter;
        // indexMap changes only the number shown in the texts; parameters are still visited in
        // collection order.
        if (indexMap != null) { index = indexMap(index); }

        // The same index fills all three placeholders; for example, index 2 gives "2", the English
        // numeral and the English ordinal of 2.
        string name = nameFormat
          .Replace("{index}", $"{index}")
          .Replace("{number}", index.ToEnglishNumeral(" "))
          .Replace("{ordinal}", index.ToEnglishOrdinal());
        string info = infoFormat
          .Replace("{index}", $"{index}")
          .Replace("{number}", index.ToEnglishNumeral(" "))
          .Replace("{ordinal}", index.ToEnglishOrdinal());
        string userName = userFormat.Replace("{index}", $"{index}");

        param.ModifyNameAndInfo(name, info);
        // An empty user name is always replaced.
        if (string.IsNullOrEmpty(param.UserName)) {
          param.UserName = userName;
        } else {
          string templateWithoutNumber = userFormat.Replace("{index}", string.Empty);
          // A non-empty user name is overwritten only if removing its digits leaves exactly the
          // template without {index}. For example, with format "x{index}", "x7" is renamed but "y"
          // is kept.
          if (string.Equals(param.UserName.Strip("0123456789".ToCharArray()), templateWithoutNumber, StringComparison.Ordinal)) {
            param.UserName = userName;
          }
        }
        // Outputs pass null, so their requirement is never changed.
        if (requirement != null) { param.Requirement = requirement.Value; }
      }
    }
    #endregion

    #region IEnumerable
    /// <summary>
    /// Returns an enumerator that iterates through all the input and output parameters in this collection.
    /// </summary>
    /// <returns>An iterator that can be used to iterate all parameters in this collection.</returns>
    public IEnumerator<IParameter> GetEnumerator() {
      // Inputs are always yielded before outputs. The arrays are replaced rather than edited on
      // add or remove, so a running enumeration keeps the old set, but a sort reorders it in
      // place.
      foreach (var x in _in) { yield return x; }
      foreach (var x in _out) { yield return x; }
    }
    /// <summary>
    /// Returns an enumerator that iterates through all the input and output parameters in this collection.
    /// </summary>
    /// <returns>An iterator that can be used to iterate all parameters in this collection.</returns>
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    /// <summary>
    /// Gets an enumerable of all input parameters.
    /// </summary>
    public IEnumerable<IParameter> Inputs { get { foreach (var x in _in) { yield return x; } } }
    /// <summary>
    /// Gets an enumerable of all output parameters.
    /// </summary>
    public IEnumerable<IParameter> Outputs { get { foreach (var x in _out) { yield return x; } } }
    #endregion
  }
}
