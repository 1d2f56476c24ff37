using System;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Rolls;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Conversion
{
  /// <summary>
  /// The ConversionServer is the static class in charge of recording and executing conversions between framework-native
  /// types. It maintains indexes of conversion methods which can be created via the namespace-agnostic 'IConversion' interface for convenience.
  /// </summary>
  /// <seealso cref="IConversion"/>
  public static class ConversionServer
  {
    #region Fields

    /// <summary>
    /// Keyed by the exact (source, target) type pair; values are boxed
    /// ConversionDelegate&lt;TFrom,TTo&gt; instances, so callers must cast or invoke them
    /// dynamically.
    /// </summary>
    private static readonly Type2Dictionary<object> _delegates = new Type2Dictionary<object>();
    private static readonly Type2Dictionary<ConversionSequence> _sequences = new Type2Dictionary<ConversionSequence>();
    /// <summary>
    /// Open generic closed over each registered type pair, so every stored delegate has the
    /// matching strongly-typed signature.
    /// </summary>
    private static readonly Type _genericType = typeof(ConversionDelegate<,>);
    #endregion

    #region Delegate recording and retrieval

    /// <summary>
    /// The number of conversions defined on the server.
    /// </summary>
    public static int Count => _delegates.Count;

    /// <summary>
    /// Adds a conversion delegate to the server index.
    /// </summary>
    /// <param name="typeFrom">Input type.</param>
    /// <param name="typeTo">Output type.</param>
    /// <param name="method">Static MethodInfo of a method that conforms to the ConversionDelegate signature.</param>
    /// <returns>True on success, false on duplication or erroneous inputs.</returns>
    internal static bool AddConversionDelegate(Type typeFrom, Type typeTo, MethodInfo method)
    {
      // Build a generic delegate type for the [in] and [out] variables
      var genericDelegateType = _genericType.MakeGenericType(typeFrom, typeTo);
      // inflating a method creates a delegate at the same time.
      var runtimeDelegate = method.CreateDelegate(genericDelegateType);
      // Add it to the delegate index.
      return _delegates.Add(typeFrom, typeTo, runtimeDelegate);
    }

    // MSIL can't do target type resolution within a lambda, so create a new one that returns ref string
    private static Object CreateToStringDelegate<T>()
    {
      // The method group binds ConvertToString<T> with T taken from this method, which is why the
      // delegate is built inside a generic helper rather than a lambda.
      return new ConversionDelegate<T, string>(ConvertToString);
    }

    // Any object converts to their ToString();
    private static Merit ConvertToString<T>(T from, out string to, out string message)
    {
      // Null is rejected before the string check, so a null input never reaches the type assistant
      // lookup or ToString.
      if (from == null) throw new ArgumentNullException(nameof(from));

      // Casting from a string to a string? Why would you create a conversion method for that?!
      var castable = from as string;
      if (castable != null)
      {
        to       = castable;
        message  = null;
        return Merit.Direct;
      }

      // Lookup uses the runtime type, not T, so a value passed as a base type still gets the
      // description registered for its actual type.
      var assist = Types.Assistant.TypeAssistantServer.FindByType(from.GetType());
      if (assist != null)
      {
        to      = assist.DescribePrimary(new Pear<T>(from));
        message = null;
        // Assistant descriptions and plain ToString both rate Fair; only an input that is already
        // a string rates Direct.
        return Merit.Fair;
      }

      to       = from.ToString();
      message  = null;
      return Merit.Fair;
    }

    /// <summary>
    /// Finds a cached conversion delegate by source and target runtime types.
    /// The conversion looks can fail in a number of ways:
    /// - When there are no suitable conversions at all.
    /// - When the conversion cannot be made due to type mismatch in its input. (see ThrowsTypeException below)
    /// - When the conversion considers its input outside of its domain (e.g. converting -1 to Prime).
    /// - When the conversion explicitly fails because of conditions in the input (e.g. 0 % 0).
    /// </summary>
    /// <returns>The object encapsulation of the conversion delegate, or NULL if none exists.</returns>
    public static object FindDelegateByType(Type typeFrom, Type typeTo)
    {
      // Can everything cast into a string?
      if (typeTo == typeof(string))
      {
        // Looked up by name through reflection because the target generic argument is only known
        // at runtime; renaming CreateToStringDelegate breaks this silently at run time.
        var gen = typeof(ConversionServer).GetMethod("CreateToStringDelegate", BindingFlags.NonPublic | BindingFlags.Static);
        // Every request for string output returns a delegate, so this method never returns null
        // for a string target.
        return gen.MakeGenericMethod(typeFrom).Invoke(null, new object[] { });
      }

      // Is there a registered conversion for each progressive type down the parent chain?
      for (; typeFrom != typeof(object); typeFrom = typeFrom.BaseType)
      {
        // Walks the base-type chain, so a conversion registered on a parent type also serves
        // derived types; the nearest registered ancestor wins.
        object result;
        if (_delegates.TryGet(typeFrom, typeTo, out result))
          return result;
      }

      // Interfaces are never consulted and a conversion keyed on object itself is never reached,
      // because the loop stops before object.
      return null;
    }

    /// <summary>
    /// Finds the explicit conversion delegate between two given types.
    /// The two types must be precise source and destination and do not permit inheritance.
    /// </summary>
    /// <typeparam name="TFrom">Inflation type for input.</typeparam>
    /// <typeparam name="TTo">Inflation type for output.</typeparam>
    /// <returns>A conversion delegate of the requested type, or null of no such conversion exists.</returns>
    public static ConversionDelegate<TFrom, TTo> FindDelegate<TFrom, TTo>()
    {
      var typeFrom = typeof(TFrom);
      var typeTo = typeof(TTo);

      // Is the conversion attempting to convert to string?
      if (typeTo == typeof(string))
        return (ConversionDelegate<TFrom, TTo>) CreateToStringDelegate<TFrom>();

      // Does an exact match for this conversion exist?
      object result;
      // Only the exact type pair is checked here; unlike FindDelegateByType, base types of TFrom
      // are not searched.
      if (_delegates.TryGet(typeFrom, typeTo, out result))
        return (ConversionDelegate<TFrom, TTo>) result;

      // Does an intrinsic upcast exist?
      if (typeTo.IsAssignableFrom(typeFrom))
        return (from, out to, out message) =>
        {
          // Boxing then unboxing to TTo is required because the compiler cannot prove TFrom
          // converts to TTo; IsAssignableFrom above guarantees the cast succeeds.
          to      = (TTo) (object) from; // An implicit upcast is valid.
          message = null;
          return Merit.Direct;
        };

      // There's no hope!
      return null;
    }
    #endregion

    #region Actual conversion execution

    /// <summary>
    /// Converts instances using inflated runtime types.
    /// </summary>
    /// <typeparam name="TFrom">Source type on which the conversion has been defined.</typeparam>
    /// <typeparam name="TTo">Target type for which the conversion has been defined.</typeparam>
    /// <param name="from">The piece of input data to convert.</param>
    /// <param name="to">The piece of output data to build.</param>
    /// <param name="message">An optional message or error description to print on the debug console.</param>
    /// <returns>
    /// The resulting merit of the conversion.
    /// Normal conversions can only report as Interesting at their best, if a conversion reports anything above
    /// that level it is advertising a false merit. However, manual conversions could possibly report above that
    /// level on certain null-cases.
    /// </returns>
    public static Merit Convert<TFrom, TTo>(TFrom from, out TTo to, out string message)
    {
      // A null input is a caller error and throws; empty data is expected to be filtered out
      // before this point.
      if (from == null) throw new ArgumentNullException("from");

      var conversionDelegate = FindDelegate<TFrom, TTo>();

      // Are there any suitable conversion delegates available?
      if (conversionDelegate == null)
      {
        to            = default(TTo);
        // Both type names are pluralised and lower-cased to read as a sentence, for example "from
        // booleans to angles".
        var nf = Naming.Format(typeof(TFrom), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
        var nt = Naming.Format(typeof(TTo), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
        message       = "There is no defined conversion from " + nf + " to " + nt + ".";
        // Zilch always comes with a message and to set to default, so callers can test the merit
        // alone.
        return Merit.Zilch;
      }

      // Under normal circumstances this would crash any plug-ins that fire erroneous exceptions in their conversions
      return conversionDelegate(from, out to, out message);
    }

    /// <summary>
    /// Converts an input piece of data to the type given by the output type.
    /// </summary>
    /// <param name="from">The piece of input data to convert.</param>
    /// <param name="to">The piece of output data to build.</param>
    /// <param name="message">An optional message or error description to print on the debug console.</param>
    /// <returns>
    /// The resulting merit of the conversion.
    /// Normal conversions can only report as Interesting at their best, if a conversion reports anything above
    /// that level it is advertising a false merit. However, manual conversions could possibly report above that
    /// level on certain null-cases.
    /// </returns>
    public static Merit Convert<T>(object from, out T to, out string message)
    {
      if (from == null) throw new ArgumentNullException("from");

      // The runtime type of the input picks the delegate, so an object-typed argument still
      // reaches conversions registered for its concrete type or its ancestors.
      var conversionDelegate = FindDelegateByType(from.GetType(), typeof (T));
      if (conversionDelegate == null)
      {
        to = default(T);
        var nf = Naming.Format(from.GetType(), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
        var nt = Naming.Format(typeof(T), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
        message = "There is no defined conversion from " + nf + " to " + nt + ".";
        return Merit.Zilch;
      }

      // Exceptions thrown by the conversion are turned into a Zilch result with the exception
      // text, so one bad conversion cannot abort a caller looping over many items.
      try
      {
        // Invoke the delegate through dynamic dispatch
        return ((dynamic) conversionDelegate)((dynamic) from, out to, out message);
      }
      catch (Exception e)
      {
        to = default(T);
        var nf = Naming.Format(from.GetType(), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
        var nt = Naming.Format(typeof(T), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
        message = "Conversion from " + nf + " to " + nt + " threw: " + e.Message;
        return Merit.Zilch;
      }

    }
  

    /// <summary>
    /// Converts a Pear to the type specified by the output type.
    /// The Meta tags from the input pear will be transferred to the output.
    /// </summary>
    public static Merit ConvertPear<T>(IPear from, out Pear<T> to, out string message)
    {
      // NEVER convert a null pair!
      if (from.IsEmpty)
      {
        // An empty pear converts to an empty pear with Direct merit, so empty inputs never count
        // as a failed conversion.
        to      = Pear<T>.Null;
        message = null;
        return Merit.Direct;
      }

      // Exact casting is always possible.
      if (from.Type == typeof(T))
      {
        // The exact-type shortcut skips the delegate lookup and keeps the meta tags unchanged.
        to      = new Pear<T>((T)from.Item, from.Meta);
        message = null;
        return Merit.Direct;
      }

      // No try/catch here, unlike Convert<T>(object), so an exception thrown by the conversion
      // escapes to the caller.
      var conversionDelegate = FindDelegateByType(from.Type, typeof(T));

      if (conversionDelegate == null)
      {
        var nf   = Naming.Format(from.Type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
        var nt   = Naming.Format(typeof(T), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
        message  = "No known conversion from '"+nf+"' to '"+nt+"'.";
        to       = Pear<T>.Null;
        return Merit.Zilch;
      }

      // Invoke the delegate through dynamic dispatch
      T result;
      // The dynamic call returns dynamic, so it is cast back to Merit before comparing against
      // Zilch.
      var merit = (Merit) ((dynamic) conversionDelegate)((dynamic) from.Item, out result, out message);
      if (merit == Merit.Zilch)
      {
        // On failure the result is discarded and an empty pear returned, so a half-built value
        // never carries the input's meta tags.
        to = Pear<T>.Null;
        return merit;
      }

      to = new Pear<T>(result, from.Meta);
      return merit;
    }
    #endregion

    #region Conversion utilities

    /// <summary>
    /// Attemps to convert a pear of given tyoe into a new IPear of target type if the merit of the new operation exceeds
    /// the one we have been given so far. The meritToBeat is updated iff conversion was successful.
    /// </summary>
    /// <typeparam name="T">Inflation type for output.</typeparam>
    /// <param name="inPair">Input Pear</param>
    /// <param name="outPair">Output Pear</param>
    /// <param name="meritToBeat">In as THE minimum required merit, out as the best merit achieved.</param>
    /// <returns>True if target pear type was returned, false otherwise.</returns>
    internal static bool ConvertPairIfBetter<T>(IPear inPair, ref IPear outPair, ref Merit meritToBeat)
    {
      // There is no way we could possibly beat this so don't even try
      if (meritToBeat == Merit.Direct) return false;

      // Lower Merit values rank as better, with Direct the best; a result is kept only if it is
      // strictly lower than meritToBeat.
      Merit tryMerit;
      T     tryItem;
      string tryMessage;
      
      // try conversion
      tryMerit = Convert<T>(inPair.Item, out tryItem, out tryMessage);

      // if failed, carry on
      if (tryMerit == Merit.Zilch) return false;

      // check if the merit is better than the one we have to beat.
      if (tryMerit >= meritToBeat) return false;

      // update
      meritToBeat = tryMerit;

      // The converted item is wrapped as Pear<object>, not Pear<T>, so outPair's static item type
      // is object while the item keeps its converted runtime type.
      outPair = new Pear<object>(tryItem, inPair.Meta);

      // return new pear.
      return true;
    }

    /// <summary>
    /// Attemps to convert an item of given type into a new item of target type if the merit of the new operation exceeds
    /// the one we have been given so far. The meritToBeat is updated iff conversion was successful.
    /// </summary>
    /// <typeparam name="T">Inflation type for output.</typeparam>
    /// <param name="inData">Input Data</param>
    /// <param name="outData">Output Data</param>
    /// <param name="meritToBeat">In as THE minimum required merit, out as the best merit achieved.</param>
    /// <returns>True if target pear type was returned, false otherwise.</returns>
    internal static bool ConvertIfBetter<T>(object inData, ref object outData, ref Merit meritToBeat)
    {
      // There is no way we could possibly beat this so don't even try
      if (meritToBeat == Merit.Direct) return false;

      Merit tryMerit;
      T     tryItem;
      string tryMessage;

      // try conversion
      tryMerit = Convert<T>(inData, out tryItem, out tryMessage);

      // if failed, carry on
      if (tryMerit == Merit.Zilch) return false;

      // check if the merit is better than the one we have to beat.
      if (tryMerit >= meritToBeat) return false;

      // update
      meritToBeat = tryMerit;
      // outData and meritToBeat change only when true is returned; on false both keep their
      // incoming values.
      outData     = tryItem;

      return true;
    }

    /// <summary>
    /// Converts Net types down to types that are acceptable to use in Roll-E.
    /// </summary>
    /// <param name="value">Input value, can be anything.</param>
    /// <returns>The original value, or a type conversion if the input type was incompatible with Roll-E.</returns>
    public static object UpgradeType(object value)
    {
      // Both GDI and Eto colours map to the framework colour type, so downstream code deals with a
      // single colour representation.
      if (value is System.Drawing.Color)
      {
        var x = (System.Drawing.Color)value;
        return Colour.Colour.FromGdi(x);
      }

      if (value is Eto.Drawing.Color)
      {
        var x = (Eto.Drawing.Color)value;
        return Colour.Colour.FromEto(x);
      }

      return value;
    }

    /// <summary>
    /// Converts .NET types down to types that are acceptable to use in Grasshopper.
    /// </summary>
    /// <param name="value">Input value, can be anything.</param>
    /// <returns>The original value, or a type conversion if the input type was incompatible with Rolle-E.</returns>
    public static object DowngradeType(object value)
    {
      // Checked before the Eto case: a framework colour goes through Eto and ends as a GDI colour,
      // the same output the Eto branch gives.
      var colour = value as Colour.Colour;

      // Convert grasshopper colours into gdi colours.
      if (colour != null)
        return colour.ToEto().ToGdi();

      // Convert eto colours into gdi colours.
      if (value is Eto.Drawing.Color)
      {
        var x = (Eto.Drawing.Color) value;
        return x.ToGdi();
      }

      // Convert BigIntegers into double, will not throw exception if the number is too big.
      if (value is BigInteger)
      {
        var x = (BigInteger) value;
        // Values beyond double's range give infinity instead of throwing, and large values lose
        // precision, for example 2^64+1 becomes 2^64.
        return (double) x;
      }

      // Convert grasshopper angles into radians.
      if (value is Angle)
      {
        // Angles leave as plain radians, so a value of 90 degrees comes out as about 1.5708.
        return ((Angle) value).Radians;
      }

      // Convert triangles to polyline.
      if (value is Triangle)
      {
        return ((Triangle)value).ToPolyline();
      }

      // Convert tubes to brep.
      if (value is Tube)
      {
        return ((Tube)value).ToBrep();
      }

      if (value is Sphere)
      {
        return ((Sphere) value).ToRevSurface();
      }

      // N case, M case, any case!
      return value;
    }
    #endregion
  }
}
