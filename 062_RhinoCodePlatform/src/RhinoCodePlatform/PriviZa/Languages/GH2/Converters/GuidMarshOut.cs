/*
 * Walks outgoing data recursively, rebuilding trees, twigs, pears, dictionaries and enumerables.
 * Each Guid leaf, or string that parses as a Guid, is replaced with geometry found first in the
 * proxy object table and then in the active Rhino document. A ProxyDocument returned by user code
 * is emptied, and its geometries are marshalled as an array. An optional inner converter runs on
 * each leaf after the lookup, and the constructor's expands flag controls how GetExpandKind treats
 * other collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.PriviZa.Languages.GH2.Legacy;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Marshalls guids into Rhino objects.
  /// </summary>
  public sealed class GuidMarshOut : ParamValueConverter
  {
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("72303b10-4b6c-4345-89cb-d705639b1d73"), "Guid Output Marshaller", "teltera.converter.gh2");
    private readonly ProxyDocument _proxy;
    private readonly ProxyObjectTable _proxyObjs;
    private readonly IParamValueConverter? _converter;
    private readonly bool _hasConverter;
    /// <summary>
    /// Forwarded to ConverterUtils.GetExpandKind at every level, deciding whether non-Grasshopper
    /// collections are unpacked or treated as single items.
    /// </summary>
    private readonly bool _expands;

    public GuidMarshOut(ProxyDocument proxy, bool expands)
      : base(Identity, new ParamType(typeof(GeometryBase)))
    {
      _proxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
      _proxyObjs = _proxy.Objects;
      _hasConverter = false;
      _expands = expands;

      Category = "Data Structures";
      Description = "Marshalls guids into Rhino objects";
    }

    public GuidMarshOut(ProxyDocument proxy, IParamValueConverter converter, bool expands)
      : this(proxy, expands)
    {
      _converter = converter ?? throw new ArgumentNullException(nameof(converter));
      _hasConverter = true;

      // The inner converter's target type and name replace the GeometryBase type set by the base
      // constructor.
      TargetType = converter.TargetType;
      TypeName = converter.TypeName;
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      ParamConverterException.AssertOutgoing(this, direction);
      // RhinoDoc.ActiveDoc is read once per top-level call and passed through the recursion, so
      // every lookup in one call uses the same document, which may be null.
      return Cast(RhinoDoc.ActiveDoc, data, 0, out target);
    }

    private bool Cast(RhinoDoc doc, object? data, int depth, out object? target)
    {
      switch (data)
      {
        // 1. Tree
        case ITree tree:
          {
            // As with the incoming marshaller, depth rises by two per tree level, and by one more
            // for each pear's item.
            target = MarshTree(doc, tree, depth + 1);
            return true;
          }

        // 2. Twig
        case ITwig twig:
          {
            target = MarshTwig(doc, twig, depth + 1);
            return true;
          }

        // 3. Pear
        case IPear pear:
          {
            target = MarshPear(doc, pear, depth + 1);
            return true;
          }
        // 4. ProxyDocument class for output only!
        case ProxyDocument p:
          {
            // ToArray snapshots the geometries before Clear empties the proxy table, so the
            // snapshot still reaches the recursive call, which sends the array through the default
            // branch like any other value.
            var geoms = p.Objects.Geometries.ToArray(); // convert returned data
            p.Objects.Clear();
            return Cast(doc, geoms, depth + 1, out target);
          }
        default:
          {
            var expand = ConverterUtils.GetExpandKind(data, depth, _expands);
            switch (expand)
            {
              case ExpandKind.Dictionary:
                {
                  //dictionary
                  target = MarshDictionary(doc, (IDictionary)data!, depth + 1);
                  return true;
                }

              case ExpandKind.Enumerable:
                {
                  //item is Enumerable and Iteration limit check passed!
                  target = MarshEnumerable(doc, (IEnumerable)data!, depth + 1);
                  return true;
                }
              case ExpandKind.Item:
              default:
                {
                  // Marsh (against) proxy doc objects first
                  switch (data)
                  {
                    case Guid id1:
                      {
                        // A Guid found in neither the proxy table nor the document stays a Guid.
                        if (TryMarshFromGuid(doc, id1, out var geom))
                          data = geom;
                        break;
                      }
                    case string s:
                      {
                        // A string that does not parse as a Guid, or names no known object, is
                        // left as the original string.
                        if (Guid.TryParse(s, out var id2))
                        {
                          if (TryMarshFromGuid(doc, id2, out var geom))
                            data = geom;
                        }
                        break;
                      }
                  }

                  // For item levels, convert last.
                  if (_hasConverter)
                  {
                    // The inner converter's output becomes the result directly, so it runs after
                    // the Guid lookup and sees geometry rather than ids.
                    if (_converter!.Cast(ConvertDirection.Outgoing, data, out target))
                    {
                      return true;
                    }
                    else
                    {
                      // A leaf the inner converter rejects aborts the marshalling with an
                      // exception.
                      throw new ParamConvertException(data?.GetType(), _converter);
                    }
                  }

                  target = data;
                  return true;
                }
            }
          }
      }
    }

    private ITree MarshTree(RhinoDoc doc, ITree tree, int depth)
    {
      var twigs = new List<ITwig>(tree.PathCount);
      foreach (var item in tree.Paths)
        twigs.Add(MarshTwig(doc, tree.Twigs[item], depth + 1));

      return Garden.ITreeFromITwigs(tree.Paths, twigs);
    }
    private ITwig MarshTwig(RhinoDoc doc, ITwig twig, int depth)
    {
      var pears = new List<IPear>(twig.LeafCount);
      foreach (var item in twig.Pears)
        pears.Add(MarshPear(doc, item, depth + 1));
      return Garden.ITwigFromPears(pears);
    }
    private IPear MarshPear(RhinoDoc doc, IPear pear, int depth)
    {
      // Null pears and pears with a null item are returned untouched; other pears keep their
      // metadata.
      if (pear is null || pear.Item == null)
        return pear!;
      Cast(doc, pear.Item, depth + 1, out var item);
      return Garden.IPear(item!, pear.Meta);
    }

    private IEnumerable<object?> MarshEnumerable(RhinoDoc doc, IEnumerable enumerable, int depth)
    {
      var collection = new List<object?>();

      //now do recursion into every item of the enumerable
      foreach (var item in enumerable)
      {
        if (Cast(doc, item, depth + 1, out var marsh))
        {
          collection.Add(marsh!);
        }
        else
        {
          collection.Add(item);
        }
      }
      return collection;
    }


    private IDictionary<object, object?> MarshDictionary(RhinoDoc doc, IDictionary dictionary, int depth)
    {
      // Keys are cast like values; keys that become null are skipped, and keys that collide keep
      // the last value written.
      var kvp = new Dictionary<object, object?>();
      foreach (var key_ in dictionary.Keys)
      {
        var key = key_;
        var value = dictionary[key];

        if (Cast(doc, key, depth + 1, out var keyTarget))
        {
          key = keyTarget;
        }
        if (key != null)
        {
          if (Cast(doc, value, depth + 1, out var valueTarget))
          {
            value = valueTarget;
          }
          kvp[key] = value;
        }
      }
      return kvp;
    }

    private bool TryMarshFromGuid(RhinoDoc? doc, Guid id, out object? output)
    {
      output = null;
      // Short circuit
      if (_proxyObjs.Contains(id))
      {
        output = _proxyObjs.FindGeometry(id);
        return output != null;
      }

      else if (doc != null)
      {
        // Only a RhinoObject with non-null geometry counts as found; a null document skips this
        // lookup.
        if (doc.Objects.Find(id) is RhinoObject ro)
        {
          output = ro.Geometry;
          return output != null;
        }
      }

      return false;
    }
  }
}
