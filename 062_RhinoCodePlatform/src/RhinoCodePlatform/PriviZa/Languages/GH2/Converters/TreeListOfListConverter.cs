/*
 * Flattens an incoming Grasshopper tree into a list of lists, with one inner List<TItem> per path
 * in path order, dropping the path values and pear metadata. An optional inner converter is
 * applied either to each item or, with TwigConverterTarget.Collection, once to the finished
 * List<List<TItem>>; in that mode its output and success flag become the result. Items the
 * converter does not take must already be assignable to TItem.
 */
using Grasshopper2.Data;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;
using System.Collections.Generic;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  public sealed class TreeListOfListConverter<TItem> : ParamValueCollectionConverter<List<List<TItem>>, TItem>
  {
    #region --- identity ---

    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("d0f742a4-74b1-404f-a446-82f108d2ce39"), "Nested List Converter", "teltera.gh2.grasshopper");

    #endregion
    #region --- constructors ---

    public TreeListOfListConverter() : base(Identity)
    {
      Category = "Data Structures";
      Description = $"Converts given tree structure to a \"{TargetType.Name}\"";
    }

    /// <summary>
    /// The converter's target type is not checked against TItem here; in Collection mode that
    /// target is the whole nested list, not an item.
    /// </summary>
    public TreeListOfListConverter(IParamValueConverter converter, TwigConverterTarget converterTarget) : base(Identity)
    {
      if (converter is null) throw new ArgumentNullException(nameof(converter));

      _converter = converter;
      _converterTarget = converterTarget;
      _hasConverter = true;
      Category = "Data Structures";
      Description = $"Applies \"{converter.Id.Name}\" converter to each item of given tree structure and creates a \"{TargetType.Name}\"";
    }

    #endregion
    #region --- overrides ---

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      ParamConverterException.AssertIncoming(this, direction);

      if (data is ITree tree)
      {
        var result = ConvertTreeOfItems(direction, tree);

        // In Collection mode the nested list is built without item conversion, because
        // TryConvertItem declines, and is then handed to the inner converter whole.
        if (_hasConverter && TwigConverterTarget.Collection == _converterTarget)
          return _converter.Cast(direction, result, out target);

        target = result;
        return true;
      }

      throw new ParamConvertException(data.GetType(), this);
    }

    #endregion
    #region --- methods ---

    private List<List<TItem>> ConvertTreeOfItems(ConvertDirection direction, ITree tree)
    {
      var twigs = new List<List<TItem>>(tree.PathCount);
      // The paths themselves are discarded; only their order survives, as the outer list's index.
      foreach (var path in tree.Paths)
        twigs.Add(ConvertTwigOfItems(direction, tree.Twigs[path]));
      return twigs;
    }

    private List<TItem> ConvertTwigOfItems(ConvertDirection direction, ITwig twig)
    {
      var list = new List<TItem>(twig.LeafCount);
      foreach (var item in twig.Items)
      {
        // Null items become default(TItem), for example null for reference types or 0 for int, so
        // each position is kept.
        if (item == null)
        {
          list.Add(default);
        }
        else if (TryConvertItem(direction, item, out TItem cnvt))
        {
          list.Add(cnvt);
        }
        else if (typeof(TItem).IsAssignableFrom(item.GetType()))
        {
          // This is a plain cast; unlike the pear-based converters, no metadata is carried along.
          list.Add((TItem)item);
        }
        else
        {
          throw new ParamConvertException($"Tree<{ParamType.GetTypeRepr(item.GetType(), true)}>", this);
        }
      }
      return list;
    }

    private bool TryConvertItem(ConvertDirection direction, object item, out TItem converted)
    {
      converted = default;

      // Only Item mode converts per item; in Collection mode this returns false, so items fall
      // back to the direct cast.
      if (_hasConverter && TwigConverterTarget.Item == _converterTarget && _converter.Cast(direction, item, out object convert))
      {
        converted = (TItem)convert;
        return true;
      }

      return false;
    }

    #endregion
    #region --- fields ---

    private readonly IParamValueConverter _converter;
    private readonly TwigConverterTarget _converterTarget;
    private readonly bool _hasConverter;

    #endregion
  }
}
