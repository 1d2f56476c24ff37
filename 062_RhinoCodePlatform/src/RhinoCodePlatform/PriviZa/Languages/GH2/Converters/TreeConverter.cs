/*
 * Turns an incoming Grasshopper tree of any item type into a Tree<TItem>, one branch at a time,
 * keeping each path and each pear's metadata. Cast accepts only incoming ITree data. Each twig's
 * pears go through an optional per-item converter, or are kept if they are already assignable to
 * TItem, and the rebuilt twigs are assembled under the original paths. Null pears and pears with
 * null items become null entries, so branch positions are preserved.
 */
using Grasshopper2.Data;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;
using System.Collections.Generic;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Converts incoming ITree to Tree&lt;T&gt;
  /// </summary>
  /// <typeparam name="TItem">The target type of our tree</typeparam>
  public sealed class TreeConverter<TItem> : ParamValueCollectionConverter<Tree<TItem>, TItem>
  {
    #region --- identity ---

    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("ea079da0-5314-487d-82ff-70e439d09d12"), "Tree Converter", "teltera.gh2.grasshopper");

    #endregion
    #region --- constructors ---

    public TreeConverter() : base(Identity)
    {
      Category = "Data Structures";
      Description = $"Converts given enumerable to a \"{TargetType.Name}\"";
    }

    public TreeConverter(IParamValueConverter converter) : base(Identity)
    {
      if (converter is null) throw new ArgumentNullException(nameof(converter));
      // This is checked here because TryConvertItem casts the inner converter's result straight to
      // TItem.
      if (!typeof(TItem).IsAssignableFrom(converter.TargetType.Type)) throw new ArgumentException($"Converter target type of \"{converter.TypeName}\" can not exist in a \"{TargetType.Name}\"");

      _converter = converter;
      _hasConverter = true;
      Description = $"Applies \"{converter.Id.Name}\" converter to each item of given tree structure and creates a \"{TargetType.Name}\"";
    }

    #endregion
    #region --- overrides ---

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      // Guards that only incoming conversion reaches the code below.
      ParamConverterException.AssertIncoming(this, direction);

      if (data is ITree tree)
      {
        target = ConvertTreeOfPears(direction, tree);
        return true;
      }

      // Anything that is not an ITree is rejected with an exception instead of a false return.
      throw new ParamConvertException(data.GetType(), this);
    }

    #endregion
    #region --- methods ---

    private Tree<TItem> ConvertTreeOfPears(ConvertDirection direction, ITree tree)
    {
      // Twigs are collected in the order of tree.Paths, so the two sequences passed to
      // TreeFromTwigs line up index by index.
      var twigs = new List<Twig<TItem>>(tree.PathCount);
      foreach (var path in tree.Paths)
        twigs.Add(ConvertTwigOfPears(direction, tree, path));
      return Garden.TreeFromTwigs(tree.Paths, twigs);
    }

    private Twig<TItem> ConvertTwigOfPears(ConvertDirection direction, ITree tree, Path path)
    {
      var pears = new List<Pear<TItem>>();
      foreach (var item in tree.Twigs[path].Pears)
      {
        // The attempts run in order: null stays null, then the inner converter, then a direct type
        // match. For example, with TItem Curve and no inner converter, a NurbsCurve item is kept,
        // while a Line item fails both tests and throws.
        if (item == null || item.Item == null)
        {
          pears.Add(null);
        }
        else if (TryConvertItem(direction, item.Item, out TItem conv))
        {
          // The converted value is rewrapped with the original pear's metadata.
          pears.Add(Pear<TItem>.Create(conv, item.Meta));
        }
        else if (typeof(TItem).IsAssignableFrom(item.Item.GetType()))
        {
          pears.Add(Pear.ToType<TItem>(item));
        }
        else
        {
          // The message names the offending item's type, so it shows which branch content could
          // not fit.
          throw new ParamConvertException($"Tree<{ParamType.GetTypeRepr(item.Item.GetType(), true)}>", this);
        }
      }

      return Garden.TwigFromPears(pears);
    }

    private bool TryConvertItem(ConvertDirection direction, object item, out TItem converted)
    {
      converted = default;

      // A false from the inner converter is not an error; the caller then tries a direct type
      // match.
      if (_hasConverter && _converter.Cast(direction, item, out object convert))
      {
        converted = (TItem)convert;
        return true;
      }
      return false;
    }

    #endregion
    #region --- fields ---

    private readonly IParamValueConverter _converter;
    private readonly bool _hasConverter;

    #endregion
  }
}
