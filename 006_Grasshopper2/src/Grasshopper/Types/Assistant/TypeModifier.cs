/*
 * Wraps a caller-supplied function that turns a Pear<T> into another Pear<T>, together with a
 * required name, required info text and an optional icon. The untyped Modify checks the incoming
 * pear's type and then hands it to the typed overload, which simply invokes the function.
 */
using System;

using Grasshopper.Data;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Assistant {

  public sealed class TypeModifier<T> : ITypeModifier<T>, ITypeModifier {

    private readonly Func<Pear<T>, Pear<T>> _func;

    public TypeModifier(string name, string info, IIcon? icon, Func<Pear<T>, Pear<T>> func) {
      if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentException("An actual modifier name is required."); }
      if (string.IsNullOrWhiteSpace(info)) { throw new ArgumentException("Actual modifier info is required."); }
      if (icon is null) { icon = null; /* <-- INTENTIONAL! */ }

      _func = func ?? throw new ArgumentNullException(nameof(func));

      Name = name;
      Info = info;
      Icon = icon;
    }

    public string Name { get; }
    public string Info { get; }
    public IIcon? Icon { get; }

    /// <summary>
    /// A pear that is not a Pear&lt;T&gt; throws InvalidCastException rather than returning null,
    /// so callers must match the modifier to the data type.
    /// </summary>
    public IPear Modify(IPear pear) {
      if (pear is null) { throw new ArgumentNullException(nameof(pear)); }

      Pear<T> cast;
      if (pear is Pear<T> typed) {
        cast = typed;
      } else {
        throw new InvalidCastException("Pear is not of the correct type.");
      }

      return Modify(cast);
    }

    /// <summary>
    /// There is no null check here, so a null pear goes straight to the function.
    /// </summary>
    public Pear<T> Modify(Pear<T> pear) {
      return _func(pear);
    }
  }
}
