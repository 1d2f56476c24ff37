using System;
using System.Collections.Generic;
using System.Linq;
using DataComponents.Tree;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using static Grasshopper2.Prose;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree
{
  // The IO attribute guarantees this component's data will remain usable in the future.
  [IoId("00000000-a7a9-4f57-a120-fc0b74bfb7e6")]
  [Author("ObleDor")]
  public sealed class GraftByKey : Component
  {
    public GraftByKey()
      : base(new Nomen("Graft By Key", "Graft all lists in a tree by moving values with shared keys into their own lists.", "Data", "Tree", 20, Rank.Obscure))
    {
    }

    public GraftByKey(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var l = inputs.AddGeneric("Lists", "Ls", "Lists to graft.", Access.Twig);
      l.Set(new object?[] { "apple", "apricot", "banana", "blueberry", "cherry", "anchovy" });

      var k = inputs.AddGeneric("Keys", "Ks", "Keys for item grouping.", Access.Twig);
      k.Set(new object?[] { 1, 1, 2, 2, 3, 1 });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Tree", "Tr", "Grafted tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      access.GetITwig(1, out ITwig key);
      // The key list must have as many leaves as the value list, so that index i pairs a key with
      // a value.
      access.VerifyEqualTwigLeafCount(list, key, "list", "keys");


      // Default to bit-wise equality for all null entries. Removing them allows us to assume all remaining entries are non-null.
      // Remove the entries from the list aswell, to preserve matching indices.
      if (key.NullCount > 0)
      {
        // One mask is applied to both lists, so the keys and values stay aligned by index.
        bool[] pattern = key.ToNullArray(ToArrayMethod.Always);
        list = list.RemovePattern(pattern, RemovalMethod.RemoveWhenTrue);
        key = key.RemovePattern(pattern, RemovalMethod.RemoveWhenTrue);
      }

      ITree output;
      // Lets just try to get something useful here.
      if (key.Constraint == typeof(int) ||
          key.Constraint == typeof(double) ||
          key.Constraint == typeof(bool) ||
          key.Constraint == typeof(Path) ||
          key.Constraint == typeof(string))
      {
        // Fast paths of all primatives, because we trust their equality/hash comparers
        output = Graft(list.Pears.ToArray(), key.Items.ToArray());
      }
      else
      {
        // Convert them all to text.
        Text[] textKeys = new Text[key.LeafCount];
        for (int i = 0; i < key.LeafCount; ++i)
        {
          Text? text = null;
          var thing = key.ItemAt(i);
          ITypeAssistant? assistant = TypeAssistantServer.FindByValue(thing);
          if (assistant is not null) text = assistant.Text(thing);
          // Without a type assistant, ToString is used, so values with equal text fall into the
          // same group.
          text ??= (Text)thing.ToString()!;
          textKeys[i] = text;
        }
        output = Graft(list.Pears.ToArray(), textKeys);
      }
      access.SetTree(0, output);
    }

    /// <summary>
    /// Requires list and keys to have the same length and no null keys, since a Dictionary rejects
    /// null. Groups keep the input order of their items.
    /// </summary>
    public static ITree Graft<T>(IPear?[] list, T[] keys)
    {
      // Get all unique groupings
      var keyed = new Dictionary<T, List<IPear?>>();
      for (int i = 0; i < keys.Length; ++i)
      {
        T key = keys[i];
        IPear? value = list[i];
        if (!keyed.TryGetValue(key, out List<IPear?>? pears))
        {
          pears = new List<IPear?>();
          keyed.Add(key, pears);
        }
        pears.Add(value);
      }

      // Sort our unique hits
      T[] dictKeys = keyed.Keys.ToArray();
      List<IPear?>[] dictVals = keyed.Values.ToArray();
      // Groups are ordered by sorted key, so T must be comparable or Array.Sort throws.
      Array.Sort(dictKeys, dictVals);

      // Assemble the tree, using ints as the branch segments
      Path[] paths = new Path[dictKeys.Length];
      ITwig[] twigs = new ITwig[dictKeys.Length];

      for (int i = 0; i < dictKeys.Length; ++i)
      {
        // Groups are numbered {0}, {1} and so on by sorted position. The key values themselves do
        // not appear in the paths.
        paths[i] = new Path(i);
        twigs[i] = Garden.ITwigFromPears(dictVals[i]);
      }

      Paths p = new Paths(paths);
      return Garden.ITreeFromITwigs(p, twigs);
    }
  }
}
