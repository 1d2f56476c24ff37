using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Collections.Generic;

using Grasshopper2.Extensions;

using Eto.Drawing;

namespace Grasshopper2.UI
{
  /// <summary>
  /// A bundle may group together a number of ObjectUiWrapper and ensure that each member
  /// of the Bundle is aware of all other members. Instead of creating an
  /// O(N<sup>2</sup>)
  /// structure, each instance is aware of direct list storage of each
  /// individual instance, but without requiring all items to be inside a shared container.
  /// The constructor of the instance ensures that there is at least one bundle,
  /// and each member is aware of each bundle.
  /// </summary>
  public sealed class Bundle<T> where T : IBundleAware
  {
    private readonly T[] _bundle;

    #region constructors
    public Bundle(T owner)
    {
      if (owner == null)
        throw new ArgumentNullException(nameof(owner));

      // A new bundle holds only its owner; the owner's Bundle property is not set here.
      _bundle = new T[] { owner };
    }

    private Bundle(T[] objects)
    {
      if (objects.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(objects));

      // The array is copied so later changes to the caller's array do not reach the bundle.
      _bundle = objects.Duplicate();
      foreach (T item in _bundle)
      {
        if (item == null)
          throw new ArgumentException("Bundle may not contain null entries.");
      }

      foreach (T item in _bundle)
      {
        try
        {
          ((dynamic)item).Bundle = this;
        }
        catch { }
      }
    }
    #endregion

    public int Count => _bundle.Length;

    public IEnumerable<T> Objects
    {
      get
      {
        for (int i = 0; i < _bundle.Length; i++)
          yield return _bundle[i];
      }
    }

    /// <summary>
    /// Since the bundle is aware of all of the members, you may collect
    /// all the min content widths.
    /// </summary>
    public int Union(Func<T, int> method)
    {
      // With a single member this returns that member's value; the starting minimum never
      // survives.
      int union = int.MinValue;
      for (int i = 0; i < _bundle.Length; i++)
        union = Math.Max(union, method(_bundle[i]));
      return union;
    }

    public float Union(Func<T, float> method)
    {
      float union = float.MinValue;
      for (int i = 0; i < _bundle.Length; i++)
        union = Math.Max(union, method(_bundle[i]));
      return union;
    }

    public SizeF Union(Func<T, SizeF> method)
    {
      // The start is an empty size, so the result is never below zero in either dimension.
      SizeF union = SizeF.Empty;
      for (int i = 0; i < _bundle.Length; i++)
        union = Maths.Max(union, method(_bundle[i]));
      return union;
    }

    public void Associate(T obj)
    {
      try
      {
        // Reads the bundle of the other object at runtime; any failure leaves both bundles
        // untouched.
        Associate(((dynamic)obj).Bundle);
      }
      catch { }
    }

    /// <summary>
    /// Takes the members from the other bundle and puts each of the new
    /// members into the bundle.
    /// </summary>
    /// <param name="bundle"></param>
    public void Associate(Bundle<T>? bundle)
    {
      if (bundle == null)
        throw new ArgumentNullException(nameof(bundle));

      if (this == bundle)
        return;

      //Accumulate members that may not be associated.
      T[] bundle2 = _bundle;

      foreach (T obj in bundle._bundle)
      {
        //Is the new addition to this bundle already in the bundle?
        if (bundle2.Contains(obj))
          continue;

        bundle2 = bundle2.Append(obj);
      }

      //Nothing happened.
      if (bundle2 == _bundle)
        return;

      //All members may now see all members of updated bundle.
      new Bundle<T>(bundle2);
    }

    public void Disassociate(T obj)
    {
      if (obj == null)
        throw new ArgumentNullException(nameof(obj));

      //Only disassociate if we actually are in the bundle.
      if (!_bundle.Contains(obj))
        return;

      //Do not remove the item if it is a single instance.
      if (_bundle.Length == 1 && (object)_bundle[0] == (object)obj)
        return;

      //Since this object is is in the bundle
      //create a new instance and ensure that
      //all other object will use that.
      new Bundle<T>(new T[] { obj });

      //Now update current bundle and ensure all other object
      //will use that one with the item removed.
      new Bundle<T>(_bundle.RemoveAll(obj));
    }

    /// <summary>
    /// Creates new bundle instances for all members in the bundle.
    /// </summary>
    public void DisassociateAll()
    {
      if (_bundle.Length < 2)
        return;

      // Every member ends up alone in a fresh bundle.
      foreach (T item in _bundle)
        new Bundle<T>(new T[] { item });
    }
  }
}
