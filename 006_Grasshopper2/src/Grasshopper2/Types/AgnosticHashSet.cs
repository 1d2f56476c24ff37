using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Grasshopper2.Types;

/// <summary>
/// A set of pears which are compared by value, which also tracks whether null was added.
/// </summary>
public sealed class AgnosticHashSet
{
    public AgnosticHashSet()
    {
      _set = new HashSet<Blob>();
    }
    /// <summary>
    /// Creates a new hash set from the pears of the input tree.
    /// Nulls are not added to the set, but <see cref="HasNull"/> is set correctly.
    /// </summary>
    public AgnosticHashSet(ITwig twig)
      : this()
    {
      // Nulls are recorded only through HasNull and never enter the blob set, so Cardinality
      // counts non-null values only.
      HasNull = twig.NullCount > 0;
      if (twig.ItemCount > 0)
      {
        foreach (var pear in twig.NonNullPears)
        { Add(pear);}
      }
    }
    private readonly HashSet<Blob> _set;
    public bool HasNull { get; private set; } = false;
    public int Cardinality => _set.Count;
    public int CardinalityWithNull => _set.Count + (HasNull ? 1 : 0);

    public IEnumerable<IPear> Elements
    {
      get
      {
        foreach (var element in _set)
        { yield return element.Pear; }
      }
    }
    public IEnumerable<IPear> ElementsWithNull
    {
      get
      {
        foreach (var element in _set)
        { yield return element.Pear; }

        if (HasNull) { yield return null; }
      }
    }

    public bool Add(IPear pear)
    {
      if (pear is null)
      {
        if (!HasNull)
        {
          HasNull = true;
          return true;
        }
        else
        { return false; }
      }

      var blob = new Blob(pear);
      return _set.Add(blob);
    }

    public bool Contains(IPear pear)
    {
      if (pear is null) { return HasNull; }

      var blob = new Blob(pear);
      return _set.Contains(blob);
    }

    /// <summary>
    /// Removing null only clears the flag; the blob set is untouched.
    /// </summary>
    public bool Remove(IPear pear)
    {
      if (pear is null)
      {
        if (HasNull)
        {
          HasNull = false;
          return true;
        }
        else
        { return false; }
      }

      var blob = new Blob(pear);
      return _set.Remove(blob);
    }

    /// <summary>
    /// This one works for Rhino-style geometry AND non-Rhino
    /// versions like numbers, booleans, text, etc.
    /// </summary>
    public sealed class Blob : IEquatable<Blob>
    {
      private readonly int _hash;
      private readonly BigInteger? _int;
      private readonly ITypeAssistant _assistant;

      /// <summary>
      /// If no assistant is passed, GetHash looks one up by pear type and stores it in _assistant,
      /// so Equals uses the same assistant that produced the hash.
      /// </summary>
      public Blob(IPear pear, ITypeAssistant assistant = null)
      {
        Pear = pear;
        _assistant = assistant;
        _hash = GetHash(pear, ref _assistant);

        // Integral doubles, ints and BigIntegers all get an integer form. For example, 3.0 and 3
        // compare equal here, provided their hashes already match.
        if (pear.Item is double clayton && clayton.IsInteger64())
        { _int = new BigInteger(clayton); }
        else if (pear.Item is int pauling)
        { _int = new BigInteger(pauling); }
        else if (pear.Item is BigInteger einstein)
        { _int = einstein; }
      }

      private static int GetHash(IPear pear, ref ITypeAssistant assistant)
      {
        assistant ??= TypeAssistantServer.FindByType(pear.Type);
        if (assistant is not null)
        { return assistant.Hash(pear.Item); }

        return pear.Item.GetHashCode();
      }

      public IPear Pear { get; }

      public override int GetHashCode()
      { return _hash; }

      public override bool Equals(object obj)
      { return obj is Blob blob && Equals(blob); }

      public bool Equals(Blob other)
      {
        // Unequal hashes reject early, but equal hashes still need the full check below.
        if (_hash != other._hash) { return false; }

        // Time is precious. Try integers first.
        if (_int.HasValue && other._int.HasValue)
        { return _int.GetValueOrDefault() == other._int.GetValueOrDefault(); }

        // Once the integer shortcut fails, differing types are unequal. Without an assistant the
        // items' own equality is used, matching their own hash codes.
        if (other.Pear.Type != Pear.Type) { return false; }
        if (_assistant is null) { return object.Equals(Pear.Item, other.Pear.Item); }

        return _assistant.Same(Pear.Item, other.Pear.Item);
      }
    }
}
