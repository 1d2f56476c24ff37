/*
 * Works out which metadata a combined result should carry from the inputs that produced it.
 * PearsFromInputMap pairs each result mesh with the common metadata of the inputs listed for it in
 * the map. The CommonMeta overloads, over a list of pears or over a twig, return null when no
 * indexed input carries metadata and that input's metadata when exactly one does. Otherwise they
 * hand the same indices to MetaData.FindCommonData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace IntersectComponents.Regional
{
  static class BooleanMeta
  {
    /// <summary>
    /// map[i] lists the input indices behind results[i]; a null map, or one shorter than results,
    /// leaves those results with null indices and therefore null metadata.
    /// </summary>
    internal static Pear<Rhino.Geometry.Mesh>[] PearsFromInputMap(Rhino.Geometry.Mesh[] results, IList<IPear> inputs, int[][] map)
    {
      var output_pears = new Pear<Rhino.Geometry.Mesh>[results.Length];
      for (int i = 0; i < results.Length; i++)
      {
        int[] indices = null;
        if (map != null && i < map.Length)
          indices = map[i];
        output_pears[i] = Garden.Pear(results[i], CommonMeta(inputs, indices));
      }
      return output_pears;
    }

    /// <summary>
    /// Takes every input index from 0 to Count-1.
    /// </summary>
    internal static MetaData CommonMeta(IList<IPear> inputs) => CommonMeta(inputs, Enumerable.Range(0, inputs.Count));

    internal static MetaData CommonMeta(IList<IPear> inputs, IEnumerable<int> indices)
    {
      if (indices is null)
        return null;

      // Note - the lack of a collection with a Count() method probably holds us a bit back in this area
      int type_count = 0;
      MetaData meta = null;
      foreach (int index in indices)
      {
        // Indices outside the input list are skipped instead of throwing.
        if (index < 0 || index >= inputs.Count)
          continue;

        if (Pear.HasMeta(inputs[index]))
        {
          // type_count only has to tell zero, one and several apart; with exactly one, that
          // input's metadata is returned without calling FindCommonData.
          type_count++;
          meta = inputs[index].Meta;
        }
      }
      if (type_count == 0)
        return null;
      if (type_count == 1)
        return meta;

      IEnumerable<MetaName> names = default;
      return MetaData.FindCommonData(inputs, indices, out names);
    }

    internal static MetaData CommonMeta(ITwig twig, IEnumerable<int> indices)
    {
      if (twig is null || indices is null)
        return null;
      // A twig with no metadata at all cannot yield any, so the per-leaf scan is skipped.
      if (twig.MetaCount == 0)
        return null;

      // Note - the lack of a collection with a Count() method probably holds us a bit back in this area
      int type_count = 0;
      MetaData meta = null;
      foreach (int index in indices)
      {
        if (index < 0 || index >= twig.LeafCount)
          continue;

        // Leaves whose metadata is null or empty do not count toward type_count.
        var mme = twig.MetaAt(index);
        if (!mme.IsNullOrEmpty())
        {
          type_count++;
          meta = mme;
        }
      }

      if (type_count == 0)
        return null;
      if (type_count == 1)
        return meta;

      IEnumerable<MetaName> names = default;
      return MetaData.FindCommonData(twig, indices, out names);
    }
  }
}
