/*
 * Applies a wrapped item converter to outgoing values and rebuilds any containers around them.
 * Grasshopper structures and data trees become new DataTree<object> instances, dictionaries become
 * Dictionary<object, object>, and other enumerables become List<object>. The public Cast first
 * offers the whole value to the wrapped converter's list conversion; if that succeeds, the result
 * is still walked, but its leaves are not converted again. The private Cast picks a branch by
 * expand kind, and each TryExpand helper calls back into it for every element, so nesting of any
 * depth is handled by recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  public sealed class ExpandConverter : ParamValueConverter
  {
    /// <summary>
    /// Called for each leaf item; if it also implements IRhinoListConverter, it is offered the
    /// whole value first.
    /// </summary>
    readonly IParamValueConverter _converter;
    readonly bool _expands;

    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("b2d0b2d0-393b-4814-a84b-7e6cb71fefb4"), "Expand Converter", "teltera.converter.gh1");

    /// <summary>
    /// The converter is required because leaf items are handed to it without a null check.
    /// </summary>
    public ExpandConverter(IParamValueConverter converter, bool expands) : base(Identity, ParamType.Any)
    {
      if (converter == null)
        throw new ArgumentNullException(nameof(converter));

      _converter = converter;
      _expands = expands;
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      ParamConverterException.AssertOutgoing(this, direction);

      // isIterator becomes the convert flag: true sends leaves through the item converter, and it
      // turns false after a successful list conversion so the converted result is only walked.
      bool isIterator = true;
      if (ConverterUtils.TryConvertRhinoList(_converter as IRhinoListConverter, direction, data, out object converted))
      {
        data = converted;
        isIterator = false;
      }
      return Cast(data, 0, isIterator, out target);
    }

    /// <summary>
    /// Either returns true or throws, so callers always get a usable target. When no branch
    /// applies, for example a GH_Structure of a type other than GH_Guid, the input itself is
    /// returned unchanged.
    /// </summary>
    bool Cast(object data, int depth, bool convert, out object target)
    {
      switch (ConverterUtils.GetExpandKind(data, _expands))
      {
        case ExpandKind.GH_Struct:
          if (TryExpandTree((IGH_Structure)data, depth + 1, convert, out var expTree))
          {
            target = expTree;
            return true;
          }
          break;
        case ExpandKind.GH_DataTree:
          if (TryExpandTree((IGH_DataTree)data, depth + 1, convert, out var dataExpTree))
          {
            target = dataExpTree;
            return true;
          }
          break;
        case ExpandKind.Dictionary:
          if (TryExpandDictionary((IDictionary)data, depth + 1, convert, out var expDict))
          {
            target = expDict;
            return true;
          }
          break;
        case ExpandKind.Enumerable:
          if (TryExpandEnumerable((IEnumerable)data, depth + 1, convert, out var expEnumer))
          {
            target = expEnumer;
            return true;
          }
          break;
        case ExpandKind.Item:
        default:
          // With convert false, items pass through as they are; with it true, a refusal from the
          // converter is an error rather than a silent pass-through.
          if (convert)
          {
            if (_converter.Cast(ConvertDirection.Outgoing, data, out target))
              return true;

            throw new ParamConvertException(data?.GetType(), _converter);
          }
          break;
      }

      target = data;
      return true;
    }

    bool TryExpandEnumerable(IEnumerable enumerable, int depth, bool convert, out IEnumerable<object> expandedEnumer)
    {
      expandedEnumer = default;
      List<object> piece = new List<object>();

      // Depth grows by two per nesting level: the caller already added one, and each element
      // recurses at depth + 1.
      foreach (object o in enumerable)
      {
        if (Cast(o, depth + 1, convert, out object exp))
        {
          piece.Add(exp);
          continue;
        }
        // add the item anyway if it's not expanded
        piece.Add(o);
      }
      expandedEnumer = piece;
      return true;
    }

    bool TryExpandDictionary(IDictionary dictionary, int depth, bool convert, out IDictionary<object, object> expandedDict)
    {
      expandedDict = default;
      Dictionary<object, object> piece = new Dictionary<object, object>();

      // Keys are converted too. A key that converts to null drops its entry, and keys that convert
      // to equal values collapse into one, with the later one in enumeration order winning.
      foreach (object key in dictionary.Keys)
      {
        object pairKey = key;
        object pairValue = dictionary[pairKey];

        bool keyExtraction = Cast(pairKey, depth + 1, convert, out object exKey);
        if (keyExtraction)
        {
          pairKey = exKey;
        }

        if (pairKey != null)
        {
          bool valueExtraction = Cast(pairValue, depth + 1, convert, out object exValue);
          if (valueExtraction)
          {
            pairValue = exValue;
          }
          piece[pairKey] = pairValue;
        }
      }
      expandedDict = piece;
      return true;
    }

    bool TryExpandTree(IGH_Structure structure, int depth, bool convert, out IGH_DataTree expandedTree)
    {
      expandedTree = null;
      // Only GH_Structure<GH_Guid> is rebuilt; any other structure makes this return false, and
      // the caller then returns the structure as it is.
      if (typeof(GH_Structure<GH_Guid>).IsAssignableFrom(structure.GetType()))
      {
        var gTree = new DataTree<object>();
        GH_Structure<GH_Guid> _ = (GH_Structure<GH_Guid>)structure;
        for (int i = 0; i < _.PathCount; i++)
        {
          GH_Path path = _.get_Path(i);
          IList<GH_Guid> branches = _.get_DataList(i);
          if (TryExpandEnumerable(branches, depth + 1, convert, out var expEnum))
          {
            // Each branch keeps its original path, so the output tree has the same paths as the
            // input.
            gTree.AddRange(expEnum, path);
            continue;
          }
          return false;
        }
        expandedTree = gTree;
        return true;
      }
      return false;
    }

    bool TryExpandTree(IGH_DataTree dataTree, int depth, bool convert, out IGH_DataTree expandedTree)
    {
      expandedTree = null;
      // IsAssignableFrom on the closed generic type admits only DataTree<object> or a subclass; a
      // DataTree<Curve>, for example, fails here and passes through unexpanded.
      if (typeof(DataTree<object>).IsAssignableFrom(dataTree.GetType()))
      {
        var gTree = new DataTree<object>();
        DataTree<object> _ = (DataTree<object>)dataTree;
        for (int i = 0; i < _.BranchCount; i++)
        {
          GH_Path path = _.Path(i);
          IList<object> branches = _.Branch(i);
          if (TryExpandEnumerable(branches, depth + 1, convert, out var expEnum))
          {
            gTree.AddRange(expEnum, path);
            continue;
          }
          return false;
        }
        expandedTree = gTree;
        return true;
      }
      return false;
    }
  }
}
