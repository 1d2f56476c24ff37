using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;


namespace MigrationComponents.Core;


/// <summary>
/// Reads the persistent data of Grasshopper 1 parameters.
/// </summary>
static class Gh1Persistent
{
  /// <summary>
  /// Tries to read the persistent data of a Grasshopper 1 parameter.
  /// </summary>
  /// <typeparam name="T">The .NET type contained in the parameter's data tree, or one that the values can be converted to.</typeparam>
  /// <param name="input">The parameter to read the data from.</param>
  /// <param name="value">The first value of the parameter's data tree.</param>
  /// <returns>True if the parameter has data of that type, otherwise false.</returns>
  internal static bool TryRead<T>(IGH_Param input, out T value)
  {
    value = default;
    try
    {
      dynamic tree = input.UnderlyingObject.PersistentData;
      // An empty tree reports no value rather than handing back default(T) as if it were data.
      if (tree.DataCount == 0)
        return false;
      // Only the first item in enumeration order is read; the loop returns on its first pass.
      foreach (dynamic branch in tree.AllData(true))
      {
        object item = branch.Value;
        // A value that is already a T is used as is; any other value goes through
        // Convert.ChangeType with the invariant culture, and a failing conversion lands in the
        // catch and returns false.
        value =
          item is T typed
            ? typed
            : (T) Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture);
        return true;
      }
    }
    catch
    {
      // Stubs and mismatching types are handled through the fallback value.
    }

    return false;
  }

  /// <summary>
  /// Reads the first value of a Grasshopper 1 parameter's persistent data, or the given fallback if there is none.
  /// </summary>
  internal static T Read<T>(IGH_Param input, T fallback)
  {
    return TryRead(input, out T value) ? value : fallback;
  }

  /// <summary>
  /// Reads all values of a Grasshopper 1 parameter's persistent data in enumeration order.
  /// </summary>
  internal static List<T> ReadAll<T>(IGH_Param input)
  {
    var result = new List<T>();
    try
    {
      dynamic tree = input.UnderlyingObject.PersistentData;
      // One item that cannot be converted stops the whole read; items before it are kept and later
      // ones are lost.
      foreach (dynamic branch in tree.AllData(true))
      {
        object item = branch.Value;
        // Unlike TryRead, this conversion uses the current culture, so text-to-number results can
        // depend on the machine's settings.
        result.Add(
          item is T typed
            ? typed
            : (T) Convert.ChangeType(item, typeof(T)));
      }
    }
    catch
    {
      // Keep what could be read so far.
    }

    return result;
  }

  /// <summary>
  /// Tells whether a Grasshopper 1 parameter's persistent data uses degrees instead of radians.
  /// </summary>
  internal static bool UsesDegrees(IGH_Param input)
  {
    try
    {
      return input.UnderlyingObject.UseDegrees;
    }
    catch
    {
      return false;
    }
  }

  /// <summary>
  /// Tells whether a Grasshopper 1 parameter's persistent data uses the invariant culture or none at all.
  /// </summary>
  internal static bool IsInvariantCulture(IGH_Param input)
  {
    // A parameter with no persistent data counts as invariant, since it has no culture of its own.
    if (IsEmpty(input))
      return true;
    // A stored culture that cannot be read as a CultureInfo counts as not invariant.
    return TryRead<CultureInfo>(input, out CultureInfo culture)
      && culture.Equals(CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Tells how many items a Grasshopper 1 parameter's persistent data has.
  /// </summary>
  internal static int Count(IGH_Param input)
  {
    try
    {
      return input.UnderlyingObject.PersistentData.DataCount;
    }
    catch
    {
      return 0;
    }
  }

  /// <summary>
  /// Tells whether a Grasshopper 1 parameter has no persistent data at all.
  /// </summary>
  internal static bool IsEmpty(IGH_Param input)
  {
    try
    {
      return input.UnderlyingObject.PersistentData.DataCount == 0;
    }
    catch
    {
      // A parameter whose data cannot be reached is treated as empty, in line with Count returning
      // 0.
      return true;
    }
  }
}

/// <summary>
/// Migrates variadic Grasshopper 1 components to Grasshopper 2 components which grow to the same
/// number of inputs. Optionally the persistent data of the new inputs is cleared before the
/// Grasshopper 1 inputs are transferred.
/// </summary>
sealed class Gh1VariadicMigrator : IMigrateComponent
{
  private readonly Func<Component> _factory;
  private readonly bool _clearDefaults;

  internal Gh1VariadicMigrator(
    string gh1Id,
    Func<Component> factory,
    bool clearDefaults = false)
  {
    Grasshopper1Id = new Guid(gh1Id);
    _factory = factory;
    _clearDefaults = clearDefaults;
  }

  public Guid Grasshopper1Id { get; }

  IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
  {
    int inputCount = component.InputCount;
    if (inputCount < 1)
      throw new MigrationException(
        string.Format("Grasshopper 1 component {0} has no inputs.", Grasshopper1Id));
    if (component.OutputCount < 1)
      throw new MigrationException(
        string.Format("Grasshopper 1 component {0} has no output.", Grasshopper1Id));

    // Only the first output is carried over; any other connected output rejects the migration.
    for (int o = 1; o < component.OutputCount; o++)
      if (component.Output(o).TargetCount > 0)
        throw new MigrationException(
          string.Format("Output {0} of Grasshopper 1 component {1} has no Grasshopper 2 equivalent and cannot be " +
           "dropped, as it is connected.", o, Grasshopper1Id));

    // Create enough inputs for the Grasshopper 1 component, failing if the target cannot grow.
    Component target = _factory();
    while (target.Parameters.InputCount < inputCount)
    {
      int before = target.Parameters.InputCount;
      target.DoCreateParameter(Side.Input, before, null);
      // DoCreateParameter may leave the count unchanged when the target refuses to grow, so this
      // check is what keeps the loop from spinning forever.
      if (target.Parameters.InputCount == before)
        throw new MigrationException(
          string.Format("Grasshopper 2 component {0} cannot grow to the {1} inputs of Grasshopper 1 " +
           "component {2}.", target.Nomen.Name, inputCount, Grasshopper1Id));
    }
    // Runs once after all inputs exist, so the grown parameters are settled before their data is
    // cleared or anything is transferred into them.
    target.VariableParameterMaintenance();
    // Clearing happens before the transfer, so only the defaults of the new inputs are dropped and
    // the Grasshopper 1 data carried over afterwards stays.
    if (_clearDefaults)
      for (int i = 0; i < target.Parameters.InputCount; i++)
        target.Parameters.Input(i).PersistentDataWeak = null;

    // Transfer all inputs and the first output.
    var inputMap = new (int, int)[inputCount];
    // Inputs map one to one, so Grasshopper 1 input i goes to Grasshopper 2 input i; for example,
    // 3 inputs give the pairs (0,0), (1,1) and (2,2).
    for (int i = 0; i < inputCount; i++)
      inputMap[i] = (i, i);
    component.TransferInputs(target, inputMap);
    // Only output 0 is transferred; the checks above make sure no dropped output had connections.
    component.TransferOutputs(target, new[] { (0, 0) });

    return target;
  }
}
