/*
 * TypeTriplet holds three non-null types as a key whose equality compares the types themselves,
 * whose hash comes from their assembly-qualified names and whose ordering uses a readable
 * formatted name. The hash and the name are computed on first use and cached in fields.
 */
using System;
using Grasshopper.Data;

namespace Grasshopper.Types
{
  /// <summary>
  /// Represents a triplet of types used for TryMatchTypePair.
  /// </summary>
  public sealed class TypeTriplet : IComparable<TypeTriplet>, System.IEquatable<TypeTriplet>
  {
    /// <summary>
    /// Zero marks the hash as not yet computed; a string hash of zero is simply recomputed each
    /// call.
    /// </summary>
    private int _hash;
    private string _name;

    public TypeTriplet(Type typeA, Type typeB, Type typeC)
    {
      // Rejecting nulls here lets GetHashCode and GetNameCode dereference the types without
      // checks.
      TypeA = typeA ?? throw new ArgumentNullException(nameof(typeA));
      TypeB = typeB ?? throw new ArgumentNullException(nameof(typeB));
      TypeC = typeC ?? throw new ArgumentNullException(nameof(typeC));
    }
    
    /// <summary>
    /// Create a new type triplet using the selected generic types.
    /// </summary>
    public static TypeTriplet Create<T1,T2,T3>()
    {
      return new TypeTriplet(typeof(T1), typeof(T2), typeof(T3));
    }
    
    /// <summary>
    /// Create a new type triplet using the selected generic types.
    /// </summary>
    public static TypeTriplet Create<T1, T2, T3>(T1 argument1, T2 argument2, T3 argument3)
    {
      // The arguments only let the compiler infer T1 to T3, so the static types are used: a string
      // passed as object yields typeof(object).
      return Create<T1,T2,T3>();
    }

    public Type TypeA { get; }
    public Type TypeB { get; }
    public Type TypeC { get; }
    
    /// <inheritdoc/>
    public override string ToString()
    {
      return GetNameCode();
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      var code = _hash;
      if (code == 0)
      {
        code = $"[{TypeA.AssemblyQualifiedName}, {TypeB.AssemblyQualifiedName}, {TypeC.AssemblyQualifiedName}]".GetHashCode();
        _hash = code;
      }

      return code;
    }

    /// <summary>
    /// Get a unique name for this triplet of Grasshopper data types.
    /// </summary>
    public string GetNameCode()
    {
      var name = _name;
      if (name is null)
      {
        name = $"[{Naming.Format(TypeA, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}, {Naming.Format(TypeB, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}, {Naming.Format(TypeC, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}]";
        _name = name;
      }
      return name;
    }

    bool IEquatable<TypeTriplet>.Equals(TypeTriplet other)
    {
      if (other == null)
        return false;

      // Exact type identity is required, so a derived type never equals its base type here.
      if (TypeA != other.TypeA)
        return false;

      if (TypeB != other.TypeB)
        return false;

      if (TypeC != other.TypeC)
        return false;
      
      return true;
    }

    int IComparable<TypeTriplet>.CompareTo(TypeTriplet other)
    {
      if (other == null)
        return 1;

      // Identical types return 0 without building names; otherwise the order follows an ordinal
      // comparison of the formatted names.
      if (TypeA == other.TypeA && TypeB == other.TypeB && TypeC == other.TypeC)
        return 0;

      return string.CompareOrdinal(GetNameCode(), other.GetNameCode());
    }
  }
}
