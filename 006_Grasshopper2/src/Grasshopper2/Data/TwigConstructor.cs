/*
 * Creates a Twig<T> by closing one of the four open nested Twig<> types over T with reflection and
 * passing the arguments to its constructor.
 */
using System;
using Grasshopper2.Data;

namespace Grasshopper2.Data
{
  internal static class TwigConstructor
  {
    public static readonly Type TypeValue = typeof(Twig<>.TwigValueTypes);
    public static readonly Type TypeValueWithMeta = typeof(Twig<>.TwigValueTypesWithMeta);

    public static readonly Type TypeReference = typeof(Twig<>.TwigNullableTypes);
    public static readonly Type TypeReferenceWithMeta = typeof(Twig<>.TwigNullableTypesWithMeta);

    public static Twig<T> Construct<T>(Type type, params object[] arguments)
    {
      // Activator throws if no constructor fits the arguments, and the as cast yields null if the
      // built instance is not a Twig<T>.
      return Activator.CreateInstance
      (
        type.MakeGenericType(typeof(T)),
        arguments
      ) as Twig<T>;
    }
  }
}
