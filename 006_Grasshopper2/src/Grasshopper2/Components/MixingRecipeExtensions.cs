using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.Components;

/// <summary>
/// Extension methods on the assoc. types which are useful for conversions.
/// </summary>
public static class MixingRecipeExtensions
{

    private static readonly int[] EmptyTable = Array.Empty<int>();

    /// <summary>
    /// Creates a lookup table from this recipe and the given parameters.
    /// </summary>
    public static int[][] ToLookupTable(this MixingRecipe recipe, ComponentParameters parameters)
    {
        // A null recipe is treated like MixingBehaviour.None: every output gets an empty table.
        if (recipe is null) return CreateNoneMixingTable(parameters);

        var table = new int[parameters.OutputCount][];
        for (var i = 0; i < table.Length; i++) //output loop
        {
            var sIds = recipe.Sources(parameters.Output(i).InstanceId); //Get input indices for this output
            if (sIds.IsNullOrEmpty())
            {
                table[i] = EmptyTable;
                continue;
            }

            // Source ids are turned into input indices; ids with no matching input come back as -1
            // and are dropped. For example, sources {A, gone, C} with A at 0 and C at 2 give [0,
            // 2].
            var indices = sIds.Convert(id => parameters.IndexOfInput(id));
            table[i] = indices.RemoveAll(-1);
        }

        return table;
    }

    /// <summary>
    /// Creates a lookup table for the given parameters and mixing behaviour.
    /// </summary>
    public static int[][] ToLookupTable(this MixingBehaviour behaviour, ComponentParameters parameters) => behaviour switch
    {
        MixingBehaviour.None => CreateNoneMixingTable(parameters),
        MixingBehaviour.Full => CreateFullMixingTable(parameters),
        MixingBehaviour.Default => CreateDefaultMixingTable(parameters),
        MixingBehaviour.User => throw new ArgumentException("If you wish to create the lookup table for a user mixig recipe, you must use the overload of this method."),
        _ => throw new InvalidOperationException($"'{behaviour}' is not a known mixing behaviour.")
    };

    /// <summary>
    /// Creates a table with all empty entries.
    /// </summary>
    private static int[][] CreateNoneMixingTable(ComponentParameters parameters)
    {
        var table = new int[parameters.OutputCount][];
        for (var o = 0; o < table.Length; o++) table[o] = EmptyTable; // All fields are empty.
        return table;
    }

    /// <summary>
    /// Creates a table where every output uses all input indices. Do not mutate the resulting table.
    /// </summary>
    private static int[][] CreateFullMixingTable(ComponentParameters parameters)
    {
        var table = new int[parameters.OutputCount][];
        // Every row is the same array instance, holding 0 to InputCount-1, so writing to one row
        // changes them all.
        var ids = 0.ArrayTo(parameters.InputCount);
        for (var o = 0; o < table.Length; o++) table[o] = ids; //All fields are identical.
        return table;
    }

    /// <summary>
    /// Creates a table based on the default mixing procedure.
    /// </summary>
    private static int[][] CreateDefaultMixingTable(ComponentParameters parameters)
    {
        var table = new int[parameters.OutputCount][];
        for (int o = 0; o < table.Length; o++)
        {
            var a = new int[parameters.InputCount];
            for (int i = 0; i < parameters.InputCount; i++)
            {
                if (MixingRecipe.DefaultConnection(parameters.Input(i), parameters.Output(o)))
                {
                    a[i] = i;
                }
                else
                {
                    a[i] = -1;
                }
            }
            // Marks unconnected inputs with -1 and then strips them, leaving the ascending indices
            // of connected inputs; for example [0, -1, 2] becomes [0, 2].
            table[o] = a.RemoveAll(-1);
        }

        return table;
    }

}
