using System;

using Grasshopper2.Data;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// Type modifiers are little functions that developers make available to end users.
  /// For example, for a string value, we could offer to trim it. Or convert to lowercase.
  /// For unit values, we could convert them to another unit system.
  /// In the wild, this is normally offered as a right-click drop-down menu.
  /// </summary>
  public sealed class TypeModifier<T> : ITypeModifier<T>
  {
    readonly Func<Pear<T>, Pear<T>> _func;

    /// <summary>
    /// Name and info must contain non-whitespace text; the icon may be null.
    /// </summary>
    public TypeModifier(string name, string info, IIcon icon, Func<Pear<T>, Pear<T>> func)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("An actual modifier name is required.");
      if (string.IsNullOrWhiteSpace(info))
        throw new ArgumentException("Actual modifier info is required.");

      _func = func ?? throw new ArgumentNullException("func");
      Name = name;
      Info = info;
      Icon = icon;
    }

    /// <summary>
    /// Gets the name of this modifier.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the descriptive information associated with this modifier.
    /// </summary>
    public string Info { get; }

    public IIcon Icon { get; }


    /// <summary>
    /// Modifies the given pear.
    /// </summary>
    public IPear Modify(IPear pear)
    {
      if (pear is null) throw new ArgumentNullException("pear");
      // The untyped overload only accepts pears of exactly type T and throws on any other pear.
      if (!(pear is Pear<T> p))
        throw new InvalidCastException("Pear is not of the correct type.");
      return Modify(p);
    }

    /// <summary>
    /// Modifies the given pear.
    /// </summary>
    public Pear<T> Modify(Pear<T> pear)
    {
      // The pear is passed through unchecked, so the delegate itself decides how to handle a null
      // pear.
      return _func(pear);
    }
  }
}
