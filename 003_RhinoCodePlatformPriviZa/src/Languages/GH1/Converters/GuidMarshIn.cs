/*
 * Walks incoming values through the same container shapes as the outgoing converters. At each leaf
 * it first applies the optional inner converter, then replaces geometry or a Point3d with the id
 * it receives when added to the proxy document's object table. Containers are rebuilt as new
 * lists, dictionaries and DataTree<object> instances, so the input containers are not changed, but
 * every marshalled leaf adds an object to the proxy. The public Cast only checks the direction and
 * starts the recursion at depth zero; the private Cast dispatches by expand kind, and the TryMarsh
 * helpers recurse back into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Marshals any live objects to guids during parameter passing.
  /// This is especially helpful when we load files that have a CPython
  /// component that runs code from IronPython and expects guids instead
  /// of live objects via marshalling.
  /// There should be zero impact if no such component is involved.
  /// However, this will supersede any other incoming conversion. 
  /// </summary>
  internal sealed partial class GuidMarshIn : ParamValueConverter
  {
    readonly ProxyDocument _proxy;
    /// <summary>
    /// Cached from the proxy at construction; every leaf id comes from this table.
    /// </summary>
    readonly ProxyObjectTable _proxyObjs;
    readonly IParamValueConverter _converter;
    /// <summary>
    /// Set together with _converter; when false, leaves go straight to guid marshalling.
    /// </summary>
    readonly bool _hasConverter;
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("7595b344-0721-43b3-9525-411a098e0ae9"), "Guid Input Marshaller", "teltera.converter.gh1");

    /// <summary>
    /// The base target type is Guid; the public constructor replaces it with the inner converter's
    /// target type and name.
    /// </summary>
    GuidMarshIn(ProxyDocument proxy) : base(Identity, new ParamType(typeof(Guid)))
    {
      if (proxy == null)
        throw new ArgumentNullException(nameof(proxy));

      _proxy = proxy;
      _proxyObjs = _proxy.Objects;

      Category = "Data Structures";
      Description = "Marshalls Rhino objects into guids";
    }

    public GuidMarshIn(ProxyDocument proxy, IParamValueConverter converter) : this(proxy)
    {
      if (converter == null)
        throw new ArgumentNullException(nameof(converter));

      _converter = converter;
      _hasConverter = true;
      TargetType = converter.TargetType;
      TypeName = converter.TypeName;
    }


    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      ParamConverterException.AssertIncoming(this, direction);
      return Cast(data, 0, out target);
    }

    bool Cast(object data, int depth, out object target)
    {
      // Expansion is forced on here, with no flag to turn it off.
      switch (ConverterUtils.GetExpandKind(data, true))
      {
        case ExpandKind.GH_Struct:
          if (TryMarshStructure((IGH_Structure)data, depth + 1, out var struTree))
          {
            target = struTree;
            return true;
          }
          break;
        case ExpandKind.GH_DataTree:
          if (TryMarshTree((IGH_DataTree)data, depth + 1, out var dataTree))
          {
            target = dataTree;
            return true;
          }
          break;
        case ExpandKind.Dictionary:
          if (TryMarshDictionary((IDictionary)data, depth + 1, out var marshDict))
          {
            target = marshDict;
            return true;
          }
          break;
        case ExpandKind.Enumerable:
          if (TryMarshEnumerable((IEnumerable)data, depth + 1, out var marshEnumer))
          {
            target = marshEnumer;
            return true;
          }
          break;
        case ExpandKind.Item:
        default:
          // The inner converter runs first, so its output is what gets marshalled; a refusal
          // throws instead of falling back to the raw value.
          if (_hasConverter)
          {
            if (_converter.Cast(ConvertDirection.Incoming, data, out object converted))
            {
              data = converted;
            }
            else
            {
              throw new ParamConvertException(data?.GetType(), _converter);
            }
          }
          // Values that are neither geometry nor Point3d, such as numbers or text, are returned
          // unchanged.
          if (TryMarshToGuid(data, out Guid guid))
          {
            target = guid;
            return true;
          }
          break;
      }

      target = data;
      return true;
    }

    bool TryMarshEnumerable(IEnumerable enumerable, int depth, out IEnumerable<object> marshEnumer)
    {
      marshEnumer = default;
      List<object> piece = new List<object>();

      foreach (object o in enumerable)
      {
        if (Cast(o, depth + 1, out object marshedPart))
        {
          piece.Add(marshedPart);
          continue;
        }
        // add the item anyway if it's not marshaled.
        piece.Add(o);
      }
      marshEnumer = piece;
      return true;
    }

    bool TryMarshDictionary(IDictionary dictionary, int depth, out IDictionary<object, object> marshDict)
    {
      marshDict = default;
      Dictionary<object, object> piece = new Dictionary<object, object>();

      foreach (object key in dictionary.Keys)
      {
        object pairKey = key;
        object pairValue = dictionary[pairKey];

        bool keyMarshed = Cast(pairKey, depth + 1, out object marshedKey);
        if (keyMarshed)
        {
          pairKey = marshedKey;
        }

        // A key that marshals to null drops its entry, and keys that become equal overwrite each
        // other, with the last one kept.
        if (pairKey != null)
        {
          bool valueMarshed = Cast(pairValue, depth + 1, out object marshedValue);
          if (valueMarshed)
          {
            pairValue = marshedValue;
          }
          piece[pairKey] = pairValue;
        }
      }
      marshDict = piece;
      return true;
    }


    bool TryMarshStructure(IGH_Structure structure, int depth, out IGH_DataTree tree)
    {
      tree = null;
      // Only GH_Structure<IGH_Goo> is rebuilt. Its leaves are goo wrappers rather than
      // GeometryBase, so they become ids only if the inner converter yields raw geometry or a
      // Point3d.
      if (typeof(GH_Structure<IGH_Goo>).IsAssignableFrom(structure.GetType()))
      {
        var gTree = new DataTree<object>();
        var _ = (GH_Structure<IGH_Goo>)structure;
        var branchCount = _.PathCount;
        for (int i = 0; i < branchCount; i++)
        {
          GH_Path path = _.get_Path(i);
          IList<IGH_Goo> pathBranches = _.get_DataList(i);
          if (TryMarshEnumerable(pathBranches, depth + 1, out var branchEnumer))
          {
            // EnsurePath keeps the path present in the output even when the branch has no items.
            gTree.EnsurePath(path);
            foreach (object item in branchEnumer)
            {
              gTree.Add(item, path);
            }
            continue;
          }
          return false;
        }
        tree = gTree;
        return true;
      }
      return false;
    }

    bool TryMarshTree(IGH_DataTree dataTree, int depth, out IGH_DataTree tree)
    {
      tree = null;
      if (typeof(DataTree<object>).IsAssignableFrom(dataTree.GetType()))
      {
        var gTree = new DataTree<object>();
        var _ = (DataTree<object>)dataTree;
        var branchCount = _.BranchCount;
        for (int i = 0; i < branchCount; i++)
        {
          GH_Path path = _.Path(i);
          IList<object> pathBranches = _.Branch(i);
          if (TryMarshEnumerable(pathBranches, depth + 1, out var marshEnumer))
          {
            gTree.AddRange(marshEnumer, path);
            continue;
          }
          return false;
        }
        tree = gTree;
        return true;
      }
      return false;
    }

    bool TryMarshToGuid(object input, out Guid id)
    {
      id = default;
      // The dynamic cast defers the choice of __InternalAdd overload to run time, so the overload
      // for the concrete geometry type is chosen.
      if (input is GeometryBase)
      {
        id = _proxyObjs.__InternalAdd((dynamic)input);
        return true;
      }
      if (input is Point3d pt)
      {
        id = _proxyObjs.AddPoint(pt);
        return true;
      }
      return false;
    }
  }
}
