using Grasshopper2.Extensions;

namespace Grasshopper2.Expressions;

/// <summary>
/// Resolves variable names into values during expression evaluation.
/// </summary>
public sealed class Resolver
{
  #region static

  /// <summary>
  /// Empty resolver instance.
  /// </summary>
  public static readonly Resolver Empty = new Resolver(Array.Empty<Resolve>());

  #endregion

  private readonly Resolve[] _delegates;

  #region constructor

  private Resolver(params Resolve[] delegates)
  {
    // An empty delegate set is stored as null, so Append and the indexer treat "none" one way.
    if (delegates.IsNullOrEmpty()) { _delegates = null; return; }

    _delegates = delegates;
  }

  /// <summary>
  /// Makes a copy of this resolver.
  /// </summary>
  /// <returns>A copy of this resolver.</returns>
  public Resolver Duplicate()
  {
    // The delegate array is shared, not copied; this is safe only because Append always builds a
    // new array and never changes one in place.
    return new Resolver(_delegates)
    {
      PathIndex = PathIndex,
      ItemIndex = ItemIndex
    };
  }

  /// <summary>
  /// Appends a variable to this resolver.
  /// </summary>
  /// <param name="name">Variable name, must be a valid variable name.</param>
  /// <param name="value">Value associated with this variable.</param>
  /// <returns>A resolver.</returns>
  public Resolver Append(string name, object value)
  {
    if (!Prose.IsVariableName(name, out string message))
      throw new ParsingException(message);

    // The new delegate goes last and the indexer takes the first match, so an earlier binding of
    // the same name hides this one.
    return Append(Wrap(name, value));
  }

  /// <summary>
  /// Appends a resolver delegate to this resolver.
  /// </summary>
  /// <param name="resolverDelegate">Resolving delegate to append.</param>
  /// <returns>A resolver.</returns>
  public Resolver Append(Resolve resolverDelegate)
  {
    if (resolverDelegate is null) return this;
    if (_delegates is null) return new Resolver(resolverDelegate);

    return new Resolver(_delegates.Append(resolverDelegate));
  }

  /// <summary>
  /// Appends another resolver delegate set to this resolver.
  /// </summary>
  /// <param name="other">Other resolver delegate to append.</param>
  /// <returns>A resolver.</returns>
  public Resolver Append(Resolver other)
  {
    if (other is null) return this;
    // With nothing of its own, this resolver returns other itself, including other's PathIndex and
    // ItemIndex.
    if (_delegates.IsNullOrEmpty()) return other;
    if (other._delegates.IsNullOrEmpty()) return this;

    // The resulting resolver starts with PathIndex and ItemIndex at zero.
    return new Resolver(_delegates.Append(other._delegates));
  }

  /// <summary>
  /// Wraps a variable name and object value pair into a resolver delegate.
  /// </summary>
  /// <param name="name">Variable name.</param>
  /// <param name="value">Variable value.</param>
  /// <returns>A resolving delegate.</returns>
  private static Resolve Wrap(string name, object value)
  {
    return (string internalName, int path, int item, out object internalValue) =>
    {
      // The value is set even when the name does not match, so callers must use it only when true
      // is returned.
      internalValue = value;
      return string.Equals(name, internalName, StringComparison.Ordinal);
    };
  }

  #endregion

  #region properties

  /// <summary>
  /// Gets or sets the current branch index in the Data Tree.
  /// </summary>
  public int PathIndex { get; set; }

  /// <summary>
  /// Gets or sets the current item index in the Data Tree.
  /// </summary>
  public int ItemIndex { get; set; }

  #endregion

  /// <summary>
  /// Resolves a variable name into its value. If no delegate resolves the name 'i',
  /// the imaginary unit is returned. Any other unresolved name causes an exception.
  /// </summary>
  public object this[string name]
  {
    get
    {
      if (!_delegates.IsNullOrEmpty())
      {
        for (int i = 0; i < _delegates.Length; i++)
        {
          // Delegates are tried in order of appending; the first that reports a match wins.
          if (_delegates[i](name, PathIndex, ItemIndex, out object value)) return value;
        }
      }

      // A bound variable named i takes priority over the imaginary unit.
      if (name.Length == 1 && name[0] == 'i') return System.Numerics.Complex.ImaginaryOne;

      throw new UnknownVariableException(name);
    }
  }
}
