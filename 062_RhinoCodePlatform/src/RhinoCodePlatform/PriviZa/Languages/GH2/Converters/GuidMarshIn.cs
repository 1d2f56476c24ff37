/*
 * Walks incoming data recursively: trees, twigs, pears, dictionaries and enumerables are rebuilt,
 * and each Rhino GeometryBase or Point3d leaf is replaced with the Guid returned when it is added
 * to the proxy document's object table. Every marshalled leaf therefore adds an object to that
 * shared table as a side effect. When an inner converter is given, each leaf passes through it
 * first, so the Guid step sees the converted value. A depth counter grows with nesting and is
 * passed to ConverterUtils.GetExpandKind, which decides whether other values are expanded as
 * dictionaries, enumerables or single items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.PriviZa.Languages.GH2.Legacy;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Marshalls Rhino objects into guids. Expands data.
  /// </summary>
  public sealed class GuidMarshIn : ParamValueConverter
  {
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("d69b141a-32e5-4cb2-9be3-5b1880d29b80"), "Guid Input Marshaller", "teltera.converter.gh2");
    private readonly ProxyDocument _proxy;
    private readonly ProxyObjectTable _proxyObjs;
    private readonly IParamValueConverter? _converter;
    /// <summary>
    /// True only when the second constructor supplied an inner converter, so Cast can skip the
    /// per-leaf conversion otherwise.
    /// </summary>
    private readonly bool _hasConverter;

    public GuidMarshIn(ProxyDocument proxy)
      : base(Identity, new ParamType(typeof(Guid)))
    {
      _proxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
      _proxyObjs = _proxy.Objects;

      Category = "Data Structures";
      Description = "Marshalls Rhino objects into guids";
    }

    public GuidMarshIn(ProxyDocument proxy, IParamValueConverter converter) : this(proxy)
    {
      _converter = converter ?? throw new ArgumentNullException(nameof(converter));
      _hasConverter = true;

      // The inner converter's target type and name replace the Guid type set by the base
      // constructor.
      TargetType = converter.TargetType;
      TypeName = converter.TypeName;
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      // AssertIncoming checks the direction before the recursion starts at depth 0.
      ParamConverterException.AssertIncoming(this, direction);
      return Cast(data, 0, out target);
    }

    private bool Cast(object? data, int depth, out object? target)
    {
      // Grasshopper containers are matched before the generic expansion so that they are rebuilt
      // as the same kind of container.
      switch (data)
      {
        // 1. Tree
        case ITree tree:
          {
            // Depth rises by two per tree level: a tree at depth 0 calls MarshTree with 1, which
            // passes 2 to each twig, 3 to each pear and 4 to the pear's item Cast.
            target = MarshTree(tree, depth + 1);
            return true;
          }

        // 2. Twig
        case ITwig twig:
          {
            target = MarshTwig(twig, depth + 1);
            return true;
          }

        // 3. Pear
        case IPear pear:
          {
            target = MarshPear(pear, depth + 1);
            return true;
          }
        default:
          {
            // Always passes true as the expand flag, while GuidMarshOut forwards its constructor
            // setting instead.
            switch (ConverterUtils.GetExpandKind(data, depth, true))
            {
              case ExpandKind.Dictionary:
                {
                  //dictionary
                  target = MarshDictionary((IDictionary)data!, depth + 1);
                  return true;
                }

              case ExpandKind.Enumerable:
                {
                  //item is Enumerable and Iteration limit check passed!
                  target = MarshEnumerable((IEnumerable)data!, depth + 1);
                  return true;
                }
              case ExpandKind.Item:
              default:
                {
                  // For item levels, convert first.
                  if (_hasConverter)
                  {
                    if (_converter!.Cast(ConvertDirection.Incoming, data, out var cast))
                    {
                      data = cast;
                    }
                    else
                    {
                      // A leaf the inner converter rejects stops the whole marshalling with an
                      // exception instead of returning false.
                      throw new ParamConvertException(data?.GetType(), _converter);
                    }
                  }

                  if (TryMarshToGuid(data, out var id))
                  {
                    target = id;
                    return true;
                  }

                  // Values that are neither geometry nor points, including null, pass through
                  // unchanged and still count as success.
                  target = data;
                  return true;
                }
            }
          }
      }
    }

    private ITree MarshTree(ITree tree, int depth)
    {
      // Twigs are collected in the order of tree.Paths, so ITreeFromITwigs pairs each path with
      // its marshalled twig by position.
      var twigs = new List<ITwig>(tree.PathCount);
      foreach (var item in tree.Paths)
        twigs.Add(MarshTwig(tree.Twigs[item], depth + 1));

      return Garden.ITreeFromITwigs(tree.Paths, twigs);
    }
    private ITwig MarshTwig(ITwig twig, int depth)
    {
      var pears = new List<IPear>(twig.LeafCount);
      foreach (var item in twig.Pears)
        pears.Add(MarshPear(item, depth + 1));
      return Garden.ITwigFromPears(pears);
    }
    private IPear MarshPear(IPear pear, int depth)
    {
      // Null pears and pears with a null item are returned as they are, without recursion.
      if (pear is null || pear.Item == null)
        return pear!;
      Cast(pear.Item, depth + 1, out var item);
      // The pear's metadata is carried over to the new pear holding the marshalled item.
      return Garden.IPear(item!, pear.Meta);
    }

    private IEnumerable<object?> MarshEnumerable(IEnumerable enumerable, int depth)
    {

      var collection = new List<object?>();
      foreach (var item in enumerable)
      {
        if (Cast(item, depth + 1, out var marsh))
        {
          collection.Add(marsh);
        }
        else
        {
          collection.Add(item);
        }
      }
      return collection;
    }

    private IDictionary<object, object?> MarshDictionary(IDictionary dictionary, int depth)
    {
      // Keys are marshalled as well as values; a key that ends up null is dropped, and two keys
      // that marshal to the same value keep only the later entry.
      var kvp = new Dictionary<object, object?>();
      foreach (var key_ in dictionary.Keys)
      {
        var key = key_;
        var value = dictionary[key];
        if (Cast(key, depth + 1, out var keyTarget))
        {
          key = keyTarget!;
        }
        if (key != null)
        {
          if (Cast(value, depth + 1, out var valueTarget))
          {
            value = valueTarget;
          }
          kvp[key] = value;
        }
      }
      return kvp;
    }

    private bool TryMarshToGuid(object? input, out Guid id)
    {
      id = Guid.Empty;
      // Legacy GeometryBase types
      if (input is GeometryBase)
      {
        // Converting here ...
        id = _proxyObjs.__InternalAdd((dynamic)input);
        return true;
      }
      // Points
      else if (input is Point3d p3d)
      {
        // Point3d is a struct rather than a GeometryBase, so it needs its own branch to become a
        // point object in the table.
        id = _proxyObjs.AddPoint(p3d);
        return true;
      }

      return false;
    }
  }
}
