/*
 * Stores a mixing recipe as an immutable map from each output's id to the ids of the inputs that
 * feed it. Include and Exclude return new instances, or the same instance when nothing changes.
 * The factory methods build a recipe from a component's parameters: none, all pairs, or only the
 * pairs that pass DefaultConnection. Storage writes dense numbered key/value pairs followed by a
 * count, and the reader uses that count to read the pairs back.
 */
namespace Grasshopper2.Components;

using System;
using System.Collections.Generic;
using GrasshopperIO;
using Parameters;
using Extensions;
using System.Collections.Immutable;

/// <summary>
/// A mixing recipe represents the possible ways to 'Connect' inputs and outputs.
/// </summary>
public sealed class MixingRecipe : IStorable
{

    /// <summary>
    /// Keys are target (output) ids and values are source (input) ids. Exclude removes a key when
    /// its last source goes, so an existing entry normally holds at least one source.
    /// </summary>
    private readonly ImmutableDictionary<Guid,Guid[]> _map;

    #region Factory Methods

    public static MixingRecipe CreateEmptyRecipe(ComponentParameters parameters)
    {
        return new MixingRecipe();
    }

    public static MixingRecipe CreateDefaultRecipe(ComponentParameters parameters)
    {
        var recipe = new MixingRecipe();

        for (var o = 0; o < parameters.OutputCount; o++) //Just use looping to make yield style setup easier
        {
            for (var i = 0; i < parameters.InputCount; i++)
            {
                var input = parameters.Input(i);
                var output = parameters.Output(o);

                if (DefaultConnection(input,output))
                {
                    recipe = recipe.Include(input.InstanceId, output.InstanceId);
                }
            }
        }
        return recipe;
    }

    public static MixingRecipe CreateFullRecipe(ComponentParameters parameters)
    {
        var recipe = new MixingRecipe();

        for (var o = 0; o < parameters.OutputCount; o++) //Just use looping to make yield style setup easier
        {
            for (var i = 0; i < parameters.InputCount; i++)
            {
                var input = parameters.Input(i);
                var output = parameters.Output(o);
                recipe = recipe.Include(input.InstanceId, output.InstanceId);
            }
        }
        return recipe;
    }

    /// <summary>
    /// A pair is connected when either side has item access. An item input with a list output is
    /// connected; a list input with a list output is not.
    /// </summary>
    internal static bool DefaultConnection(IParameter input, IParameter output)
    {
        return input.Access == Access.Item || output.Access == Access.Item;
    }

    #endregion

    #region Constructors

  

    public MixingRecipe()
    {
        _map = ImmutableDictionary<Guid, Guid[]>.Empty;
    }

    public MixingRecipe(IDictionary<Guid, Guid[]> map)
    {
        if (map is null)
        {
            _map = ImmutableDictionary<Guid, Guid[]>.Empty;
            return;
        }
        _map = map.ToImmutableDictionary();
    }

    public MixingRecipe(ImmutableDictionary<Guid, Guid[]> map)
    {
        _map = map ?? ImmutableDictionary<Guid, Guid[]>.Empty;
    }

    private MixingRecipe(IReader reader)
    {
        // A count of zero or less gives an empty recipe. Otherwise the pairs K0/V0 through
        // K(count-1)/V(count-1) are read, and a repeated key makes Dictionary.Add throw.
        var count = reader.Integer32((Name)"Count");
        if (count <= 0)
        {
            _map = ImmutableDictionary<Guid, Guid[]>.Empty;
            return;
        }
        
        var map = new Dictionary<Guid, Guid[]>();
        for (var i = 0; i < count; i++)
        {
            var key = reader.Guid128(new Name("K",i));
            var value = reader.GuidArray(new Name("V",i));
            map.Add(key,value);
        }

        _map = map.ToImmutableDictionary();
    }

    void IStorable.Store(IWriter writer)
    {
        var count = 0;
        foreach (var kv in _map)
        {
            // Entries that are null or empty are skipped without using up an index, so the written
            // names stay dense from 0 and match the count written afterwards.
            if(kv.Value.IsNullOrEmpty()) continue;
            writer.Guid128(new Name("K",count),kv.Key);
            writer.GuidArray(new Name("V",count),kv.Value);
            count++;
        }
        writer.Integer32((Name)"Count", count);
    }

    #endregion


    #region Methods

    public MixingRecipe Include(Guid source, Guid target)
    {
        if (_map.TryGetValue(target, out var array))
        {
            // Adding a source that is already present returns this instance, so sources are never
            // duplicated; new sources go at the end of the array.
            if (array.FirstIndexOf(source) >= 0) return this;
            return new MixingRecipe(_map.SetItem(target, array.Append(source)));
        }
        else
        {
            return new MixingRecipe(_map.Add(target, new[] { source }));
        }
    }

    public MixingRecipe Exclude(Guid source, Guid target)
    {
        if (_map.TryGetValue(target, out var array))
        {
            var i = array.FirstIndexOf(source);
            if (i < 0) return this;
            // Removing the only source drops the target's key, so Sources later returns null for
            // it.
            if (array.Length == 1) return new MixingRecipe(_map.Remove(target));
            return new MixingRecipe(_map.SetItem(target, array.RemoveAt(i)));
        }
        else
        {
            return this;
        }
    }

    /// <summary>
    /// Returns null when the target has no entry, so callers must handle null as well as empty.
    /// </summary>
    public Guid[]? Sources(Guid target)
    {
        _map.TryGetValue(target, out var array);
        return array;
    }

    /// <summary>
    /// Creates a new version of this recipe, with all input and output ids replaced according to the given map. If no ids were replaced, returns this instance.
    /// </summary>
    public MixingRecipe ModifyIds(Dictionary<Guid, Guid> map)
    {
        var modified = false;

        Guid Map(Guid id)
        {
            if (map.TryGetValue(id, out var other))
            {
                modified = true;
                return other;
            }

            return id;
        }

        var dict = new Dictionary<Guid, Guid[]>();
        foreach (var kv in _map)
        {
            var key = Map(kv.Key);
            // The array is duplicated before ids are remapped so this instance's arrays stay
            // unchanged. Two keys that map to the same id would make dict.Add throw.
            var val = kv.Value.Duplicate();
            for (var i = 0; i < val.Length; i++) val[i] = Map(val[i]);
            dict.Add(key, val);
        }

        return modified ? new MixingRecipe(dict) : this;
    }
    #endregion
}
