using System;
using Grasshopper.Data;

namespace Grasshopper.Types
{
  /// <summary>
  /// Represents a pair of types used for TryMatchTypePair.
  /// </summary>
  public sealed class TypePair : IComparable<TypePair>, System.IEquatable<TypePair>
  {
    private int _hash;
    private string _name;

    public TypePair(Type typeA, Type typeB)
    {
      TypeA = typeA ?? throw new ArgumentNullException(nameof(typeA));
      TypeB = typeB ?? throw new ArgumentNullException(nameof(typeB));
    }

    /// <summary>
    /// Create a new type pair using the selected generic types.
    /// </summary>
    public static TypePair Create<T1,T2>()
    {
      return new TypePair(typeof(T1), typeof(T2));
    }

    /// <summary>
    /// Create a new type pair using the selected generic types.
    /// </summary>
    public static TypePair Create<T1,T2>(T1 argument1, T2 argument2)
    {
      return Create<T1, T2>();
    }

    public Type TypeA { get; }
    public Type TypeB { get; }
    
    /// <inheritdoc/>
    public override string ToString()
    {
      return GetNameCode();
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      // Zero means not yet computed; a hash that really is zero is recomputed on every call, which
      // gives the same result.
      var code = _hash;
      if (code == 0)
      {
        // Built from assembly qualified names, so equal type pairs hash alike, in line with
        // Equals.
        code = $"[{TypeA.AssemblyQualifiedName}, {TypeB.AssemblyQualifiedName}]".GetHashCode();
        _hash = code;
      }

      return code;
    }

    /// <summary>
    /// Get a unique name for this pair of Grasshopper data types.
    /// </summary>
    public string GetNameCode()
    {
      var name = _name;
      if (name is null)
      {
        name = $"[{Naming.Format(TypeA, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}, {Naming.Format(TypeB, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}]";
        _name = name;
      }
      return name;
    }

    /// <summary>
    /// Explicit implementation: callers see it only through IEquatable, and object.Equals is not
    /// overridden.
    /// </summary>
    bool IEquatable<TypePair>.Equals(TypePair other)
    {
      if (other == null)
        return false;

      if (TypeA != other.TypeA)
        return false;

      if (TypeB != other.TypeB)
        return false;
      
      return true;
    }

    int IComparable<TypePair>.CompareTo(TypePair other)
    {
      if (other == null)
        return 1;

      if (TypeA == other.TypeA && TypeB == other.TypeB)
        return 0;

      // Types that are not equal are ordered by their display names, so differing pairs with the
      // same name compare as 0.
      return string.CompareOrdinal(GetNameCode(), other.GetNameCode());
    }
  }
}
