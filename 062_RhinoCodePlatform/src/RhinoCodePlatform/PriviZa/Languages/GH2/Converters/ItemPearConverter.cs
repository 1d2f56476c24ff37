using System;
using Grasshopper2.Data;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Gets the value data inside a pear and converts to it to target converter.
  /// <para> Data.Pear to Data.Pear </para>
  /// </summary>
  /// <typeparam name="TItem"></typeparam>
  public sealed class ItemPearConverter<TItem> : ParamConverter<Pear<TItem>>
  {
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("74983a3f-1300-45bb-b6c1-f7ea22d4c221"), "Pear Converter", "teltera.gh2.grasshopper");

    private readonly IParamValueConverter? _converter;
    private readonly bool _hasConverter;

    /// <summary>
    /// Creates a new <see cref="ItemPearConverter{T}"/>.
    /// </summary>
    public ItemPearConverter()
      : base(Identity)
    {
      Category = "Data Structures";
      Description = $"Converts given item to a \"{TargetType.Name}\"";
    }

    /// <summary>
    /// Creates a new <see cref="ItemPearConverter{T}"/> with target pear converter data.
    /// </summary>
    /// <param name="converter">Data inside the incoming pear structure will be applied this converter. Cannot be <c>null</c>.</param>
    public ItemPearConverter(IParamValueConverter converter)
      : base(Identity)
    {
      _converter = converter ?? throw new ArgumentNullException(nameof(converter));
      // Reject converters whose output type cannot be stored as TItem, so a mismatch surfaces at
      // construction rather than on every cast.
      if (!typeof(TItem).IsAssignableFrom(converter.TargetType.Type))
      {
        throw new ArgumentException($"Converter target type of \"{converter.TypeName}\" can not exist in a \"{TargetType.Name}\"");
      }

      _hasConverter = true;
      Category = "Data Structures";
      Description = $"Applies \"{converter.Id.Name}\" converter to given item and creates a \"{TargetType.Name}\"";
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      ParamConverterException.AssertIncoming(this, direction);
      // Unpack pears (if any)
      var pear = data as IPear;
      // The pear is kept so its metadata can be carried onto the result below.
      data = pear == null ? data : pear.Item;

      // Bail out on empty 
      if (data == null)
      {
        // A null item, or a pear holding null, gives a null target rather than an empty pear, and
        // still counts as success.
        target = null;
        return true;
      }
      // Convert item
      if (TryConvertItem(direction, data, out TItem? converted))
      {
        target = Pear<TItem>.Create(converted, pear?.Meta);
        return true;
      }

      if (typeof(TItem).IsAssignableFrom(data.GetType()))
      {
        target = pear == null
          ? Pear<TItem>.Create((TItem)data)
          : Pear.ToType<TItem>(pear);
        return true;
      }

      // Neither converted nor assignable, so this throws rather than returning false.
      throw new ParamConvertException(data.GetType(), this);
    }

    private bool TryConvertItem(ConvertDirection direction, object? item, out TItem? converted)
    {
      converted = default;
      if (_hasConverter)
      {
        if (_converter!.Cast(direction, item, out var cast))
        {
          // A failed converter cast returns false, which falls back to the assignability check in
          // Cast.
          converted = (TItem)cast!;
          return true;
        }
      }

      return false;
    }
  }
}
