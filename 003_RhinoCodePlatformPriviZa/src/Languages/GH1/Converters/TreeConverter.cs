using System.Collections;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// DataTree of supported types converter.
  /// </summary>
  public sealed partial class TreeConverter : ParamValueCollectionConverter
  {
    public const string TYPENAME = "DataTree";

    readonly IParamValueConverter _itemConverter;
    readonly Type _itemsEnumType;
    readonly Type _itemsType;
    readonly System.Reflection.MethodInfo _treeAddRange;
    readonly bool _hasConverter;

    public static ParamConverterIdentity Identity { get; } =
      new( new("177A0E74-11DD-421D-8214-BEA5E2757B22"), $"Tree Converter", GHConfig.NameSpace );

    public static ParamType GetTargetType(IParamValueConverter converter) => GetTargetType( converter.TargetType );
    public static ParamType GetTargetType(ParamType paramType)            => GetTargetType( paramType.Type );
    /// <summary>
    /// Wraps the element type in DataTree&lt;&gt;, for example Curve becomes DataTree&lt;Curve&gt;.
    /// </summary>
    public static ParamType GetTargetType(Type type)                      => ParamType.GenericFrom(typeof(DataTree<>), type );

    TreeConverter(ParamType targetType, ParamType elementType)
      : base(Identity, targetType, elementType)
    {
      // These types are resolved once per converter so that every Cast call reuses the same branch
      // list type and AddRange method.
      _itemsEnumType = typeof(IEnumerable<>).MakeGenericType( ElementType.Type );
      _itemsType     = typeof(List<>).MakeGenericType( ElementType.Type );
      // AddRange is looked up by reflection because the tree type is only known at run time; the
      // lookup needs the exact (IEnumerable<T>, GH_Path) signature.
      _treeAddRange  = TargetType.Type.GetMethod("AddRange", new[] { _itemsEnumType, typeof(GH_Path ) } );

      Category = "Data Structures";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="TreeConverter"/>
    /// using <c>DataTree&lt;object&gt;</c> and converting to <c>object</c>.
    /// </summary>
    public TreeConverter()
      : this( GetTargetType( ParamType.Any ), ParamType.Any )
    {
      Description = $"Converts given enumerable to a \"DataTree<object>\"";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="TreeConverter"/>
    /// using <c>DataTree&lt;<paramref name="targetType"/>&gt;</c>
    /// and converting to <paramref name="targetType"/>.
    /// </summary>
    public TreeConverter(ParamType targetType)
      : this( GetTargetType( targetType ), targetType )
    {
      Description = $"Converts given enumerable to a \"DataTree<{targetType.Name}>\"";
    }

    /// <summary>
    /// Initializes a new instance of <see cref="TreeConverter"/>
    /// using <c>DataTree&lt;<paramref name="itemConverter"/>&gt;</c>
    /// and converting to <paramref name="itemConverter"/>.
    /// </summary>
    public TreeConverter(IParamValueConverter itemConverter)
      : this( GetTargetType( itemConverter ), itemConverter.TargetType )
    {
      if( itemConverter is null ) throw new ArgumentNullException( nameof(itemConverter) );

      _itemConverter = itemConverter;
      _hasConverter  = true;

      Description = $"Applies \"{itemConverter.Id.Name}\" converter to each item of given tree structure and creates a \"DataTree<{itemConverter.TypeName}>\"";
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      // Assert that converted data falls between source and target types.
      ParamConverterException.AssertIncoming( this, direction );

      if( data is IGH_Structure structure )
      {
        var tree   = ( IGH_DataTree ) Activator.CreateInstance( TargetType.Type );
        // Branches are walked by index so that each path, including a path whose branch is empty,
        // is copied into the new tree.
        int length = structure.PathCount;

        for( int i = 0; i < length; i++ )
        {
          var path = structure.get_Path( i );
          // A new list is built for each branch, so items never carry over from one path to the
          // next.
          var list = ( IList ) Activator.CreateInstance( _itemsType );

          try
          {
            foreach( IGH_Goo inItem in structure.get_Branch( path ) )
            {
              if( inItem is null )
              {
                // Null goo entries are kept so each branch keeps its item count and indices.
                list.Add( inItem );
              }
              else
              {
                var item = GooConverter.CastFor( _itemConverter, ConvertDirection.Incoming, inItem );

                if( item is null )
                {
                  list.Add( item );
                }
                else
                {
                  if( _hasConverter && _itemConverter.Cast( direction, item, out var cvItem ) )
                    list.Add( cvItem );
                  else if( ElementType.Type.IsAssignableFrom( item.GetType() ) )
                    list.Add( item );
                  else
                    throw new ParamConvertException( $"GH_Structure<{ParamType.GetTypeRepr( item.GetType(), true )}>", this );
                }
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
            throw new ParamConvertException("GH_Structure<null>", this);
          }

          // Every branch is added under its original path, so the output tree has the same
          // structure as the input.
          _treeAddRange.Invoke( tree, new object[] { list, path } );
        }

        target = tree;
        return true;
      }

      // Input that is not an IGH_Structure is rejected, and so is an IGH_DataTree that is not an
      // IGH_Structure.
      throw new ParamConvertException( data.GetType(), this );
    }
  }
}
