using System;
using System.Collections.Generic;
using Grasshopper.Types.Assistant;
using Grasshopper.Data;
using Grasshopper.Types;
using GrasshopperIO.DataBase;

#pragma warning disable IDE0060
#pragma warning disable CA1822
#pragma warning disable IDE0079
#pragma warning disable CA1033

namespace Grasshopper.Types
{
  /// <summary>
  /// Represents a HashSet that is capable of storing <see cref="IPear"/> instances.
  /// </summary>
  /// <since>7.6</since>
  public sealed class AgnosticHashSet
  {
    /// <summary>
    /// Equality uses only Node, the serialized form of the value, so two pears of different types
    /// that write the same node count as the same element. Pear is carried along so the original
    /// value can be enumerated.
    /// </summary>
    internal readonly struct Pair : System.IEquatable<Pair>
    {
      public readonly Node Node;
      public readonly IPear Pear;

      public Pair(Node node, IPear pear)
      {
        Node = node;
        Pear = pear;
      }

      /// <summary>
      /// The hash set calls this through IEquatable; GetHashCode is not overridden, so hashing
      /// falls back to the default struct hash of both fields.
      /// </summary>
      bool System.IEquatable<Pair>.Equals(Pair other)
      {
        return Node.Equals(other.Node);
      }
    }

    private readonly HashSet<Pair> _set;
    /// <summary>
    /// Empty values are not stored in the set; this flag stands in for them, so at most one empty
    /// value is ever counted.
    /// </summary>
    private bool _hasNull;

    /// <summary>
    /// Create a new instance of <see cref="AgnosticHashSet"/>.
    /// </summary>
    /// <since>6.0</since>
    public AgnosticHashSet()
    {
      _set = new HashSet<Pair>();
    }

    /// <summary>
    /// Create a new instance of <see cref="AgnosticHashSet"/> from a tree.
    /// </summary>
    /// <since>0.90.57</since>
    public AgnosticHashSet(ITwig twig)
    {
      // Empty items are recorded only through this flag; the loop below adds only the non-null
      // pears.
      _hasNull = twig.NullCount > 0;
      _set = new HashSet<Pair>();
      if (twig.ItemCount > 0)
      {
        foreach (var item in twig.NonNullPears)
        {
          Add(item);
        }
      }
    }

    /// <summary>
    /// Returns true if the AgnosticHashSet stores null values.
    /// </summary>
    /// <since>6.0</since>
    public bool HasNull
    {
      get { return _hasNull; }
    }

    /// <summary>
    /// Modify the current <see cref="AgnosticHashSet"/> object to contain only elements that are present in that object and in the specified collection.
    /// </summary>
    /// <since>6.0</since>
    public void Intersect(AgnosticHashSet other)
    {
      _set.IntersectWith(other._set);

      // Keeps null only when both sets have it: true and true stay true, any mismatch clears it.
      if (_hasNull != other._hasNull)
      {
        _hasNull = false;
      }
    }

    /// <summary>
    /// Modify the current <see cref="AgnosticHashSet"/> object to contain all elements that are present in itself, the specified collection, or both.
    /// </summary>
    /// <since>6.0</since>
    public void Union(AgnosticHashSet other)
    {
      _set.UnionWith(other._set);
      _hasNull = HasNull || other.HasNull;
    }

    /// <summary>
    /// Remove all elements in the specified collection from the current <see cref="AgnosticHashSet"/> object.
    /// </summary>
    /// <since>6.0</since>
    public void Except(AgnosticHashSet other)
    {
      _set.ExceptWith(other._set);
      // Null is removed only if the other set holds it; otherwise the flag is left as it was.
      if (other.HasNull)
      {
        _hasNull = false;
      }
    }

    /// <summary>
    /// Modify the current <see cref="AgnosticHashSet"/> object to contain only elements that are present either in that object or in the specified collection, but not both.
    /// </summary>
    /// <since>6.0</since>
    public void SymmetricExcept(AgnosticHashSet other)
    {
      _set.SymmetricExceptWith(other._set);
      // Null survives when exactly one of the two sets holds it.
      _hasNull = HasNull != other.HasNull;
    }

    /// <summary>
    /// Gets the number of elements that are contained in a set, not counting the empty value.  
    /// </summary>
    /// <since>6.0</since>
    public int Count
    {
      get { return _set.Count; }
    }

    /// <summary>
    /// Gets the number of elements that are contained in a set, this includes the empty value.
    /// </summary>
    /// <since>6.0</since>
    public int FullCount
    {
      get { return _set.Count + (_hasNull ? 1 : 0); }
    }

    /// <summary>
    /// Enumerates over all elements in the set, not including the empty value.
    /// </summary>
    /// <since>6.0</since>
    public IEnumerable<IPear> Elements
    {
      get
      {
        foreach (var entry in _set)
        {
          yield return entry.Pear;
        }
      }
    }

    /// <summary>
    /// Enumerates over all elements in the set, this includes the empty value.
    /// </summary>
    /// <since>6.0</since>
    public IEnumerable<IPear> AllElements
    {
      get
      {
        foreach (var entry in _set)
        {
          yield return entry.Pear;
        }
        if (HasNull)
        {
          // The empty value comes last, after all stored elements.
          yield return Garden.IPearEmpty();
        }
      }
    }

    /// <summary>
    /// Add an item to the set. If the item is already present in the set, no action is taken. If the item is null, HasNull is set to true.
    /// </summary>
    /// <returns>True if the item is added to the set; otherwise, false.</returns>
    /// <since>6.0</since>
    public bool Add(IPear pear)
    {
      // Empty pears never reach ToNode, so they need no type assistant.
      if (pear.IsEmpty)
      {
        if (!_hasNull)
        {
          _hasNull = true;
          return true;
        }
        return false;
      }
      else
      {
        var pair = new Pair(ToNode(pear), pear);
        return _set.Add(pair);
      }
    }

    /// <summary>
    /// Returns a value indicating whether a value is present in the set.
    /// </summary>
    /// <since>6.0</since>
    public bool Contains(IPear pear)
    {
      if (pear.IsEmpty)
      {
        return _hasNull;
      }
      return _set.Contains(new Pair(ToNode(pear), pear));
    }
    
    /// <summary>
    /// Throws when no type assistant exists for the pear's type, so Add and Contains throw for such
    /// values.
    /// </summary>
    internal static Node ToNode(IPear pear)
    {
      var assistant = TypeAssistantServer.FindByType(pear.Type);
      if (assistant is null)
      {
        throw new Exception($"Values of type '{Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be compared and as such cannot be part of a set.");
      }
      
      var node = Node.Create();
      // The node is the type assistant's serialized form and serves as the comparison key.
      assistant.Write(node, GrasshopperIO.Name.Empty, pear.Item);
      return node;
    }
    
    public static bool AgnosticEquals(object? a, object? b)
    {
      if (a == b)
      {
        return true;
      }
      if (a == null || b == null)
      {
        return false;
      }

      var ta = a.GetType();
      var tb = b.GetType();

      ITypeAssistant? ts;
      // Comparison uses the assistant of the more general type; for example, a base instance and a
      // derived instance are compared with the base type's assistant.
      if (ta.IsAssignableFrom(tb))
      {
        // tb inherits from ta
        ts = TypeAssistantServer.FindByType(ta);
      }
      else if (tb.IsAssignableFrom(ta))
      {
        // ta inherits from tb
        ts = TypeAssistantServer.FindByType(tb);
      }
      else
      {
        // The types are unrelated, so the values cannot be the same.
        return false;
      }

      if (ts is null)
      {
        // A type isn't supported!
        return false;
      }

      // Ask the type assistant to determine if the values are the same!
      return ts.Same(a, b);
    }
  }
}
