/*
 * Turns outgoing ids back into the geometry held by the proxy document's object table, then
 * optionally runs an item converter, rebuilding lists, dictionaries and data trees around the
 * results. Cast reads the active Rhino document once and passes it through the recursion together
 * with a depth. Unlike the other converters, that depth is passed into GetExpandKind. An item that
 * is itself a ProxyDocument is emptied and its geometry is recursed as a new value, so a whole
 * proxy comes back as its contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  internal sealed partial class GuidMarshOut : ParamValueConverter
  {
    readonly ProxyDocument _proxy;
    readonly ProxyObjectTable _proxyObjs;

    readonly IParamValueConverter _converter;
    readonly bool _hasConverter;
    /// <summary>
    /// Together with depth, this decides how GetExpandKind classifies each value.
    /// </summary>
    readonly bool _expands;
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("439032f0-578a-4715-b44b-a1a36a4580f0"), "Guid Output Marshaller", "teltera.converter.gh1");

    public GuidMarshOut(ProxyDocument proxy, bool expands) : base(Identity, new ParamType(typeof(Rhino.DocObjects.RhinoObject)))
    {
      if (proxy == null)
        throw new ArgumentNullException(nameof(proxy));

      _proxy = proxy;
      _proxyObjs = _proxy.Objects;
      _hasConverter = false;
      _expands = expands;

      Category = "Data Structures";
      Description = "Marshalls guids into Rhino objects";

    }

    public GuidMarshOut(ProxyDocument proxy, IParamValueConverter converter, bool expands) : this(proxy, expands)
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
      ParamConverterException.AssertOutgoing(this, direction);

      // A successful list conversion turns convert off. Ids in the converted result are still
      // looked up, but they are not run through the item converter.
      bool isIterator = true;
      if (ConverterUtils.TryConvertRhinoList(_converter as IRhinoListConverter, direction, data, out var converted))
      {
        data = converted;
        isIterator = false;
      }
      var doc = Instances.ActiveRhinoDoc;
      return Cast(doc, data, 0, isIterator, out target);
    }

    bool Cast(RhinoDoc doc, object data, int depth, bool convert, out object target)
    {
      // Depth rises by two per nesting level: a top-level list is classified at 0, its helper
      // receives 1, and its elements are classified at 2.
      var kind = ConverterUtils.GetExpandKind(data, depth, _expands);
      switch (kind)
      {
        case ExpandKind.GH_Struct:
          if (TryMarshTree(doc, (IGH_Structure)data, depth + 1, convert, out var struTree))
          {
            target = struTree;
            return true;
          }
          break;
        case ExpandKind.GH_DataTree:
          if (TryMarshTree(doc, (IGH_DataTree)data, depth + 1, convert, out var dataTree))
          {
            target = dataTree;
            return true;
          }
          break;
        case ExpandKind.Dictionary:
          if (TryMarshDictionary(doc, (IDictionary)data, depth + 1, convert, out var marshDict))
          {
            target = marshDict;
            return true;
          }
          break;
        case ExpandKind.Enumerable:
          if (TryMarshEnumerable(doc, (IEnumerable)data, depth + 1, convert, out var marshEnumer))
          {
            target = marshEnumer;
            return true;
          }
          break;
        case ExpandKind.Item:
        default:
          if (data is ProxyDocument pd)
          {
            // The geometries are copied into an array before Clear, so the copy survives the
            // emptying of the proxy's table; the array is then classified afresh at depth + 1.
            var proxyObjs = pd.Objects.Geometries.OfType<GeometryBase>().ToArray();
            pd.Objects.Clear();
            return Cast(doc, proxyObjs, depth + 1, convert, out target);
          }

          // A Guid, a GH_Guid or a string that parses as a guid is swapped for the matching
          // geometry. An id with no match, or text that does not parse, stays as it was and still
          // goes on to the item converter step.
          if (data is Guid gid &&
              TryMarshFromGuid(doc, gid, out var output))
          {
            data = output;
          }
          else if (data is GH_Guid ggid &&
                   TryMarshFromGuid(doc, ggid.Value, out output))
          {
            data = output;
          }
          else if (data is string str &&
                   Guid.TryParse(str, out var guidStr) &&
                   TryMarshFromGuid(doc, guidStr, out output))
          {
            data = output;
          }
          // Conversion needs both the flag and an inner converter; a refusal throws rather than
          // passing the value through.
          if (convert &&
              _hasConverter)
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

    bool TryMarshEnumerable(RhinoDoc doc, IEnumerable enumerable, int depth, bool convert, out IEnumerable<object> marshEnumer)
    {
      marshEnumer = default;
      List<object> piece = new List<object>();

      foreach (object o in enumerable)
      {
        if (Cast(doc, o, depth + 1, convert, out object marshedPart))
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

    bool TryMarshDictionary(RhinoDoc doc, IDictionary dictionary, int depth, bool convert, out IDictionary<object, object> marshDict)
    {
      marshDict = default;
      Dictionary<object, object> piece = new Dictionary<object, object>();

      foreach (object key in dictionary.Keys)
      {
        object pairKey = key;
        object pairValue = dictionary[pairKey];

        bool keyMarshed = Cast(doc, pairKey, depth + 1, convert, out object marshedKey);
        if (keyMarshed)
        {
          pairKey = marshedKey;
        }

        // Keys go through the same id lookup; null keys are dropped, and colliding keys overwrite
        // earlier entries.
        if (pairKey != null)
        {
          bool valueMarshed = Cast(doc, pairValue, depth + 1, convert, out object marshedValue);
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

    bool TryMarshTree(RhinoDoc doc, IGH_Structure structure, int depth, bool convert, out IGH_DataTree marshTree)
    {
      marshTree = null;
      // Only GH_Structure<GH_Guid> is rebuilt, each branch under its original path; other
      // structures come back unchanged from Cast.
      if (typeof(GH_Structure<GH_Guid>).IsAssignableFrom(structure.GetType()))
      {
        var gTree = new DataTree<object>();
        var _ = (GH_Structure<GH_Guid>)structure;
        for (int i = 0; i < _.PathCount; i++)
        {
          GH_Path path = _.get_Path(i);
          IList<GH_Guid> branches = _.get_DataList(i);
          if (TryMarshEnumerable(doc, branches, depth + 1, convert, out var mEnum))
          {
            gTree.AddRange(mEnum, path);
            continue;
          }
          return false;
        }
        marshTree = gTree;
        return true;
      }
      return false;
    }

    bool TryMarshTree(RhinoDoc doc, IGH_DataTree dataTree, int depth, bool convert, out IGH_DataTree marshTree)
    {
      marshTree = null;
      // Limited to DataTree<object> or a subclass; other generic trees pass through as they are.
      if (typeof(DataTree<object>).IsAssignableFrom(dataTree.GetType()))
      {
        var gTree = new DataTree<object>();
        var _ = (DataTree<object>)dataTree;
        for (int i = 0; i < _.BranchCount; i++)
        {
          GH_Path path = _.Path(i);
          IList<object> branches = _.Branch(i);
          if (TryMarshEnumerable(doc, branches, depth + 1, convert, out var mEnum))
          {
            gTree.AddRange(mEnum, path);
            continue;
          }
          return false;
        }
        marshTree = gTree;
        return true;
      }
      return false;
    }

    bool TryMarshFromGuid(RhinoDoc doc, Guid id, out object output)
    {
      output = null;
      // Fails when the id is unknown to the proxy or its entry has no GhGeometry.
      var po = _proxyObjs.Find(id);
      output = po?.GhGeometry;

      return output != null;
    }
  }
}
