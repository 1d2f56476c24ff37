using Grasshopper.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using GrasshopperIO;

using Grasshopper.Doc;
using Grasshopper.Parameters;

namespace Grasshopper.Components
{
  /// <summary>
  /// <para>Represents a very specific mixing recipe.</para>
  /// </summary>
  public sealed class MixingRecipe : IStorable
  {
    #region Static methods

    /// <summary>
    /// Creates a mixing recipe from a component. Although you must supply a component, the
    /// contents of the component will actually be ignored by this method.
    /// </summary>
    public static MixingRecipe CreateEmptyRecipe(ComponentParameters parameters)
    {
      return new MixingRecipe();
    }

    /// <summary>
    /// Creates a mixing recipe from a component based on the component's current parameters.
    /// </summary>
    public static MixingRecipe CreateDefaultRecipe(ComponentParameters parameters)
    {
      var map = new MixingRecipe();
      for (int i = 0; i < parameters.OutputCount; i++)
      {
        for (int j = 0; j < parameters.InputCount; j++)
        {
          var input = parameters.Input(j);
          var output = parameters.Output(i);
          if (DefaultConnection(input, output)) map = map.Include(input.InstanceId, output.InstanceId);
        }
      }
      return map;
    }

    /// <summary>
    /// Creates a mixing recipe from a component based on the component's current parameters.
    /// </summary>
    public static MixingRecipe CreateFullRecipe(ComponentParameters parameters)
    {
      var map = new MixingRecipe();
      for (int i = 0; i < parameters.OutputCount; i++)
      {
        for (int j = 0; j < parameters.InputCount; j++)
        {
          var input = parameters.Input(j);
          var output = parameters.Output(i);
          map = map.Include(input.InstanceId, output.InstanceId);
        }
      }
      return map;
    }

    internal static bool DefaultConnection(IParameter input, IParameter output)
    {
      // A link is made by default when the input takes a list or the output gives single items.
      return input.Access == Access.List || output.Access == Access.Item;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Maps a target ID to its source IDs; Include and Exclude keep each list free of duplicates
    /// and never leave an empty list.
    /// </summary>
    private readonly ImmutableDictionary<Guid, Guid[]> _map;

    #endregion

    #region Constructors

    /// <summary>
    /// Create an empty Mixing Recipe.
    /// </summary>
    public MixingRecipe()
    {
      _map = ImmutableDictionary<Guid, Guid[]>.Empty;
    }

    /// <summary>
    /// Create a Mixing Recipe from an existing collection.
    /// </summary>
    /// <param name="map">Map of target ID's, to a list of source ID's.</param>
    public MixingRecipe(IDictionary<Guid, Guid[]> map)
    {
      if (map is null)
      {
        _map = ImmutableDictionary<Guid, Guid[]>.Empty;
        return;
      }

      // The arrays are shared with the caller's dictionary, not copied.
      _map = map.ToImmutableDictionary();
    }

    /// <summary>
    /// Create a Mixing Recipe from an existing collection.
    /// </summary>
    /// <param name="map">Map of target ID's, to a list of source ID's.</param>
    public MixingRecipe(ImmutableDictionary<Guid, Guid[]> map)
    {
      _map = map ?? ImmutableDictionary<Guid, Guid[]>.Empty;
    }

    private MixingRecipe(IReader reader)
    {
      // A count of zero or below gives an empty recipe; keys are read at "K"/"V" indices from 0 to
      // count - 1.
      var count = reader.Integer32("Count");
      if (count <= 0)
      {
        _map = ImmutableDictionary<Guid, Guid[]>.Empty;
        return;
      }

      var dict = new Dictionary<Guid, Guid[]>();
      for (int i = 0; i < count; i++)
      {
        var key = reader.Guid128(new Name("K", i));
        var values = reader.GuidArray(new Name("V", i));

        // A repeated key makes Add throw.
        dict.Add(key, values);
      }
      _map = dict.ToImmutableDictionary();
    }

    #endregion

    /// <inheritdoc />
    void IStorable.Store(IWriter writer)
    {
      // Entries with null or empty lists are skipped and the rest are numbered densely, so "Count"
      // always equals the number of pairs written.
      var count = 0;
      foreach (var kv in _map)
      {
        if (kv.Value.IsNullOrEmpty()) continue;
        writer.Guid128(new Name("K", count), kv.Key);
        writer.GuidArray(new Name("V", count), kv.Value);
        count++;
      }

      writer.Integer32("Count", count);
    }


    /// <summary>
    /// Include the given source in the set of data that is to be mixed into the target parameter.
    /// </summary>
    public MixingRecipe Include(Guid source, Guid target)
    {
      if (_map.TryGetValue(target, out var sources))
      {
        // Including a source that is already present returns the same instance.
        if (sources.FirstIndexOf(source) >= 0) return this;

        return new MixingRecipe(_map.SetItem(target, sources.Append(source)));
      }

      return new MixingRecipe(_map.Add(target, new[] {source}));
    }

    /// <summary>
    /// Exclude the given source from the set of data that is to be mixed into the target parameter.
    /// </summary>
    public MixingRecipe Exclude(Guid source, Guid target)
    {
      if (_map.TryGetValue(target, out var sources))
      {
        var index = sources.FirstIndexOf(source);
        if (index < 0) return this;

        // Removing the last source removes the whole key rather than keeping an empty array.
        if (sources.Length == 1)
          return new MixingRecipe(_map.Remove(target));

        return new MixingRecipe(_map.SetItem(target, sources.RemoveAt(index)));
      }

      return this;
    }

    /// <summary>
    /// Get a list of ID's that are used to populate the given target parameter.
    /// </summary>
    public Guid[] Sources(Guid target)
    {
      // Returns null when the target has no entry.
      _map.TryGetValue(target, out var ids);
      return ids;
    }

    /// <summary>
    /// Scans through all source and target ID's in this recipe and replaces them with new ID's if they are
    /// present in the map. If no ID's are found that match, the same object will be returned. If any ID's
    /// are found and changed, a new recipe will be returned.
    /// </summary>
    public MixingRecipe ModifyIds(Dictionary<Guid, Guid> map)
    {
      var modified = false;
      Guid Map(Guid id)
      {
        if (map.TryGetValue(id, out var newId))
        {
          modified = true;
          return newId;
        }

        return id;
      }

      var newMap = new Dictionary<Guid, Guid[]>();
      foreach (var kv in _map)
      {
        var newKey = Map(kv.Key);

        // Arrays are copied before remapping so the original recipe is never changed.
        var newValue = kv.Value.Duplicate();
        for (int i = 0; i < newValue.Length; i++)
        {
          newValue[i] = Map(newValue[i]);
        }

        // If two keys map to the same new ID, Add throws.
        newMap.Add(newKey, newValue);
      }

      // The new map is thrown away when nothing matched, keeping reference equality for unchanged
      // recipes.
      if (!modified) return this;

      return new MixingRecipe(newMap);
    }
  }

  /// <summary>
  /// Provides extension methods to the <see cref="MixingRecipe"/> and also to
  /// the <see cref="MixingBehaviour"/> enums.
  /// </summary>
  public static class MixingRecipeExtensions
  {
    private static readonly int[] EmptyTable = new int[0];

    /// <summary>
    /// Create a lookup table that converts from the indices of each output parameter into the indices of
    /// the input parameters that should be mixed into it. This method requires a '<see cref="MixingRecipe"/>'
    /// that details exactly which inputs should be mixed into which outputs.
    /// </summary>
    /// <param name="recipe">Describes the desired relationship between inputs and outputs.</param>
    /// <param name="parameters">Metadata about the current component arrangement.</param>
    /// <returns>Two dimensional array of integers.</returns>
    /// <remarks>The array will be N by M, where N is the number of output parameters, and M is the number of
    /// input parameters</remarks>
    public static int[][] ToLookupTable(this MixingRecipe recipe, ComponentParameters parameters)
    {
      // A null recipe means no mixing: every output gets an empty row.
      if (recipe is null) return CreateNoneMixingTable(parameters);

      var table = new int[parameters.OutputCount][];
      for (int i = 0; i < table.Length; i++)
      {
        var ids = recipe.Sources(parameters.Output(i).InstanceId);
        if (ids.IsNullOrEmpty())
        {
          table[i] = EmptyTable;
          continue;
        }

        var inputs = ids.Convert(id => parameters.IndexOfInput(id));
        // Remove those indices that are not found in the parameters collection,
        // This can happen because parameters might be removed.
        table[i] = inputs.RemoveAll(-1);
      }
      return table;
    }

    /// <summary>
    /// Create a lookup table that converts from the indices of each output parameter into the indices of
    /// the input parameters that should be mixed into it. This method will not accept <see cref="MixingBehaviour.User"/>.
    /// </summary>
    /// <param name="behaviour">Describes the special behaviour.</param>
    /// <param name="parameters">Metadata and parameters collection.</param>
    /// <returns>Two dimensional array of integers.</returns>
    /// <remarks>The array will be N by M, where N is the number of output parameters, and M is the number of
    /// input parameters</remarks>
    public static int[][] ToLookupTable(this MixingBehaviour behaviour, ComponentParameters parameters)
    {
      // User needs the recipe overload; values outside the enum are rejected.
      switch (behaviour)
      {
        case MixingBehaviour.None:
          return CreateNoneMixingTable(parameters);

        case MixingBehaviour.Full:
          return CreateFullMixingTable(parameters);

        case MixingBehaviour.Default:
          return CreateDefaultMixingTable(parameters);
        
        case MixingBehaviour.User:
          throw new ArgumentException("If you wish to create the lookup table for a user mixig recipe, you must use the overload of this method.");

        default:
          throw new InvalidOperationException($"'{behaviour}' is not a known mixing behaviour.");
      }
    }

    private static int[][] CreateNoneMixingTable(ComponentParameters parameters)
    {
      var lut = new int[parameters.OutputCount][];
      for (var i = 0; i < lut.Length; i++)
      {
        // always the same, so we re-use the same instance
        lut[i] = EmptyTable;
      }
      return lut;
    }
    private static int[][] CreateFullMixingTable(ComponentParameters parameters)
    {
      // One array of all input indices, for example 0, 1, 2 for three inputs, is shared by every
      // row, so callers must not change rows.
      var num = 0.ArrayTo(parameters.InputCount);
      var lut = new int[parameters.OutputCount][];
      for (var i = 0; i < lut.Length; i++)
      {
        // always the same, so we re-use the same instance.
        lut[i] = num;
      }

      return lut;
    }
    private static int[][] CreateDefaultMixingTable(ComponentParameters parameters)
    {
      var lut = new int[parameters.OutputCount][];
      for (var i = 0; i < lut.Length; i++)
      {
        var arr = new int[parameters.InputCount];
        for (var j = 0; j < parameters.InputCount; j++)
        {
          if (MixingRecipe.DefaultConnection(parameters.Input(j), parameters.Output(i)))
            arr[j] = j;
          else
            arr[j] = -1;
        }

        // Dropping the -1 markers gives ascending input indices; with inputs 0 and 2 allowed, [0,
        // -1, 2] becomes [0, 2].
        lut[i] = arr.RemoveAll(-1);
      }

      return lut;
    }
  }
}
