using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Reflection;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Rhino.Geometry;

namespace Grasshopper2.Types.Conversion
{
  /// <summary>
  /// Dynamic type conversion server. This class is responsible for type and tree conversion, both
  /// implicit and explicit. Methods can be added to the dictionary using the <see cref="Registration"/>
  /// service.
  /// </summary>
  public static class ConversionServer
  {
    static readonly ConcurrentDictionary<(Type sourceType, Type targetType), ConversionAction> _methods
      = new ConcurrentDictionary<(Type sourceType, Type targetType), ConversionAction>();

    static readonly object _registrationLock = new object();

    /// <summary>
    /// Add a conversion method to the dictionary.
    /// </summary>
    /// <param name="method"></param>
    /// <returns></returns>
    public static bool TryAddConversion(MethodInfo method)
    {
      var meritAttribute = Attribute.GetCustomAttribute(method, typeof(MeritAttribute)) as MeritAttribute;
      if (meritAttribute == null)
        return false;
      var merit = meritAttribute.Merit;
      // Methods with Zilch merit are never registered, so Zilch only appears as the merit reported
      // for a conversion that is missing or failed.
      if (merit == Merit.Zilch)
        return false;

      string? explanation = null;
      if ((Attribute.GetCustomAttribute(method, typeof(ExplanationAttribute)) is ExplanationAttribute
        explanationAttribute))
        explanation = explanationAttribute.Explanation;

      // Open generic methods can't be bound to a closed delegate type, so they are rejected before
      // any signature checks.
      if (method.IsGenericMethod || method.ContainsGenericParameters)
        return false;
      if (method.ReturnType != typeof(void))
        return false;
      var pars = method.GetParameters();
      if (pars.Length != 2)
        return false;
      if (pars[0].IsOut || !pars[1].IsOut)
        return false;
      var source = pars[0].ParameterType;
      // GetElementType removes the by-ref wrapper from the out parameter, so for "out int" this
      // gives int.
      var target = pars[1].ParameterType.GetElementType();

      if (source == target)
        // Ignore shallow copies, wrappers, and base cast conversions
        return false;

      if (pars[0].IsOut || !pars[1].IsOut)
        return false;

      // Don't know if we can make this thread safe without locking - why would we need to lock outside conversion type
      // registration anyway - once the registration is built, we don't need to block on conversion.
      lock (_registrationLock)
      {
        // A stored null counts as an empty slot and is replaced. A non-null existing entry wins,
        // so the first method registered for a pair is kept and any later duplicate returns false.
        if (_methods.TryGetValue((source, target), out var match))
        {
          if (match == null)
            _methods.TryRemove((source, target), out _);
          else
            return false;
        }

        // CreateDelegate throws if the method signature does not match
        // ConversionDelegate<source,target>. The checks above narrow this down to a void method
        // taking (source, out target).
        var delegateType = typeof(ConversionDelegate<,>).MakeGenericType(source, target);
        var @delegate = method.CreateDelegate(delegateType);

        var item = (ConversionAction) Activator.CreateInstance(
          typeof(ConversionAction<,>).MakeGenericType(source, target),
          source,
          target,
          merit,
          explanation,
          @delegate
        );

        _methods[(source, target)] = item;
      }

      return true;
    }

    /// <summary>
    /// Query: get a list of all runtime conversion actions.
    /// </summary>
    public static IEnumerable<ConversionAction> Actions => _methods.Values.ToArray();

    static string MissingConversion(Type source, Type target)
    {
      var sourceName = Naming.Format(source, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None,
        Prose.GrammarCasing.Lower);
      var targetName = Naming.Format(target, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None,
        Prose.GrammarCasing.Lower);
      return "No conversion is defined between " + sourceName + " and " + targetName;
    }

    private static Tuple<Type, Type, ConversionAction?>? _mostRecent;

    /// <summary>
    /// Query: convert a value using the typed conversion action defined between the two types.
    /// If no conversion is defined, this method returns false and the target is given a default value.
    /// </summary>
    public static bool ConvertTQ<TSource, TTarget>(TSource source, out TTarget target)
    {
      var p = typeof(TSource);
      var q = typeof(TTarget);
      // The exact runtime pattern is required. An action keyed on the same types but of another
      // generic shape fails this match and gives default with false.
      if (FindConversion(p, q) is ConversionAction<TSource, TTarget> action)
        return action.TryConvert(source, out target);
      target = default;
      return false;
    }

    /// <summary>
    /// Query: convert a value using the typed conversion action defined between the two types.
    /// If no conversion is defined, this method returns false and the target is given a default value.
    /// </summary>
    public static bool ConvertTQ<TSource, TTarget>(TSource source, out TTarget target, out Merit merit,
      out string explanation)
    {
      var p = typeof(TSource);
      var q = typeof(TTarget);
      if (FindConversion(p, q) is ConversionAction<TSource, TTarget> action)
      {
        merit = action.Merit;
        explanation = action.Explanation;
        var result = action.TryConvert(source, out target, out var exception);
        // On failure, the action's static explanation is replaced by the error text of the
        // exception.
        if (!result)
          explanation = exception;
        return result;
      }

      merit = Merit.Zilch;
      explanation = MissingConversion(p, q);
      target = default;
      return false;
    }

    /// <summary>
    /// Query: convert a value to the specified (or inferred) target type, using the runtime strict conversion server.
    /// If no conversion method is found, this method returns false and the target is given a default value.
    /// </summary>
    public static bool Convert<TTarget>(object? source, out TTarget target)
    {
      target = default;
      if (source == null)
        return false;

      if (Convert(source, typeof(TTarget), out var obj))
      {
        // The unboxing cast relies on the action's target type being TTarget. A null obj would
        // throw here if TTarget is a value type.
        target = (TTarget) obj;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Query: convert a value to the specified (or inferred) target type, using the runtime strict conversion server.
    /// If no conversion method is found, this method returns false and the target is given a default value.
    /// </summary>
    public static bool Convert<TTarget>(object? source, out TTarget target, out Merit merit, out string explanation)
    {
      target = default;
      if (!Convert(source, typeof(TTarget), out var obj, out merit, out explanation))
        return false;
      target = (TTarget) obj;
      return true;
    }

    /// <inheritdoc cref="Convert{TTarget}(object?,out TTarget)"/>
    public static bool Convert(object? source, Type targetType, out object? target)
    {
      target = default;
      if (source == null)
        return false;
      var action = FindConversion(source.GetType(), targetType);
      if (action == null)
        return false;
      // Weak conversion takes the source as object, so the runtime type, not the static type,
      // selects the action.
      return action.TryConvertWeak(source, out target);
    }

    /// <inheritdoc cref="Convert{TTarget}(object?,out TTarget,out Merit,out string)"/>
    public static bool Convert(object? source, Type targetType, out object? target, out Merit merit,
      out string explanation)
    {
      target = default;
      if (source == null)
      {
        merit = Merit.Zilch;
        explanation = "Null values cannot be converted.";
        return false;
      }
      var sourceType = source.GetType();
      var action = FindConversion(sourceType, targetType);
      if (action == null)
      {
        merit = Merit.Zilch;
        explanation = MissingConversion(sourceType, targetType);
        return false;
      }
      merit = action.Merit;
      explanation = action.Explanation;
      var result = action.TryConvertWeak(source, out target, out var exception);
      if (!result)
        explanation = exception;
      return result;
    }

    /// <summary>
    /// Query: convert a typed pear to a pear of the target type, retaining the meta data.
    /// Null pears always convert to null pears.
    /// </summary>
    public static bool ConvertPearStrong<TSource, TTarget>(Pear<TSource>? source, out Pear<TTarget>? target)
    {
      // A null pear counts as a successful conversion that yields null, so callers must not treat
      // a true result as meaning a non-null target.
      if (source == null)
      {
        target = null;
        return true;
      }

      if (ConvertTQ<TSource, TTarget>(source.Item, out var item))
      {
        target = Garden.Pear(item, source.Meta);
        return true;
      }

      target = null;
      return false;
    }

    /// <summary>
    /// Query: convert a typed pear to a pear of the target type, retaining the meta data.
    /// Null pears always convert to null pears.
    /// </summary>
    public static bool ConvertPearStrong<TSource, TTarget>(Pear<TSource>? source, out Pear<TTarget>? target,
      out Merit merit, out string explanation)
    {
      if (source == null)
      {
        target = null;
        // Null inputs report Direct merit, the strongest quality used for a pass-through.
        merit = Merit.Direct;
        explanation = "Null values always convert to other null values.";
        return true;
      }

      if (ConvertTQ<TSource, TTarget>(source.Item, out var item, out merit, out explanation))
      {
        target = Garden.Pear(item, source.Meta);
        return true;
      }

      target = null;
      return false;
    }

    /// <summary>
    /// Query: convert a pear to a pear of the target type, retaining the meta data.
    /// Null pears always convert to null pears.
    /// </summary>
    public static bool ConvertPear<TTarget>(IPear? source, out Pear<TTarget>? target)
    {
      if (source == null)
      {
        target = null;
        return true;
      }

      if (Convert<TTarget>(source.Item, out var item))
      {
        target = Garden.Pear(item, source.Meta);
        return true;
      }

      target = null;
      return false;
    }

    /// <summary>
    /// Query: convert a pear to a pear of the target type, retaining the meta data.
    /// Null pears always convert to null pears.
    /// </summary>
    public static bool ConvertPear<TTarget>(IPear? source, out Pear<TTarget>? target, out Merit merit,
      out string explanation)
    {
      if (source == null)
      {
        target = null;
        merit = Merit.Direct;
        explanation = "Null values always convert to other null values.";
        return true;
      }

      if (Convert<TTarget>(source.Item, out var item, out merit, out explanation))
      {
        target = Garden.Pear(item, source.Meta);
        return true;
      }

      target = null;
      return false;
    }

    /// <summary>
    /// Query: convert a pear to a pear of the target type, retaining the meta data.
    /// Null pears always convert to null pears.
    /// </summary>
    public static bool ConvertPear(IPear? source, Type targetType, out IPear? target)
    {
      if (source == null)
      {
        target = null;
        return true;
      }

      if (Convert(source.Item, targetType, out var item))
      {
        target = Garden.Pear<object>(item, source.Meta);
        return true;
      }

      target = null;
      return false;
    }

    /// <summary>
    /// Query: convert a pear to a pear of the target type, retaining the meta data.
    /// Null pears always convert to null pears.
    /// </summary>
    public static bool ConvertPear(IPear? source, Type targetType, out IPear? target, out Merit merit,
      out string explanation)
    {
      if (source == null)
      {
        target = null;
        merit = Merit.Direct;
        explanation = "Null values always convert to other null values.";
        return true;
      }

      if (Convert(source.Item, targetType, out var item, out merit, out explanation))
      {
        target = Garden.Pear<object>(item, source.Meta);
        return true;
      }

      target = null;
      return false;
    }

    /// <summary>
    /// Convert a value to the target type, but only overwrite the target if the
    /// conversion has a better merit than the one supplied.
    /// </summary>
    public static bool ConvertIfBetter<TTarget>(object? source, ref object? target, ref Merit merit)
    {
      string? explanation = null;
      return ConvertIfBetter<TTarget>(source, ref target, ref merit, ref explanation);
    }

    /// <inheritdoc cref="ConvertIfBetter{TTarget}(object?,ref object?,ref Merit)"/>
    internal static bool ConvertIfBetter<TTarget>(object? source, ref object? target, ref Merit merit,
      ref string? explanation)
    {
      // Lower Merit values are better. The comparison is strict, so an equal merit leaves the
      // existing target alone. A failed conversion never overwrites it.
      if (Convert(source, typeof(TTarget), out var converted, out var newMerit, out var newExplanation) &&
          newMerit < merit)
      {
        merit = newMerit;
        target = converted;
        explanation = newExplanation;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Query: use reflection to get the correct typed conversion action, or
    /// null if no conversion is defined between the two types. The result is
    /// cached for subsequent lookups.
    /// </summary>
    public static ConversionAction<TSource, TTarget>? FindConversion<TSource, TTarget>()
    {
      var action = FindConversion(typeof(TSource), typeof(TTarget));
      if (action == null)
        return null;
      return (ConversionAction<TSource, TTarget>) action;
    }

    /// <summary>
    /// Query: use reflection to get the correct typed conversion action, or
    /// null if no conversion is defined between the two types. The result is
    /// cached for subsequent lookups.
    /// </summary>
    public static ConversionAction? FindConversion(Type sourceType, Type targetType)
    {
      {
        // Reads the one-entry cache as a single tuple copy. A pair of lookups that alternate never
        // hits it. A cached null also returns null at once, so a pair that failed before is not
        // searched again until another pair replaces the cache.
        var recent = _mostRecent;
        if (recent != null && recent.Item1 == sourceType && recent.Item2 == targetType)
          return recent.Item3;
      } // Test the usual case first

      if (_methods.TryGetValue((sourceType, targetType), out var action))
      {
        _mostRecent = new Tuple<Type, Type, ConversionAction?>(sourceType, targetType, action);
        return action;
      }

      {
        // A pair with no conversion is not stored in the dictionary, so it is searched again on
        // each miss of the one-entry cache. Derived actions are added with TryAdd and without the
        // registration lock, so two threads may both build an action and one of them is dropped.
        var action2 = FindCompatibleConversion(sourceType, targetType);
        if (action2 != null)
          _methods.TryAdd((sourceType, targetType), action2);
        _mostRecent = new Tuple<Type, Type, ConversionAction?>(sourceType, targetType, action2);
        return action2;
      }
    }

    private static ConversionAction? FindCompatibleConversion(Type sourceType, Type targetType)
    {
      // Identity or upcast conversions are made on demand rather than registered. TryAddConversion
      // rejects same-type methods, so this is the only place they come from.
      if (targetType.IsAssignableFrom(sourceType))
      {
        // Create a direct cast conversion (source is derived from target)
        var actionType = typeof(ConversionAction<,>).MakeGenericType(sourceType, targetType);
        var method = actionType.GetMethod("CreateDirectCast", BindingFlags.NonPublic | BindingFlags.Static,
          null, Type.EmptyTypes, null);
        if (method == null)
          throw new InvalidOperationException("CreateDirectCast method not found on " + actionType.Name);
        return (ConversionAction) method.Invoke(null, Array.Empty<object>());
      }

      // Strings have extra conversion capabilities due to type assistants
      if (sourceType == typeof(string))
      {
        var @delegate = ConversionDelegateFromAssistantParsing(targetType);
        if (@delegate != null)
        {
          // Found a parsing type assistant method
          return (ConversionAction) Activator.CreateInstance(
            typeof(ConversionAction<,>).MakeGenericType(typeof(string), targetType),
            typeof(string),
            targetType,
            Merit.Fair,
            "Parse " + Naming.Format(targetType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None,
              Prose.GrammarCasing.Lower) + " notation from text.",
            @delegate
          )!;
        }
      }

      // Formatting to text falls back through three steps. First the assistant's Format, then its
      // primary description, and then the type's own ToString.
      if (targetType == typeof(string))
      {
        var @delegate = ConversionDelegateFromAssistantFormatting(sourceType);
        if (@delegate != null)
        {
          // This type cannot be round-tripped, but it can be formatted.
          return (ConversionAction) Activator.CreateInstance(
            typeof(ConversionAction<,>).MakeGenericType(sourceType, targetType),
            sourceType,
            targetType,
            Merit.Fair,
            "Format " + Naming.Format(sourceType, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None,
              Prose.GrammarCasing.Lower) + " as text.",
            @delegate
          )!;
        }
      }

      // Base type search - find the conversion action with the safest base types
      var bestBaseMerit = int.MaxValue; // Minimised
      ConversionAction? bestBase = null;
      // Scans every registered pair for one whose source is an ancestor of the requested source
      // and whose target is a descendant of the requested target. The lowest Merit value wins. On
      // equal merit the first entry met is kept, and the dictionary's enumeration order decides
      // which that is.
      foreach (var entry in _methods)
      {
        if (entry.Value == null)
          continue;
        // Because IsAssignableFrom is true for identical types, an exact registered pair would
        // also match here. Exact pairs are already caught by the TryGetValue lookup in
        // FindConversion, so in practice only true base-type matches reach this test.
        if (entry.Key.sourceType.IsAssignableFrom(sourceType) && targetType.IsAssignableFrom(entry.Key.targetType))
        {
          // Source is descendent of a conversion source and the target is an ancestor of the conversion target.

          // This isn't a suitable conversion if there's already been a stronger match.
          var merit = (int) entry.Value.Merit;
          if (merit < bestBaseMerit)
          {
            // Base cast is stronger than all previous matches
            bestBaseMerit = merit;
            bestBase = entry.Value;
          }
        }
      }

      if (bestBase == null)
        return null;

      // The generic helper needs four type arguments that are only known at runtime, so it is
      // closed through reflection. The MakeGenericMethod constraints hold because of the
      // assignability test in the loop above.
      var delegateObject = typeof(ConversionServer).GetMethod(nameof(ConversionWrapperHelper),
        BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(sourceType, targetType, bestBase.SourceType,
        bestBase.TargetType).Invoke(null, new object[] {bestBase});

      var baseType = typeof(ConversionAction<,>).MakeGenericType(sourceType, targetType);
      var act = (ConversionAction) Activator.CreateInstance(baseType, sourceType, targetType, bestBase.Merit,
        bestBase.Explanation, delegateObject);
      // Derived actions are tagged so they can be told apart from registered ones. They inherit
      // the merit and explanation of the base action they wrap.
      act.Derived = true;

      return act;
    }

    /// <summary>
    /// Wraps a conversion registered between base types so it can serve a more derived source and a
    /// less derived target. The constraints guarantee the input upcasts to TSourceBase and the
    /// output upcasts to TTarget, so no runtime cast can fail here.
    /// </summary>
    private static ConversionDelegate<TSource, TTarget> ConversionWrapperHelper<TSource, TTarget, TSourceBase,
      TTargetBase>(ConversionAction baseAction) where TSource : TSourceBase where TTargetBase : TTarget
    {
      var typedAction = (ConversionAction<TSourceBase, TTargetBase>) baseAction;

      return (TSource source, out TTarget target) =>
      {
        typedAction.Convert(source, out var targetBase);
        target = targetBase;
      };
    }

    private static object? ConversionDelegateFromAssistantParsing(Type targetType)
    {
      var ass = TypeAssistantServer.FindByType(targetType);
      if (ass == null)
        return null;
      // Types without round-tripping support are not parsed. Parsing text back into such a type
      // may not reproduce the value.
      if (!ass.ZupportsRoundTripping)
        return null;

      // Argument Types
      var returnType = typeof(Pear<>).MakeGenericType(targetType);

      // Expression Chaining
      var constExp = Expression.Constant(ass);
      var methodInfo = ass.GetType().GetMethod(nameof(ITypeAssistant.Parse),
        new[] {typeof(string), typeof(string), returnType});
      if (methodInfo == null)
        return null;

      // Expression Setup
      var defaultForString = Expression.Default(typeof(string));
      var stringArgExp = Expression.Parameter(typeof(string), "source");
      var defaultForPearT = Expression.Default(returnType);
      var resultVariableExp = Expression.Variable(typeof(IResult), "result");
      // Calls Parse with the source text as the second argument and defaults for the first and
      // third. The returned IResult is kept so that its Success flag can be checked before Value
      // is read.
      var resultExp = Expression.Assign(resultVariableExp, Expression.Call(constExp, methodInfo,
        defaultForString, stringArgExp, defaultForPearT));

      // Is Successful?
      var resultSuccessExp = Expression.Property(resultVariableExp, "Success");
      var resultErrorExp = Expression.Property(resultVariableExp, "Error");
      var ioException = typeof(ConversionException).GetConstructor(new[] {typeof(Type), typeof(Type), typeof(string)});
      // A failed parse throws ConversionException carrying the parser's error text. TryConvert can
      // report that text as the explanation.
      var checkSuccessExp =
        Expression.IfThen(Expression.IsFalse(resultSuccessExp), Expression.Throw(Expression.New(ioException,
          Expression.Constant(typeof(string)), Expression.Constant(targetType), resultErrorExp)));

      // Output Value Assignment
      var targetRefTypedArgExp = Expression.Parameter(targetType.MakeByRefType(), "target");
      var pearPropExp = Expression.Property(resultVariableExp, "Value");
      // Value is cast to the target type. The cast is assumed to be valid whenever Success is
      // true.
      var targetAssignExp =
        Expression.Assign(targetRefTypedArgExp, Expression.Convert(pearPropExp, targetType));

      // Return
      var voidExp = Expression.Block(new[] {resultVariableExp}, resultExp, checkSuccessExp, targetAssignExp);

      // Return Delegate
      var dele = Expression.Lambda(typeof(ConversionDelegate<,>).MakeGenericType(typeof(string), targetType),
        voidExp, stringArgExp, targetRefTypedArgExp).Compile();
      return dele;
    }

    private static object? ConversionDelegateFromAssistantFormatting(Type sourceType)
    {
      // sourceType.Format(item) / ToString

      // Argument Types
      var sourceParamExp = Expression.Parameter(sourceType, "source");
      var targetParamExp =
        Expression.Parameter(typeof(string).MakeByRefType(), "target");

      Expression returnFormatted;

      // Expression Chaining
      var ass = TypeAssistantServer.FindByType(sourceType);
      // Only round-trippable assistants use Format. The others describe the value through a pear
      // built with null metadata.
      if (ass is {ZupportsRoundTripping: true})
      {
        var methodInfo = typeof(ITypeAssistant).GetMethod(nameof(ITypeAssistant.Format),
          new[] {typeof(object)});
        if (methodInfo == null)
          return null;

        returnFormatted = Expression.Call(Expression.Constant(ass), methodInfo,
          Expression.Convert(sourceParamExp, typeof(object)));
      }
      else if (ass != null)
      {
        var methodInfo = typeof(ITypeAssistant).GetMethod(nameof(ITypeAssistant.DescribePrimary),
          new[] {typeof(IPear)});
        if (methodInfo == null)
          return null;

        var metaType = typeof(MetaData);
        var pearMethod = typeof(Garden).GetMethod(nameof(Garden.IPear),
          new[] {typeof(object), metaType});
        if (pearMethod == (object) null)
          return null;

        var meta = Expression.Constant(null, metaType);
        var pearExp = Expression.Call(pearMethod, Expression.Convert(sourceParamExp, typeof(object)), meta);

        returnFormatted = Expression.Call(Expression.Constant(ass), methodInfo, pearExp);
      }
      else
      {
        // Fallback
        var methodInfo = sourceType.GetMethod(nameof(ToString), Type.EmptyTypes);
        if (methodInfo == null)
          return null;

        returnFormatted = Expression.Call(sourceParamExp, methodInfo);
      }

      // Target Setter
      var setExp = Expression.Assign(targetParamExp, returnFormatted);

      // Expression Complete
      var lambdaBlock = Expression.Block(setExp);

      // Return Dele
      var dele = Expression.Lambda(typeof(ConversionDelegate<,>).MakeGenericType(sourceType, typeof(string)),
        lambdaBlock, sourceParamExp, targetParamExp).Compile();
      return dele;
    }

    /// <summary>
    /// Upgrade non-native types that have counterpart Grasshopper2 implementations - e.g. upgrade
    /// GDI and Eto colours to Types.Colour.Colour.
    /// </summary>
    public static object UpgradeType(object value)
    {
      if (value is System.Drawing.Color gdiColour)
        return Colour.Colour.FromGdi(gdiColour);

      if (value is global::Eto.Drawing.Color drawingColor)
        return Colour.Colour.FromEto(drawingColor);

      // Only the invariant culture and cultures whose LCID is a defined Language value are
      // upgraded. Every other culture is returned unchanged.
      if (value is CultureInfo culture)
      {
        if (culture.Equals(CultureInfo.InvariantCulture))
          return Language.Invariant;
        if (Enum.IsDefined(typeof(Language), culture.LCID))
          return (Language) culture.LCID;
      }

      return value;
    }

    /// <summary>
    /// Downgrade upgraded types to basic types so they can be used externally.
    /// </summary>
    public static object DowngradeType(object value)
    {
      if (value is Types.Colour.Colour colourType)
        return colourType.ToEto().ToGdi();

      if (value is global::Eto.Drawing.Color colour)
        return colour.ToGdi();

      // The conversion to double loses precision beyond 53 bits of mantissa. Magnitudes past the
      // range of double become infinity.
      if (value is BigInteger bigNumber)
        return (double) bigNumber;

      if (value is Angle angle)
        return angle.Radians;

      if (value is Language language)
        return language.Info();

      if (value is Triangle tri)
        return tri.ToPolyline();

      if (value is Tube tube)
        return tube.ToBrep();

      if (value is Sphere rhiSphere)
        return rhiSphere.ToRevSurface();

      return value;
    }

    /// <summary>
    /// Show a GUI window with information about the conversion server.
    /// </summary>
    public static void ShowDiagram()
    {
      // Only one diagram window is kept open at a time. The flag is set back only when that window
      // closes, and it is not synchronised.
      if (_formVisible)
        return;
      _formVisible = true;

      var viewer = new FlexControl
      {
        AllowPan = true,
        AllowZoom = true,
        AllowDrop = false,
        AutoWindowSelect = false,
        MaximumZoom = 10.0f,
        MinimumZoom = 0.5f
      };
      viewer.Projection = new Projection(new PointF(300, 300), 1.0f);
      viewer.ResizeBehaviour = ContentResizeBehaviour.RetainCentre;

      // The diagram is a snapshot of the methods at the time the window opens. Conversions
      // registered or derived later do not appear until the window is reopened.
      var diagram = ConversionDiagram.Create(_methods);

      void OnDraw(object sender, ControlDrawEventArgs e)
      {
        diagram.Draw(e.Graphics.ContentContext, viewer.VisibleFrame);
      }

      viewer.Draw += OnDraw;

      void OnMouseLeave(object? sender, MouseEventArgs e)
      {
        diagram.UnhoverAll();
        viewer.Invalidate();
      }

      viewer.MouseLeave += OnMouseLeave;

      void OnMouseMove(object? sender, MouseEventArgs e)
      {
        // Hover is ignored while any button is held, so that dragging can pan without hover
        // flicker.
        if (e.Buttons != MouseButtons.None)
          return;
        var mouse = viewer.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
        if (diagram.Hover(mouse))
          viewer.Invalidate();
      }

      viewer.MouseMove += OnMouseMove;

      void OnMouseDown(object? sender, MouseEventArgs e)
      {
        if (e.Buttons != MouseButtons.Primary)
          return;
        var mouse = viewer.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
        diagram.Select(mouse);
        viewer.Invalidate();
      }

      viewer.MouseDown += OnMouseDown;

      void OnMouseDwell(object? sender, MouseDwellEventArgs e)
      {
        // Check for endpoints
        var endPoint = diagram.CoincidentEndPoint(e.ContentPoint);
        if (endPoint != null)
        {
          var tooltipBuilder = new StringBuilder();
          tooltipBuilder.AppendLine($"This represents the {endPoint.Name} type, which is part of the '{endPoint.Slot}' category.");
          tooltipBuilder.AppendLine("All available conversions to and from this type are represented by the wires sprouting from it.");
          tooltipBuilder.AppendLine("Click this type to inspect all outgoing wires, or Shift+Click it to inspect all incoming wires.");

          var ass = TypeAssistantServer.FindByType(endPoint.Type);
          var hasTypeAssistant = ass != null;
          var hasCurveAssistant = TypeAssistantServer.FindCurveAssistantByType(endPoint.Type) != null;
          var hasSurfaceAssistant = TypeAssistantServer.FindSurfaceAssistantByType(endPoint.Type) != null;
          var hasBake = (ass != null) && ass.ZupportsBake;
          var hasBoundingBox = (ass != null) && ass.ZupportsBoundingBox;
          var hasTransform = (ass != null) && ass.ZupportsTransform;
          var hasLength = (ass != null) && ass.ZupportsLength;
          var hasArea = (ass != null) && ass.ZupportsArea;
          var hasVolume = (ass != null) && ass.ZupportsVolume;

          // The lookups by id can return null. DrawIcon then calls Draw on a null icon.
          var icons = new IIcon[]
          {
            StandardIcons.Parameters.Generic,
            StandardIcons.Parameters.Curve,
            StandardIcons.Parameters.Surface,
            AbstractIcon.FromName("BakeEgg"),
            ObjectProxies.FindById(new Guid("00000000-2327-4de6-a9a0-64ee73dcf7dc"))?.Icon, // BoundingBox
            ObjectProxies.FindById(new Guid("00000000-e248-4a37-8f17-013bb6f8a63b"))?.Icon, // Transform
            ObjectProxies.FindById(new Guid("00000000-a938-44e4-94e4-c3a24910b005"))?.Icon, // Length
            ObjectProxies.FindById(new Guid("00000000-c01e-43e0-8408-5233a9ea9a0c"))?.Icon, // Area
            ObjectProxies.FindById(new Guid("00000000-ac8d-48de-a12f-30d117a1a8ab"))?.Icon, // Volume
          };

          // The frame is sized for six 24-pixel slots per row. At 28-pixel spacing, the nine icons
          // wrap onto more rows than its one 60-pixel row.
          var frameSize = new Size(6 * 24, 1 * 60);

          void PreProcess(Context context, Rectangle frame)
          {
            // The order of the icons must match the order of the flags drawn below, because each
            // flag is paired with the icon at the same index.
            var point = frame.Location.Move(4, 4);
            DrawIcon(context, icons[0x0], hasTypeAssistant, ref point, frame);
            DrawIcon(context, icons[0x1], hasCurveAssistant, ref point, frame);
            DrawIcon(context, icons[0x2], hasSurfaceAssistant, ref point, frame);
            DrawIcon(context, icons[0x3], hasBake, ref point, frame);
            DrawIcon(context, icons[0x4], hasBoundingBox, ref point, frame);
            DrawIcon(context, icons[0x5], hasTransform, ref point, frame);
            DrawIcon(context, icons[0x6], hasLength, ref point, frame);
            DrawIcon(context, icons[0x7], hasArea, ref point, frame);
            DrawIcon(context, icons[0x8], hasVolume, ref point, frame);
          }

          Frame.Show(endPoint.Icon, "Type " + endPoint.Name,
            tooltipBuilder.ToString(), PreProcess, frameSize);
          return;
        }

        // Check for connections
        var connection = diagram.NearestConnection(e.ContentPoint);
        if (connection is {Hover: true})
        {
          connection.TooltipContent(out var icon, out var title, out var body);
          Frame.Show(icon, title, body);
        }
      }

      viewer.MouseDwell += OnMouseDwell;

      var window = new Form
      {
        Title = "Type Conversion Diagram",
        ShowActivated = true,
        ShowInTaskbar = false,
        Minimizable = false,
        Maximizable = false,
        Width = 600,
        Height = 600,
        Content = viewer,
        Owner = Editor.ThisOrRhino
      };
      window.Closed += (_, __) => { _formVisible = false; };
      window.Show();
    }

    private static bool _formVisible;

    /// <summary>
    /// Draw a single feature icon in the tooltip, greyed out if the feature is not supported,
    /// and advance the insertion point.
    /// </summary>
    internal static void DrawIcon(Context context, IIcon icon, bool strong, ref global::Eto.Drawing.Point point,
      Rectangle frame)
    {
      var iconFrame = new RectangleF(point, new SizeF(24, 24));
      var iconContext = new IconContext(context, iconFrame, context.BackColour);
      if (!strong)
        iconContext = iconContext.WithDisabledFilter();
      icon.Draw(iconContext);
      // Unsupported features are greyed out twice. There is a disabled filter on the icon and a 50
      // % background overlay on top of it.
      if (!strong)
        context.Graphics.FillRectangle(context.BackColour.WithA(0.5f), iconFrame);
      AdvancePoint(ref point, frame);
    }

    /// <summary>
    /// Move the insertion point to the next icon slot, wrapping to a new row at the frame edge.
    /// </summary>
    internal static void AdvancePoint(ref global::Eto.Drawing.Point point, Rectangle frame)
    {
      // The point wraps once its X is within 24 pixels of the right edge. The new row starts 4
      // pixels in and 28 pixels lower, made up of a 24-pixel icon plus a 4-pixel gap.
      if (point.X > frame.Right - 24)
      {
        point = new global::Eto.Drawing.Point(frame.Left + 4, point.Y + 24 + 4);
        return;
      }

      // A 28-pixel step is a 24-pixel icon plus a 4-pixel gap.
      point.X += 28;
    }
  }
}
