/*
 * Immutable pair of non-null types used as a key. Equality compares the two Type objects, and the
 * hash comes from their assembly-qualified names. A readable name from Naming.Format serves
 * ToString and ordering. The hash and the name are both computed on first request and cached.
 */
using Grasshopper2.Extensions;
using static Grasshopper2.Prose;
using System;

namespace Grasshopper2.Types
{
    /// <summary>
    /// An immutable pair of models types.
    /// </summary>
    public sealed class TypePair : IComparable<TypePair>, IEquatable<TypePair>
    {
      private int _hash;
      private string _name;

      public TypePair(Type typeA, Type typeB)
      {
        TypeA = typeA ?? throw new ArgumentNullException(nameof(typeA));
        TypeB = typeB ?? throw new ArgumentNullException(nameof(typeB));
      }
      public static TypePair Create<T1, T2>() => new TypePair(typeof(T1), typeof(T2));
      /// <summary>
      /// The arguments only let the compiler infer T1 and T2; their values are ignored, so the pair
      /// reflects the static types, not the runtime ones.
      /// </summary>
      public static TypePair Create<T1, T2>(T1 argument1, T2 argument2) => Create<T1, T2>();

      public Type TypeA { get; }
      public Type TypeB { get; }

      public override string ToString() => GetNameCode();
      public override int GetHashCode()
      {
        int hash = _hash;
        // 0 doubles as the not-yet-computed marker, so a pair whose hash really is 0 recomputes it
        // on each call.
        if (hash == 0)
        {
          hash = ("[" + TypeA.AssemblyQualifiedName + ", " + TypeB.AssemblyQualifiedName + "]").GetHashCode();
          _hash = hash;
        }
        return hash;
      }

      public string GetNameCode()
      {
        string name = _name;
        if (name is null)
        {
          name = $"[{Naming.Format(TypeA, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}, " +
            $"{Naming.Format(TypeB, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}]";
          _name = name;
        }
        return name;
      }

      #region Interfaces
      bool IEquatable<TypePair>.Equals(TypePair other)
      {
        if (other is null) { return false; }
        if (TypeA != other.TypeA) { return false; }
        if (TypeB != other.TypeB) { return false; }
        return true;
      }
      int IComparable<TypePair>.CompareTo(TypePair other)
      {
        if (other is null) { return 1; }
        if (TypeA == other.TypeA && TypeB == other.TypeB) { return 0; }

        // Pairs with different types are ordered by ordinal comparison of their display names.
        return string.CompareOrdinal(GetNameCode(), other.GetNameCode());
      }
      #endregion

    }
}
