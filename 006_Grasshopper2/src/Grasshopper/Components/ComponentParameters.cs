using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using GrasshopperIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Grasshopper.Components
{
  /// <summary>
  /// Contains a list of parameters that make up the interface of a <see cref="Component"/>.
  /// </summary>
  [IoId("00000000-1193-48a8-aaee-b330e55149a0")]
  public sealed class ComponentParameters : IEnumerable<IParameter>, IStorable
  {
    /// <summary>
    /// The component that holds onto these parameters.
    /// </summary>
    private readonly Component _component;

    /// <summary>
    /// Component input parameters.
    /// </summary>
    private IParameter[] _in = new IParameter[0];

    /// <summary>
    /// Component output parameters.
    /// </summary>
    private IParameter[] _out = new IParameter[0];

    /// <summary>
    /// Component input/output associations.
    /// Associations registers which output parameters depend entirely on another
    /// input parameter. This is mostly useful for interactive input interpretation.
    /// </summary>
    private (int Input, int Output)[] _associations;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentParameters"/> class
    /// that belongs to the specified <see cref="Component"/>.
    /// </summary>
    public ComponentParameters(Component component)
    {
      _component = component ?? throw new ArgumentNullException(nameof(component));
      MetaMixingBehaviour = MixingBehaviour.Default;
    }

    #region Serialization (IStorable)

    void IStorable.Store(IWriter writer)
    {
      writer.StorableArray("in", _in);
      writer.StorableArray("out", _out);
      writer.Integer32("MetaMixingBehaviour", (int)MetaMixingBehaviour);

      // The recipe is written only when set, so the reader must accept its absence.
      var recipe = MetaMixingRecipe;
      if (recipe != null)
        writer.Storable("MetaMixingRecipe", recipe);
    }

    /// <summary>
    /// Initializes this parameter set from <see cref="IReader"/> data.
    /// </summary>
    public void Restore(IReader reader)
    {
      var inputs = reader.StorableArray<IParameter>("in");
      var outputs = reader.StorableArray<IParameter>("out");
      // Restoring goes through AddInput/AddOutput so every parameter gets its parent, document,
      // attributes and event subscriptions; it appends to any parameters already present.
      for (var i = 0; i < inputs.Length; i++)
        AddInput(inputs[i]);
      for (var i = 0; i < outputs.Length; i++)
        AddOutput(outputs[i]);

      // Older data may lack this item, in which case the behaviour falls back to Default.
      if (reader.HasItem("MetaMixingBehaviour"))
        MetaMixingBehaviour = (MixingBehaviour)reader.Integer32("MetaMixingBehaviour");
      else
        MetaMixingBehaviour = MixingBehaviour.Default;

      MetaMixingRecipe = reader.Storable<MixingRecipe>("MetaMixingRecipe");
    }

    /// <summary>
    /// This constructor is unused, yet still present to forestall obfuscation.
    /// </summary>
    internal ComponentParameters(IReader reader)
    {
      // Always throws; Restore is the only supported way to rebuild this set.
      throw new Exception("You must use the 'Restore(IReader)' method to successfully deserialise a ComponentParameters instance.");
    }

    #endregion Serialization (IStorable)

    /// <summary>
    /// Gets the number of parameters in this <see cref="ComponentParameters"/> instance.
    /// This value is the sum of <see cref="InputCount"/> and <see cref="OutputCount"/>.
    /// </summary>
    public int Count => InputCount + OutputCount;

    /// <summary>
    /// Gets the number of Input parameters in this <see cref="ComponentParameters"/> instance.
    /// </summary>
    public int InputCount => _in.Length;

    /// <summary>
    /// Gets the number of Output parameters in this <see cref="ComponentParameters"/> instance.
    /// </summary>
    public int OutputCount => _out.Length;

    /// <summary>
    /// Might be replacing <see cref="ParameterMixer"/> in the 3rd Mixin series.
    /// </summary>
    public MixingBehaviour MetaMixingBehaviour { get; set; }

    /// <summary>
    /// Might be replacing <see cref="RecipeConfig"/> in the 3rd Mixin series.
    /// </summary>
    public MixingRecipe MetaMixingRecipe { get; set; }

    /// <summary>
    /// Might be replacing <see cref="MixinTable"/> in the 3rd Mixin series.
    /// </summary>
    public int[][] MetaMixingTable
    {
      get
      {
        // A User behaviour builds its table from MetaMixingRecipe, which must then be non-null;
        // every other behaviour derives the table from the behaviour alone.
        if (MetaMixingBehaviour == MixingBehaviour.User)
          return MetaMixingRecipe.ToLookupTable(this);
        return MixingRecipeExtensions.ToLookupTable(MetaMixingBehaviour, this);
      }
    }

    /// <summary>
    /// Occurs when a parameter is added to the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterAdded;

    /// <summary>
    /// Occurs when a parameter is removed from the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterRemoved;

    /// <summary>
    /// Occurs when a parameter expires on the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterExpired;

    /// <summary>
    /// Occurs when a parameter changes its name on the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterRenamed;

    /// <summary>
    /// Occurs when a parameter is either enabled or disabled on the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterEnabledChanged;

    /// <summary>
    /// Occurs when a parameter changes its display properties on the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterDisplayChanged;

    /// <summary>
    /// Occurs when a parameter changes its show-preview flags on the component.
    /// </summary>
    public event EventHandler<ParameterEventArgs> ParameterPreviewChanged;

    /// <summary>
    /// Occurs when a parameter requires maintenance on the component.
    /// This could happen because a property changed
    /// </summary>
    public event EventHandler<ParametersEventArgs> ParameterMaintenanceRequired;

    /// <summary>
    /// Creates a new instance of the <see cref="ParameterEventArgs"/> class from
    /// a parameter creation event originating at a particular <see cref="Component"/>.
    /// </summary>
    /// <param name="sender"> The object that generated the event. </param>
    /// <exception cref="InvalidOperationException"> If the sender object did not generate the event. </exception>
    /// <exception cref="InvalidOperationException"> If the sender object is not a child of this <see cref="ComponentParameters"/> set. </exception>
    private ParameterEventArgs CreateParameterEventArgs(object sender)
    {
      // The sender must be a parameter still held by this set; a parameter removed after
      // subscribing would make this throw.
      if (!(sender is IParameter parameter))
        throw new InvalidOperationException("Event did not originate at an IParameter type.");

      // Inputs are searched before outputs, so the reported side and index reflect the parameter's
      // current position, not the position it had when added.
      var inputIndex = IndexOfInput(parameter);
      if (inputIndex >= 0)
        return new ParameterEventArgs(_component, parameter, Side.Input, inputIndex);

      var outputIndex = IndexOfOutput(parameter);
      if (outputIndex >= 0)
        return new ParameterEventArgs(_component, parameter, Side.Output, outputIndex);

      throw new InvalidOperationException("An event was handled by a parameter which is no longer part of this component.");
    }

    /// <summary>
    /// Triggers the <see cref="ParameterRenamed"/> event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="_"></param>
    private void Parameter_NameChanged(object sender, ObjectNameEventArgs _)
    {
      ParameterRenamed?.Invoke(_component, CreateParameterEventArgs(sender));
    }

    /// <summary>
    /// Triggers the <see cref="ParameterDisplayChanged"/> event and signals that the component requires re-layout.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="_"></param>
    private void Parameter_DisplayChanged(object sender, ObjectEventArgs _)
    {
      // Display changes alter the component layout, so the attributes are invalidated before
      // listeners are told.
      _component.Attributes?.Invalidate();
      _component.OnDisplayChanged();
      ParameterDisplayChanged?.Invoke(_component, CreateParameterEventArgs(sender));
    }

    /// <summary>
    /// Triggers the <see cref="ParameterPreviewChanged"/> event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="_"></param>
    private void Parameter_PreviewChanged(object sender, ObjectEventArgs _)
    {
      ParameterPreviewChanged?.Invoke(_component, CreateParameterEventArgs(sender));
    }

    /// <summary>
    /// Triggers the <see cref="ParameterEnabledChanged"/> event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="_"></param>
    private void Parameter_EnabledChanged(object sender, ObjectEventArgs _)
    {
      ParameterEnabledChanged?.Invoke(_component, CreateParameterEventArgs(sender));
    }

    #region Inspection

    /// <summary>
    /// Returns the input parameter at a particular index in this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is outside the [0,<see cref="InputCount"/>) interval. </exception>
    public IParameter Input(int index)
    {
      return _in[index];
    }

    /// <summary>
    /// Returns the input parameter with the specified <see cref="Guid"/> in this <see cref="ComponentParameters"/> set.
    /// </summary>
    public IParameter Input(Guid id)
    {
      var index = IndexOfInput(id);
      if (index >= 0) return _in[index];
      return null;
    }

    /// <summary>
    /// Returns the output parameter at a particular index in this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is outside the [0,<see cref="OutputCount"/>) interval. </exception>
    public IParameter Output(int index)
    {
      return _out[index];
    }

    /// <summary>
    /// Returns the Output parameter with the specified <see cref="Guid"/> on this <see cref="ComponentParameters"/> set.
    /// </summary>
    public IParameter Output(Guid id)
    {
      var index = IndexOfOutput(id);
      if (index >= 0) return _out[index];
      return null;
    }

    /// <summary>
    /// Returns the <see cref="Parameters.Requirement"/> of the input parameter at a particular index in this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is outside the [0,<see cref="InputCount"/>) interval. </exception>
    /// <seealso cref="Requirement"/>
    public Requirement Requirement(int index)
    {
      return _in[index].Requirement;
    }

    /// <summary>
    /// Returns the <see cref="Requirement"/> of the input curve with the specified <see cref="Guid"/> on this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="id"/> does not refer to an input parameter. </exception>
    public Requirement Requirement(Guid id)
    {
      var index = IndexOfInput(id);
      if (index >= 0) return _in[index].Requirement;
      // Unlike Input(Guid), this overload throws instead of returning null when the id is unknown.
      throw new IndexOutOfRangeException($"No input curve with id {id} is part of this component.");
    }

    /// <summary>
    /// Determines whether a specific parameter is an input parameter or not.
    /// </summary>
    public bool IsInput(IParameter parameter)
    {
      return IndexOfInput(parameter) >= 0;
    }

    /// <summary>
    /// Determines whether a specific parameter is an input parameter or not.
    /// </summary>
    public bool IsInput(Guid id)
    {
      return IndexOfInput(id) >= 0;
    }

    /// <summary>
    /// Determines whether a specific parameter is an output parameter or not.
    /// </summary>
    public bool IsOutput(IParameter parameter)
    {
      return IndexOfOutput(parameter) >= 0;
    }

    /// <summary>
    /// Determines whether a specific parameter is an output parameter or not.
    /// </summary>
    public bool IsOutput(Guid id)
    {
      return IndexOfOutput(id) >= 0;
    }

    /// <summary>
    /// Returns the index of a specific input parameter on this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <returns>If the parameter is not an input parameter, -1.</returns>
    public int IndexOfInput(IParameter parameter)
    {
      // Matching is by reference, so a different parameter object with the same instance id is not
      // found here.
      for (var i = 0; i < _in.Length; i++)
        if (ReferenceEquals(_in[i], parameter))
          return i;
      return -1;
    }

    /// <summary>
    /// Returns the index of a specific input parameter on this <see cref="ComponentParameters"/> set,
    /// selecting it by the parameter's <see cref="Guid"/> instance id.
    /// </summary>
    /// <returns>If the parameter is not an input parameter, -1.</returns>
    public int IndexOfInput(Guid id)
    {
      for (var i = 0; i < _in.Length; i++)
        if (_in[i].InstanceId == id)
          return i;
      return -1;
    }

    /// <summary>
    /// Returns the index of a specific output parameter on this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <returns>If the parameter is not an output parameter, -1.</returns>
    public int IndexOfOutput(IParameter parameter)
    {
      for (var i = 0; i < _out.Length; i++)
        if (ReferenceEquals(_out[i], parameter))
          return i;
      return -1;
    }

    /// <summary>
    /// Returns the index of a specific output parameter on this <see cref="ComponentParameters"/> set,
    /// selecting it by the parameter's <see cref="Guid"/> instance id.
    /// </summary>
    /// <returns>If the parameter is not an output parameter, -1.</returns>
    public int IndexOfOutput(Guid id)
    {
      for (var i = 0; i < _out.Length; i++)
        if (_out[i].InstanceId == id)
          return i;
      return -1;
    }

    /// <summary>
    /// Returns the index of the first input parameter of a given <see cref="Type"/> or <paramref name="fallback"/> if not found.
    /// </summary>
    /// <param name="parameterType">The <see cref="Type"/> of input parameter you wish to find.</param>
    /// <param name="fallback">The <paramref name="fallback"/> result to use if not found.</param>
    /// <returns></returns>
    public int IndexOfFirstInputOfType(Type parameterType, int fallback = -1)
    {
      for (var i = 0; i < _in.Length; i++)
        if (parameterType.IsAssignableFrom(_in[i].GetType()))
          return i;
      return fallback;
    }

    /// <summary>
    /// Returns the index of the first output parameter of a given <see cref="Type"/> or <paramref name="fallback"/> if not found.
    /// </summary>
    /// <param name="parameterType">The <see cref="Type"/> of output parameter you wish to find.</param>
    /// <param name="fallback">The <paramref name="fallback"/> result to use if not found.</param>
    /// <returns></returns>
    public int IndexOfFirstOutputOfType(Type parameterType, int fallback = -1)
    {
      for (var i = 0; i < _out.Length; i++)
        if (parameterType.IsAssignableFrom(_out[i].GetType()))
          return i;
      return fallback;
    }

    /// <summary>
    /// This method is deprecated.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void GetInputStates(out IParameter[] inputs, out Access[] access)
    {
      inputs = _in.Duplicate();
      access = inputs.Convert(p => p.Access);
    }

    /// <summary>
    /// This method is deprecated.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void GetOutputStates(out IParameter[] outputs, out Access[] access)
    {
      outputs = _out.Duplicate();
      access = outputs.Convert(p => p.Access);
    }
    #endregion

    #region Associations

    /// <summary>
    /// Updates the association between an input and an output parameter.
    /// </summary>
    public void AssociateParameters(int inputIndex, int outputIndex)
    {
      var map = _associations;
      if (map is null)
      {
        // The first association creates the array; until then every lookup reports no association.
        _associations = new[] { (inputIndex, outputIndex) };
        return;
      }

      for (var i = 0; i < map.Length; i++)
      {
        // Each output has at most one associated input, so an existing entry for this output is
        // overwritten rather than duplicated.
        if (map[i].Output != outputIndex)
          continue;

        map[i] = (inputIndex, outputIndex);
        return;
      }

      // Append returns a new array that replaces the field.
      _associations = map.Append((inputIndex, outputIndex));
    }

    /// <summary>
    /// Removes the association between an input and an output parameter.
    /// </summary>
    public void DisassociateParameters(int inputIndex, int outputIndex)
    {
      var map = _associations;
      if (map is null)
        return;

      for (var i = 0; i < map.Length; i++)
      {
        // Only the output index is compared; the input index argument does not affect which entry
        // is removed.
        if (map[i].Output != outputIndex)
          continue;

        _associations = map.RemoveAt(i);
        return;
      }
    }

    /// <summary>
    /// Returns the input index associated with a particular output index.
    /// </summary>
    public int AssociatedInput(int outputIndex)
    {
      var map = _associations;
      if (map is null)
        return -1;

      for (var i = 0; i < map.Length; i++)
        if (map[i].Output == outputIndex)
          return map[i].Input;
      return -1;
    }

    /// <summary>
    /// Returns the output indices associated with a particular input index.
    /// </summary>
    public IEnumerable<int> AssociatedOutputs(int inputIndex)
    {
      var map = _associations;
      if (map is null)
        yield break;

      for (var i = 0; i < map.Length; i++)
        if (map[i].Input == inputIndex)
          yield return map[i].Output;
    }

    #endregion

    #region Input Modifiers

    /// <summary>
    /// Adds a new input to this <see cref="ComponentParameters"/> set. The input
    /// will be appended to the end of the set.
    /// </summary>
    /// <param name="parameter"> Parameter to add. </param>
    /// <exception cref="ArgumentNullException"> If parameter is null. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already part of a document. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already registered with this component. </exception>
    public void AddInput(IParameter parameter)
    {
      AddInput(parameter, InputCount);
    }

    /// <summary>
    /// Adds a new input to this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <param name="parameter"> Parameter to add. </param>
    /// <param name="index"> Index at which to add the parameter. </param>
    /// <exception cref="ArgumentNullException"> If parameter is null. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already part of a document. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already registered with this component. </exception>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is less than zero (0) or larger than <see cref="InputCount"/>. </exception>
    public void AddInput(IParameter parameter, int index)
    {
      if (parameter is null)
        throw new ArgumentNullException(nameof(parameter));

      // A parameter may belong to only one owner, so it must be detached before it can be added
      // here.
      if (parameter.ParentObject != null)
        throw new ArgumentException("The parameter may not already have a parent.");

      if (parameter.Document != null)
        throw new ArgumentException("The parameter may not already be part of a document.");

      // A parameter already on either side is rejected, so it can't be both input and output.
      if (IsInput(parameter) || IsOutput(parameter))
        throw new ArgumentException("Parameter is already registered with this component.");

      if (index < 0)
        throw new IndexOutOfRangeException("Parameter index must be equal to or larger than zero.");

      // The index may equal InputCount, which appends at the end.
      if (index > InputCount)
        throw new IndexOutOfRangeException("Parameter index must be equal to or smaller than InCount.");

      // Parent, document and attributes are set before subscribing and inserting, so handlers and
      // listeners see a fully attached parameter.
      parameter.ParentObject = _component;
      parameter.Document = _component.Document;
      parameter.OverrideAttributes(new InputParameterAttributes(parameter));

      SubscribeToAllParameterEvents(parameter);

      // Insert returns a new array, so enumerators already running over the old array are not
      // affected.
      _in = _in.Insert(index, parameter);
      _component.Attributes?.Invalidate();
      // Adding an input changes what the component computes, so its results are expired and
      // preview capability is recomputed.
      _component.Expire();
      _component.ForgetPreviewCapable();
      ParameterAdded?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Input, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    /// <summary>
    /// Adds a new output to this <see cref="ComponentParameters"/> set. The output
    /// will be appended to the end of the set.
    /// </summary>
    /// <param name="parameter"> Parameter to add. </param>
    /// <exception cref="ArgumentNullException"> If parameter is null. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already part of a document. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already registered with this component. </exception>
    public void AddOutput(IParameter parameter)
    {
      AddOutput(parameter, OutputCount);
    }

    /// <summary>
    /// Adds a new output to this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <param name="parameter"> Parameter to add. </param>
    /// <param name="index"> Index at which to add the parameter. </param>
    /// <exception cref="ArgumentNullException"> If parameter is null. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already part of a document. </exception>
    /// <exception cref="ArgumentException"> If the parameter is already registered with this component. </exception>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is less than zero (0) or larger than <see cref="OutputCount"/>. </exception>
    public void AddOutput(IParameter parameter, int index)
    {
      if (parameter is null)
        throw new ArgumentNullException(nameof(parameter));

      if (parameter.ParentObject != null)
        throw new ArgumentException("The parameter may not already have a parent.");

      if (parameter.Document != null)
        throw new ArgumentException("The parameter may not already be part of a document.");

      if (IsInput(parameter) || IsOutput(parameter))
        throw new ArgumentException("Parameter is already registered with this component.");

      if (index < 0)
        throw new IndexOutOfRangeException("Parameter index must be equal to or larger than zero.");

      // The index may equal OutputCount, which appends at the end.
      if (index > OutputCount)
        throw new IndexOutOfRangeException("Parameter index must be equal to or smaller than OutCount.");

      parameter.ParentObject = _component;
      parameter.Document = _component.Document;
      parameter.OverrideAttributes(new OutputParameterAttributes(parameter));

      SubscribeToAllParameterEvents(parameter);

      // Insert returns a new array that replaces the field.
      _out = _out.Insert(index, parameter);
      _component.Attributes?.Invalidate();
      _component.Expire();
      _component.ForgetPreviewCapable();
      ParameterAdded?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Output, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    /// <summary>
    /// Removes an input parameter from this <see cref="ComponentParameters"/> set.
    /// If the parameter is not in the set of inputs, no changes will occur.
    /// </summary>
    public void RemoveInput(IParameter parameter)
    {
      var index = IndexOfInput(parameter);
      if (index >= 0) RemoveInput(index);
    }

    /// <summary>
    /// Removes an input parameter from this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <param name="index"> Index of parameter to remove. </param>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is less than zero (0) or larger than or equal to <see cref="InputCount"/>. </exception>
    public void RemoveInput(int index)
    {
      if (index < 0 || index >= InputCount)
        throw new IndexOutOfRangeException("Removal index must be equal to or larger than zero and smaller than InCount");

      // The parameter is fetched before removal so it can still be unsubscribed and detached
      // afterwards.
      var parameter = _in[index];
      _in = _in.RemoveAt(index);
      _component.Attributes?.Invalidate();
      _component.Expire();
      _component.ForgetPreviewCapable();
      // Handlers are removed before the document and parent are cleared, so a later change on the
      // detached parameter no longer reaches CreateParameterEventArgs, which would throw for it.
      UnsubscribeFromAllParameterEvents(parameter);
      parameter.Document = null;
      parameter.ParentObject = null;
      // The event reports the index the parameter had before removal.
      ParameterRemoved?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Input, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    /// <summary>
    /// Removes an output parameter from this <see cref="ComponentParameters"/> set.
    /// If the parameter is not in the set of outputs, no changes will occur.
    /// </summary>
    public void RemoveOutput(IParameter parameter)
    {
      var index = IndexOfOutput(parameter);
      if (index >= 0) RemoveOutput(index);
    }

    /// <summary>
    /// Removes an output parameter from this <see cref="ComponentParameters"/> set.
    /// </summary>
    /// <param name="index"> Index of parameter to remove. </param>
    /// <exception cref="IndexOutOfRangeException"> If <paramref name="index"/> is less than zero (0) or larger than or equal to <see cref="OutputCount"/>. </exception>
    public void RemoveOutput(int index)
    {
      if (index < 0 || index >= OutputCount)
        throw new IndexOutOfRangeException("Removal index must be equal to or larger than zero and smaller than OutCount");

      var parameter = _out[index];
      // RemoveAt returns a new array that replaces the field.
      _out = _out.RemoveAt(index);
      _component.Attributes?.Invalidate();
      _component.Expire();
      _component.ForgetPreviewCapable();
      // Unsubscribing before detaching keeps the removed parameter from firing into this set,
      // which would throw.
      UnsubscribeFromAllParameterEvents(parameter);
      parameter.Document = null;
      parameter.ParentObject = null;
      ParameterRemoved?.Invoke(this, new ParameterEventArgs(_component, parameter, Side.Output, index));
      ParameterMaintenanceRequired?.Invoke(this, new ParametersEventArgs(_component));
    }

    #endregion

    #region Managed event handlers

    /// <summary>
    /// Subscribes to all the expected 4 parameter events so that an observing
    /// <see cref="ComponentParameters"/> set will be notified about side-effects.
    /// The counter is <see cref="UnsubscribeFromAllParameterEvents"/>.
    /// </summary>
    private void SubscribeToAllParameterEvents(IParameter parameter)
    {
      // These four subscriptions must match UnsubscribeFromAllParameterEvents exactly, or removed
      // parameters keep raising events here.
      parameter.NameChanged += Parameter_NameChanged;
      parameter.ActivityChanged += Parameter_EnabledChanged;
      parameter.DisplayChanged += Parameter_DisplayChanged;
      parameter.PreviewChanged += Parameter_PreviewChanged;
    }

    /// <summary>
    /// Unsubscribes from all the expected 4 parameter events so that this
    /// <see cref="ComponentParameters"/> will stop being notified about side-effects.
    /// The counter is <see cref="SubscribeToAllParameterEvents"/>.
    /// </summary>
    private void UnsubscribeFromAllParameterEvents(IParameter parameter)
    {
      parameter.NameChanged -= Parameter_NameChanged;
      parameter.ActivityChanged -= Parameter_EnabledChanged;
      parameter.DisplayChanged -= Parameter_DisplayChanged;
      parameter.PreviewChanged -= Parameter_PreviewChanged;
    }

    #endregion

    #region Utility

    /// <summary>
    /// Identifies the next available input name based on a format string and a set of characters in base format
    /// that will be used as numerals to produce the actual name.
    /// </summary>
    /// <param name="format">The desired name format.</param>
    /// <param name="symbols">
    /// A string that builds the character dictionary for numerals.
    /// All used characters must be unique.
    /// </param>
    public string CreateUniqueInputName(string format = "{0}", string symbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
    {
      return CreateUniqueName(format, symbols, Inputs);
    }

    /// <summary>
    /// Identifies the next available output name based on a format string and a set of characters in base format
    /// that will be used as numerals to produce the actual name.
    /// </summary>
    /// <param name="format">The desired name format.</param>
    /// <param name="symbols">
    /// A string that builds the character dictionary for numerals.
    /// All used characters must be unique.
    /// </param>
    public string CreateUniqueOutputName(string format = "{0}", string symbols = "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
    {
      return CreateUniqueName(format, symbols, Outputs);
    }

    private static string CreateUniqueName(string format, string symbols, IEnumerable<IDocumentObject> objectsWithNames)
    {
      return CreateUniqueName(format, symbols, objectsWithNames, o => o.UserName);
    }

    private static string CreateUniqueName<T>(string format, string symbols, IEnumerable<T> existingNames, Func<T, string> extractName)
    {
      if (string.IsNullOrWhiteSpace(format))
        format = "{0}";

      // An empty symbol set leaves no numerals to build names from, so it is rejected.
      if (string.IsNullOrEmpty(symbols))
        throw new ArgumentNullException(nameof(symbols));

      // Digits are stored least significant first; starting at -1 makes the first bump yield the
      // first symbol.
      var idx = new List<int> { -1 };
      string NextName()
      {
        var buf = new char[idx.Count];

        for (var i = 0; i < idx.Count; i++)
          buf[buf.Length - i - 1] = symbols[idx[i]];

        // The format receives the built numeral as argument {0}; with the default format the name
        // is the numeral alone.
        return string.Format(format, new string(buf));
      }

      void BumpIndex(int offset)
      {
        idx[offset]++;

        // On overflow the digit wraps to the first symbol and the carry moves to the next digit,
        // adding a digit when needed. With A–Z the sequence runs A…Z, AA, AB…, so it behaves like
        // bijective base-26 naming.
        if (idx[offset] == symbols.Length)
        {
          idx[offset] = 0;


          if (offset == idx.Count - 1)
            idx.Add(-1);

          BumpIndex(offset + 1);
        }
      }

      string CandidateName;
      bool Candidate;

      do
      {
        BumpIndex(0);
        CandidateName = NextName();

        Candidate = true;
        // Names are compared case-insensitively, so "a" counts as taken when "A" exists; the loop
        // ends at the first free name because names never repeat.
        foreach (var objCached in existingNames)
        {
          if (!string.Equals(extractName(objCached), CandidateName, StringComparison.OrdinalIgnoreCase))
            continue;

          Candidate = false;
          break;
        }
      } while (!Candidate);

      return CandidateName;
    }

    /// <summary>
    /// Updates the properties of all input parameters to match their order.
    /// </summary>
    /// <param name="nameFormat">The format of the parameter internal name. Can contain {index}, {number} or {ordinal} to indicate the parameter index.</param>
    /// <param name="infoFormat">The format of the parameter info. Can contain {index}, {number} or {ordinal} to indicate the parameter index.</param>
    /// <param name="userFormat">The format of the parameter's user name if it has no user name.</param>
    /// <param name="indexMap">Optional mapping to use to generate index entries.</param>
    /// <param name="requirement">The input parameter's <see cref="Parameters.Requirement"/>.</param>
    public void AutoInputMaintenance(string nameFormat, string infoFormat, string userFormat, Func<int, int> indexMap, Requirement requirement)
    {
      AutoMaintenance(Inputs, nameFormat, infoFormat, userFormat, indexMap, requirement);
    }

    /// <summary>
    /// Goes through all output parameters and gives them names that match their order.
    /// </summary>
    /// <param name="nameFormat">The format of the parameter internal name. Can contain {index}, {number} or {ordinal} to indicate the parameter index.</param>
    /// <param name="infoFormat">The format of the parameter info. Can contain {index}, {number} or {ordinal} to indicate the parameter index.</param>
    /// <param name="userFormat">The format of the parameter's user name if it has no user name.</param>
    /// <param name="indexMap">Optional mapping to use to generate index entries.</param>
    public void AutoOutputMaintenance(string nameFormat, string infoFormat, string userFormat, Func<int, int> indexMap)
    {
      AutoMaintenance(Outputs, nameFormat, infoFormat, userFormat, indexMap, null);
    }

    /// <summary>
    /// Performs automatic updates on a collection of parameters.
    /// </summary>
    private void AutoMaintenance(IEnumerable<IParameter> parameters, string nameFormat, string infoFormat, string userFormat, Func<int, int> indexMap, Requirement? requirement)
    {
      var index = -1;
      foreach (var param in parameters)
      {
        index++;

        // The index map changes only the number written into names, not the order in which
        // parameters are visited.
        var i = (indexMap is null) ? index : indexMap(index);

        // Name and info accept {index}, {number} and {ordinal}; the user-name format accepts only
        // {index}.
        var pname = nameFormat.Replace("{index}", i.ToString()).Replace("{number}", i.ToEnglishNumeral(" ")).Replace("{ordinal}", i.ToEnglishOrdinal());
        var pinfo = infoFormat.Replace("{index}", i.ToString()).Replace("{number}", i.ToEnglishNumeral(" ")).Replace("{ordinal}", i.ToEnglishOrdinal());
        var pusrn = userFormat.Replace("{index}", i.ToString());

        param.ModifyNameAndInfo(pname, pinfo);

        // An empty user name is filled in; a non-empty one is replaced only when it matches the
        // user format once digits are removed, so names the user chose are kept.
        if (param.UserName is null || param.UserName.Length == 0)
          param.UserName = pusrn;
        else
        {
          var strip = userFormat.Replace("{index}", string.Empty);
          // With userFormat "x{index}", a name "x12" strips to "x" and is renumbered, while "y" is
          // kept.
          if (string.Equals(param.UserName.Strip("0123456789".ToCharArray()), strip, StringComparison.Ordinal))
            param.UserName = pusrn;
        }

        // Outputs pass null here, so only inputs get their requirement changed.
        if (requirement.HasValue)
          param.Requirement = requirement.Value;
      }
    }
    #endregion

    #region Enumeration

    /// <summary>
    /// The inputs followed by the outputs of this parameter set.
    /// </summary>
    public IEnumerator<IParameter> GetEnumerator()
    {
      // Inputs are always yielded before outputs.
      foreach (var param in _in)
        yield return param;

      foreach (var param in _out)
        yield return param;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// The inputs contained within this parameter set.
    /// </summary>
    public IEnumerable<IParameter> Inputs
    {
      get
      {
        // The iterator reads the field when enumeration begins, so an add or remove during the
        // loop replaces the array without affecting the running enumeration.
        foreach (var param in _in)
          yield return param;
      }
    }

    /// <summary>
    /// The outputs contained within this parameter set.
    /// </summary>
    public IEnumerable<IParameter> Outputs
    {
      get
      {
        foreach (var param in _out)
          yield return param;
      }
    }

    #endregion
  }
}
