using System;

using Grasshopper2.Parameters;
using Access = Grasshopper2.Parameters.Access;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Utilities for getting grasshopper specific information from IParamValueConverters
  /// </summary>
  public static class ParamConverterExtensions
  {
    /// <summary>
    /// Gets the appropriate target ParamType for a converter
    /// </summary>
    /// <param name="converter">converter</param>
    /// <param name="access">Grasshopper Access</param>
    /// <param name="picksPears">True if wrapped paer</param>
    /// <returns>The Type that should be used for the actual target types</returns>
    public static ParamType GetTargetType(this IParamValueConverter converter, Access access, bool picksPears)
    {
      // For a single item the result is the pear type when picksPears is set, otherwise the
      // converter's own target type; lists and trees pick the twig or tree converter instead.
      switch (access)
      {
        case Access.Twig:
          return picksPears ? converter.CreateTwigConverter().TargetType : converter.CreateTwigListConverter(TwigConverterTarget.Item).TargetType;
        case Access.Tree:
          return picksPears ? converter.CreateTreeConverter().TargetType : converter.CreateTreeListOfListConverter(TwigConverterTarget.Item).TargetType;
        default:
          // Any maps to the non-generic IPear because an open target cannot close Pear<>; any
          // other target T becomes Pear<T>.
          return picksPears ? (ParamType.Any == converter.TargetType) ? s_anyPear : new ParamType(typeof(global::Grasshopper2.Data.Pear<>).MakeGenericType(converter.TargetType.Type)) : converter.TargetType;
      }
    }
    /// <summary>
    /// Gets the appropriate target ParamType for an access
    /// </summary>
    /// <param name="access">Grasshopper Access</param>
    /// <param name="picksPears">True if wrapped paer</param>
    /// <returns>The Type that should be used for the actual target types</returns>

    public static ParamType GetTargetType(this Access access, bool picksPears)
    {
      // Lists and trees ignore picksPears and always map to the non-generic IList and ITree.
      switch (access)
      {
        case Access.Twig:
          return s_anyList;
        case Access.Tree:
          return s_anyTree;
        default:
          return picksPears ? s_anyPear : ParamType.Any;
      }
    }

    /// <summary>
    /// Creates an ItemPearConverter for the converter
    /// </summary>
    /// <param name="converter">Converter</param>
    /// <returns>The ItemPearConverter for the specified Converter</returns>
    public static IParamValueConverter CreateItemPearConverter(this IParamValueConverter converter)
    {
      // The generic argument comes from the wrapped converter's target type, so the new instance
      // receives the converter as its only constructor argument.
      return (IParamValueConverter)Activator.CreateInstance(s_itemPearConverterType.MakeGenericType(converter.TargetType.Type), converter);
    }


    /// <summary>
    /// Creates a TwigListConverter of the specified type for the target type of the converter
    /// </summary>
    /// <param name="converter">Converter</param>
    /// <param name="converterTarget">The target that this converter wraps</param>
    /// <returns>The TwigListConverter for the specified converter</returns>
    public static IParamValueConverter CreateTwigListConverter(this IParamValueConverter converter, TwigConverterTarget converterTarget)
    {
      // For a Collection target the element type of a collection converter is used; a converter that is
      // not a collection converter falls back to its own target type.
      var type = (converterTarget == TwigConverterTarget.Collection ? converter as IParamValueCollectionConverter : null)?.ElementType.Type ?? converter.TargetType.Type;
      return (IParamValueConverter)Activator.CreateInstance(s_twigListConverterType.MakeGenericType(type), converter, converterTarget);
    }

    /// <summary>
    /// Creates a TwigConverter of the specified type for the target type of the converter
    /// </summary>
    /// <param name="converter">Converter</param>
    /// <returns>The TwigConverter for the specified converter</returns>
    public static IParamValueConverter CreateTwigConverter(this IParamValueConverter converter)
    {
      return (IParamValueConverter)Activator.CreateInstance(s_twigConverterType.MakeGenericType(converter.TargetType.Type), converter);
    }

    /// <summary>
    /// Creates a TwigListConverter of the specified type
    /// </summary>
    /// <param name="targetType">Target type</param>
    /// <returns>The TwigListConverter for the specified type</returns>
    public static IParamValueConverter CreateTwigListConverter(this ParamType targetType)
    {
      // This overload passes no constructor arguments, so the generic type must have a
      // parameterless constructor or Activator throws.
      return (IParamValueConverter)Activator.CreateInstance(s_twigListConverterType.MakeGenericType(targetType.Type));
    }

    /// <summary>
    /// Creates a TwigConverter of the specified type
    /// </summary>
    /// <param name="targetType">Target type</param>
    /// <returns>The TwigConverter for the specified type</returns>
    public static IParamValueConverter CreateTwigConverter(this ParamType targetType)
    {
      return (IParamValueConverter)Activator.CreateInstance(s_twigConverterType.MakeGenericType(targetType.Type));
    }

    /// <summary>
    /// Creates a TreeListOfListConverter of the specified type for the target type of the converter
    /// </summary>
    /// <param name="converter">Converter</param>
    /// <param name="converterTarget">The target that this converter wraps</param>
    /// <returns>The TreeListOfListConverter for the specified converter</returns>
    public static IParamValueConverter CreateTreeListOfListConverter(this IParamValueConverter converter, TwigConverterTarget converterTarget)
    {
      // Type choice follows the same rule as CreateTwigListConverter: element type only for a Collection
      // target on a collection converter.
      var type = (converterTarget == TwigConverterTarget.Collection ? converter as IParamValueCollectionConverter : null)?.ElementType.Type ?? converter.TargetType.Type;
      return (IParamValueConverter)Activator.CreateInstance(s_treeListOfListConverterType.MakeGenericType(type), converter, converterTarget);
    }

    /// <summary>
    /// Creates a TreeConverter of the specified type for the target type of the converter
    /// </summary>
    /// <param name="converter">Converter</param>
    /// <returns>The TreeConverter for the specified converter</returns>
    public static IParamValueConverter CreateTreeConverter(this IParamValueConverter converter)
    {
      return (IParamValueConverter)Activator.CreateInstance(s_treeConverterType.MakeGenericType(converter.TargetType.Type), converter);
    }

    /// <summary>
    /// Creates a TreeListOfListConverter of the specified type
    /// </summary>
    /// <param name="targetType">Target type</param>
    /// <returns>The TreeListOfListConverter for the specified type</returns>
    public static IParamValueConverter CreateTreeListOfListConverter(this ParamType targetType)
    {
      // No wrapped converter is passed here, unlike the overload that takes an
      // IParamValueConverter.
      return (IParamValueConverter)Activator.CreateInstance(s_treeListOfListConverterType.MakeGenericType(targetType.Type));
    }

    /// <summary>
    /// Creates a TreeConverter of the specified type
    /// </summary>
    /// <param name="targetType">Target type</param>
    /// <returns>The TreeConverter for the specified type</returns>
    public static IParamValueConverter CreateTreeConverter(this ParamType targetType)
    {
      return (IParamValueConverter)Activator.CreateInstance(s_treeConverterType.MakeGenericType(targetType.Type));
    }

    /// <summary>
    /// The ITwig entry is never read in the methods shown.
    /// </summary>
    private static readonly ParamType s_anyPear = new(typeof(global::Grasshopper2.Data.IPear));
    private static readonly ParamType s_anyList = new(typeof(System.Collections.IList));
    private static readonly ParamType s_anyTwig = new(typeof(global::Grasshopper2.Data.ITwig));
    private static readonly ParamType s_anyTree = new(typeof(global::Grasshopper2.Data.ITree));
    private static readonly Type s_itemPearConverterType = typeof(ItemPearConverter<>);
    private static readonly Type s_twigConverterType = typeof(TwigConverter<>);
    private static readonly Type s_twigListConverterType = typeof(TwigListConverter<>);
    private static readonly Type s_treeConverterType = typeof(TreeConverter<>);
    private static readonly Type s_treeListOfListConverterType = typeof(TreeListOfListConverter<>);
  }
}
