/*
 * Immutable triple of non-null types, built the same way as TypePair. Equality compares the three
 * Type objects, and the hash is taken from their assembly-qualified names joined in brackets. A
 * lowercase singular display name from Naming.Format serves ToString and ordering. Hash and name
 * are computed lazily and cached.
 */
using Grasshopper2.Extensions;
using static Grasshopper2.Prose;
using System;

namespace Grasshopper2.Types
{
    /// <summary>
    /// An immutable triple of models types.
    /// </summary>
    public sealed class TypeTriplet : IComparable<TypeTriplet>, IEquatable<TypeTriplet>
    {
      private int _hash;
      private string _name;

      public TypeTriplet(Type typeA, Type typeB, Type typeC)
      {
        TypeA = typeA ?? throw new ArgumentNullException(nameof(typeA));
        TypeB = typeB ?? throw new ArgumentNullException(nameof(typeB));
        TypeC = typeC ?? throw new ArgumentNullException(nameof(typeC));
      }
      public static TypeTriplet Create<T1, T2, T3>() => new TypeTriplet(typeof(T1), typeof(T2), typeof(T3));
      /// <summary>
      /// Only the compile-time types of the arguments matter; the values are discarded.
      /// </summary>
      public static TypeTriplet Create<T1, T2, T3>(T1 argument1, T2 argument2, T3 argument3) => Create<T1, T2, T3>();

      public Type TypeA { get; }
      public Type TypeB { get; }
      public Type TypeC { get; }

      public override string ToString() => GetNameCode();
      public override int GetHashCode()
      {
        int hash = _hash;
        // A computed hash of 0 is indistinguishable from the empty cache and is simply recomputed
        // next time.
        if (hash == 0)
        {
          hash = ("[" + TypeA.AssemblyQualifiedName + ", " + TypeB.AssemblyQualifiedName + ", " + TypeC.AssemblyQualifiedName + "]").GetHashCode();
          _hash = hash;
        }
        return hash;
      }

      public string GetNameCode()
      {
        string name = _name;
        if (name is null)
        {
          // The name takes the form [a, b, c], with each type formatted singular, lowercase and
          // without an article.
          name = $"[{Naming.Format(TypeA, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}, " +
            $"{Naming.Format(TypeB, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}, " +
            $"{Naming.Format(TypeC, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}]";
          _name = name;
        }
        return name;
      }

      #region Interfaces
      bool IEquatable<TypeTriplet>.Equals(TypeTriplet other)
      {
        if (other is null) { return false; }
        if (TypeA != other.TypeA) { return false; }
        if (TypeB != other.TypeB) { return false; }
        if (TypeC != other.TypeC) { return false; }
        return true;
      }
      int IComparable<TypeTriplet>.CompareTo(TypeTriplet other)
      {
        if (other is null) { return 1; }
        // Identical types compare as 0; other triplets fall back to ordinal comparison of their
        // display names.
        if (TypeA == other.TypeA && TypeB == other.TypeB && TypeC == other.TypeC) { return 0; }

        return string.CompareOrdinal(GetNameCode(), other.GetNameCode());
      }
      #endregion

    }
}
