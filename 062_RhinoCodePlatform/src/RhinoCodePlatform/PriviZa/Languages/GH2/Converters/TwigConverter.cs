/*
 * Converts one incoming Grasshopper twig into a Twig<TItem>, keeping each pear's position and
 * metadata. Cast accepts only incoming ITwig data. Each pear is passed to the optional inner
 * converter, kept as is when its item already fits TItem, or otherwise rejected with an exception,
 * and the results are rebuilt into a twig.
 */
using Grasshopper2.Data;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;
using System.Collections.Generic;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Converts incoming ITwig to Twig&lt;TItem&gt;
  /// </summary>
  /// <typeparam name="TItem">The target type of our Twig&lt;TItem&gt;</typeparam>
  public sealed class TwigConverter<TItem> : ParamValueCollectionConverter<Twig<TItem>, TItem>
  {
    #region --- identity ---

    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("ef6bf5e8-ce1c-4337-8165-b77c52c9b93d"), "Twig Converter", "teltera.gh2.grasshopper");

    #endregion
    #region --- constructors ---

    public TwigConverter() : base(Identity)
    {
      Category = "Data Structures";
      Description = $"Converts given enumerable to a \"{TargetType.Name}\"";
    }

    public TwigConverter(IParamValueConverter converter) : base(Identity)
    {
      if (converter is null) throw new ArgumentNullException(nameof(converter));
      // TryConvertItem casts the inner converter's output directly to TItem, so a converter whose
      // target cannot be assigned to TItem is rejected at construction.
      if (!typeof(TItem).IsAssignableFrom(converter.TargetType.Type)) throw new ArgumentException($"Converter target type of \"{converter.TypeName}\" can not exist in a \"{TargetType.Name}\"");

      _converter = converter;
      _hasConverter = true;
      Category = "Data Structures";
      Description = $"Applies \"{converter.Id.Name}\" converter to each item of given enumerable and creates a \"{TargetType.Name}\"";
    }

    #endregion
    #region --- overrides ---

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      // Guards that only incoming conversion proceeds.
      ParamConverterException.AssertIncoming(this, direction);

      if (data is ITwig twig)
      {
        target = ConvertTwigOfPears(direction, twig);
        return true;
      }

      // Non-twig data raises an exception instead of returning false.
      throw new ParamConvertException(data.GetType(), this);
    }

    #endregion
    #region --- methods ---

    private Twig<TItem> ConvertTwigOfPears(ConvertDirection direction, ITwig twig)
    {
      // The capacity comes from LeafCount; each pear adds exactly one entry, so a null pear keeps
      // its slot as null.
      var pears = new List<Pear<TItem>>(twig.LeafCount);
      foreach (var item in twig.Pears)
      {
        if (item == null || item.Item == null)
        {
          pears.Add(null);
        }
        else if (TryConvertItem(direction, item.Item, out TItem conv))
        {
          // The pear is rewrapped with the source pear's metadata, so converted items keep their
          // meta.
          pears.Add(Pear<TItem>.Create(conv, item.Meta));
        }
        else if (typeof(TItem).IsAssignableFrom(item.Item.GetType()))
        {
          // Pear.ToType retypes the existing pear when its item already is a TItem, for example a
          // NurbsCurve in a Twig<Curve>.
          pears.Add(Pear.ToType<TItem>(item));
        }
        else
        {
          throw new ParamConvertException($"Twig<{ParamType.GetTypeRepr(item.Item.GetType(), true)}>", this);
        }
      }

      return Garden.TwigFromPears(pears);
    }

    private bool TryConvertItem(ConvertDirection direction, object item, out TItem converted)
    {
      converted = default;

      // This short-circuits when no converter was supplied; a false from the converter sends the
      // item on to the direct type check.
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
