using System.Collections;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Single or nested supported type list converter.
  /// </summary>
  public sealed class ListConverter : ParamValueCollectionConverter
  {
    public const string TYPENAME = "List";

    /// <summary>
    /// Stays null when the instance is built without an item converter, so it must only be used
    /// when _hasConverter is true.
    /// </summary>
    readonly IParamValueConverter _itemConverter;
    readonly bool _hasConverter;

    public static ParamType GetTargetType(IParamValueConverter converter) => GetTargetType( converter.TargetType );
    public static ParamType GetTargetType(ParamType paramType)            => GetTargetType( paramType.Type );
    /// <summary>
    /// Wraps the element type in List&lt;&gt;, for example Point3d becomes List&lt;Point3d&gt;;
    /// TargetType is later instantiated through Activator, so it must be a concrete list type.
    /// </summary>
    public static ParamType GetTargetType(Type type)                      => ParamType.GenericFrom(typeof(List<>), type );

    public static ParamConverterIdentity Identity { get; } =
      new( new("01dfcc3e-7f89-407f-999a-067228308489"), $"List Converter", GHConfig.NameSpace );

    ListConverter(ParamType targetType, ParamType elementType)
      : base(Identity, targetType, elementType)
    {
      Category = "Data Structures";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ListConverter"/>
    /// using <c>List&lt;object&gt;</c> and converting to <c>object</c>.
    /// </summary>
    public ListConverter()
      : this( GetTargetType( ParamType.Any ), ParamType.Any )
    {
      Description = $"Converts given enumerable to a \"List<object>\"";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ListConverter"/>
    /// using <c>List&lt;<paramref name="targetType"/>&gt;</c> and converting to <paramref name="targetType"/>.
    /// </summary>
    public ListConverter(ParamType targetType)
      : this( GetTargetType( targetType ), targetType )
    {
      Description = $"Converts given enumerable to a \"List<{targetType.Name}>\"";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ListConverter"/>
    /// using <c>List&lt;<paramref name="itemConverter"/>&gt;</c> and converting to <paramref name="itemConverter"/>.
    /// </summary>
    public ListConverter(IParamValueConverter itemConverter)
      : this( GetTargetType( itemConverter.TargetType ), itemConverter.TargetType )
    {
      // This check runs only after the chained constructor has already read
      // itemConverter.TargetType, so a null argument fails there first.
      if( itemConverter is null ) throw new ArgumentNullException( nameof(itemConverter) );

      _itemConverter = itemConverter;
      _hasConverter  = true;

      Description = $"Applies \"{itemConverter.Id.Name}\" converter to each item of given enumerable and creates a \"List<{itemConverter.TypeName}>\"";
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      // Assert that converted data falls between source and target types.
      ParamConverterException.AssertIncoming( this, direction );

      // Don't process strings as IEnumerable.
      // Strings are converted at runtime using their own converter,
      // without first injecting them into collections. This is a behaviour
      // that originated in Grasshopper, and it behaves odd for inputs, which
      // are collections by default. Programatically outputs are not affected.
      if( data is string )
      {
        target = null;
        return false;
      }

      if( data is IEnumerable enumerable )
      {
        // TargetType was built as List<ElementType>, so the created instance can be treated as a
        // non-generic IList.
        var list = ( IList ) Activator.CreateInstance( TargetType.Type );

        try
        {
          foreach ( object? inItem in enumerable )
          {
            object? item = inItem;
            // Each item is unwrapped from its Grasshopper wrapper before any type check, so the
            // element-type test sees the underlying value.
            item = GooConverter.CastFor( _itemConverter, ConvertDirection.Incoming, item );

            if( item is null )
            {
              // Null items are kept in place so the output list keeps the same length and
              // positions as the input.
              list.Add( item );
            }
            else
            {
              // The item converter gets the first attempt; only when it is absent or declines is
              // the raw item accepted by assignability.
              if( _hasConverter && _itemConverter.Cast( direction, item, out var cvItem ) )
                list.Add( cvItem );
              else if( ElementType.Type.IsAssignableFrom( item.GetType() ) )
                list.Add( item );
              else
                throw new ParamConvertException( $"List<{ParamType.GetTypeRepr( item.GetType(), true )}>", this );
            }
          }
        }
        catch( ArgumentNullException _ )
        {
          // Exceptions for null arguments are mostly unnecessary,
          // when they originate and end at this level,
          // and were used for quick checks et all.
          // This masks those exceptions.
          // Idealy: every nested list with null as item, will be considered
          // List<object>, which qualifies for any generic, so the only
          // exception we should get can be only for "List<null>"
          throw new ParamConvertException("List<null>", this);
        }

        target = list;
        return true;
      }

      // Reached for non-enumerable input; a null input also ends up here and fails when its type
      // is requested.
      throw new ParamConvertException( data.GetType(), this );
    }
  }
}
