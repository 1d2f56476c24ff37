using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.UI.Canvas;
using Grasshopper.Extensions;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents a collection (bundle) of objects. These objects may be bundled without themselves becoming coupled.
  /// Coupling may become necessary. In such case, <see cref="Bundle{T}.Associate(T)"/> adds a given object to an
  /// existing bundle.
  /// </summary>
  /// <typeparam name="T">The type variable for bundle association.</typeparam>
  public sealed class Bundle<T> where T : IBundleAware
  {
    #region [fields     ]
    /// <summary>
    /// Stores all objects contained in this bundle.
    /// </summary>
    private readonly T[] _bundle;
    #endregion
    #region [constructors]
    /// <summary>
    /// Create a new Bundle from a series of objects.
    /// </summary>
    /// <param name="objects">The objects to bundle.</param>
    public Bundle(IEnumerable<T> objects) : this(objects.ToArray()) { }
    /// <summary>
    /// Create a new Bundle from a series of objects.
    /// </summary>
    /// <param name="objects">The objects to bundle.</param>
    public Bundle(params T[] objects)
    {
      // Throw exceptions.
      if (objects == null || objects.Length == 0) { throw new ArgumentNullException(nameof(objects)); }

      // Duplicate the incoming array.
      _bundle = objects.Duplicate();

      // Run over all items in the set to verify it's content. No items may be null.
      foreach (T obj in _bundle)
      { if (obj is null) { throw new ArgumentException("Bundle may not contain null entries."); } }

      // Impose onto item.
      // BUG: This binding here originally had a tendency to fail occasionally without providing any clue. The try-catch at least stops this from crashing.
      foreach (T item in _bundle)
      {
        // The bundle assigns itself through a dynamic Bundle member that each item is expected to
        // expose; failures are swallowed, so an item may keep its previous bundle.
        try { ((dynamic)item).Bundle = this; }
        catch { /* Just continue since this seems benign. */ }
      }
    }
    #endregion
    #region [interface  ]
    /// <summary>
    /// Duplicates are dropped by Equals, so the result contains each distinct item once, in a's
    /// order followed by b's new items.
    /// </summary>
    public static Bundle<T> operator +(Bundle<T> a, Bundle<T> b)
    {
      // Verify incoming arguments.
      if (a == null) { throw new ArgumentNullException(nameof(a)); }
      // Creating the merged bundle rebinds every item to it, leaving both a and b without their
      // members pointing back.
      if (b == null) { throw new ArgumentNullException(nameof(b)); }

      // Collect all distinct items of both bundles.
      var objects = new List<T>(a._bundle);
      foreach (T item in b._bundle) { if (!objects.Contains(item)) { objects.Add(item); } }

      // Create the new bundle.
      return new Bundle<T>(objects);
    }
    /// <summary>
    /// Delegates to the bundle-first form, so the operand order does not affect the result.
    /// </summary>
    public static Bundle<T> operator +(T obj, Bundle<T> bundle) => bundle + obj;
    public static Bundle<T> operator +(Bundle<T> bundle, T obj)
    {
      // Verify incoming arguments.
      if (bundle == null) { throw new ArgumentNullException(nameof(bundle)); }
      // The object's current bundle is merged rather than the object alone, so all of its existing
      // partners join as well.
      if (obj == null) { throw new ArgumentNullException(nameof(obj)); }

      // Add the bundle of obj and cast the result back to a bundle.
      // BUG: This binding has a tendency to fail occasionally without providing any clue. Apparently, it doesn't handle Bundle<T> <-> dynamic very well.
      // A workaround has to be implemented. The try-catch at least stops this from crashing.
      try { return bundle + ((dynamic)obj).Bundle; }
      catch { return bundle; }
    }
    /// <summary>
    /// Both results rebind their items: obj gets a single-item bundle and the remaining items get
    /// the returned one.
    /// </summary>
    public static Bundle<T> operator -(Bundle<T> bundle, T obj)
    {
      // Verify incoming arguments.
      if (bundle == null) { throw new ArgumentNullException(nameof(bundle)); }
      if (obj == null) { throw new ArgumentNullException(nameof(obj)); }

      // Remove the item from the set.
      var candidate = new List<T>(bundle._bundle);
      // Only the first equal entry is removed; if obj is absent, the copy is unchanged but obj
      // still gets its own bundle.
      candidate.Remove(obj);

      // Give obj a bundle of its own.
      new Bundle<T>(obj);

      // Create the new set.
      return new Bundle<T>(candidate);
    }
    /// <summary>
    /// Gets the number of objects held by the current Bundle instance.
    /// </summary>
    public int Count => _bundle.Length;
    /// <summary>
    /// Returns an enumerable over all items of this <see cref="Bundle{T}"/>.
    /// </summary>
    public IEnumerable<T> Objects { get { for (int i = 0; i < _bundle.Length; i++) { yield return _bundle[i]; } } }
    /// <summary>
    /// Returns the greatest value of the result of applying <paramref name="method"/> over all elements
    /// in this Bundle.
    /// </summary>
    /// <param name="method">The function to apply to each element.</param>
    /// <returns>The greatest result.</returns>
    public int Union(Func<T, int> method)
    {
      // For an empty bundle the result stays int.MinValue, though constructors never produce an
      // empty bundle.
      var pk = int.MinValue;
      for (int i = 0; i < _bundle.Length; i++) { pk = Math.Max(pk, method(_bundle[i])); }
      return pk;
    }
    /// <summary>
    /// Returns the greatest value of the result of applying <paramref name="method"/> over all elements
    /// in this Bundle.
    /// </summary>
    /// <param name="method">The function to apply to each element.</param>
    /// <returns>The greatest result.</returns>
    public float Union(Func<T, float> method)
    {
      // float.MinValue is the most negative float, so any returned value replaces it.
      var pk = float.MinValue;
      for (int i = 0; i < _bundle.Length; i++) { pk = Math.Max(pk, method(_bundle[i])); }
      return pk;
    }
    /// <summary>
    /// Returns the greatest value of the result of applying <paramref name="method"/> over all elements
    /// in this Bundle.
    /// </summary>
    /// <param name="method">The function to apply to each element.</param>
    /// <returns>The greatest result.</returns>
    public SizeF Union(Func<T, SizeF> method)
    {
      // The starting value is zero-size, so the result is never smaller than empty in either
      // dimension.
      var pk = SizeF.Empty;
      for (int i = 0; i < _bundle.Length; i++) { pk = Maths.Max(pk, method(_bundle[i])); }
      return pk;
    }
    /// <summary>
    /// Associate the <paramref name="obj"/> with the current bundle.
    /// </summary>
    /// <param name="obj">The object to associate.</param>
    public void Associate(T obj)
    {
      // BUG: This binding has a tendency to fail occasionally without providing any clue. Apparently, it doesn't handle Bundle<T> <-> dynamic very well.
      // A workaround has to be implemented. The try-catch at least stops this from crashing.
      try { this.Associate(((dynamic)obj).Bundle); }
      catch { }
    }
    /// <summary>
    /// Associate an entire bundle to another. A single bundle collects all associations of the objects it holds. 
    /// </summary>
    /// <param name="bundle">The bundle to associate.</param>
    public void Associate(Bundle<T> bundle)
    {
      // Validate input.
      if (bundle == null) { throw new ArgumentNullException(nameof(bundle)); }

      // Step out if we're dealing with our own bundle.
      if (this == bundle) { return; }

      // Create a temporary variable and cycle all items of the other bundle. Collect all items that are not in our bundle.
      var temp = _bundle;
      // Contains compares items by Equals, so items equal to ones already here are not appended a
      // second time.
      foreach (T item in bundle._bundle)
      { if (!temp.Contains(item)) { temp = temp.Insert(temp.Length, item); } }

      // If nothing was added, there is nothing to do. Otherwise create a new bundle shared by all items.
      if (temp == _bundle) { return; }
      // Constructing the bundle rebinds every item, including the ones from this bundle, so this
      // instance and the other bundle are both left without members.
      var B = new Bundle<T>(temp);
    }

    /// <summary>
    /// Disassociate the <paramref name="obj"/> from this bundle.
    /// </summary>
    /// <param name="obj">The object to disassociate.</param>
    /// <exception cref="ArgumentException">Thrown whenever <paramref name="obj"/> is null.</exception>
    public void Disassociate(T obj)
    {
      // Validate input.
      if (obj == null) { throw new ArgumentNullException(nameof(obj)); }
      // Non-members are ignored silently.
      if (!_bundle.Contains(obj)) { return; }

      // If we are trying to disassociate the last item of this bundle, step out.
      if (_bundle.Length == 1 && (object)_bundle[0] == (object)obj) { return; }

      // Create a separate bundle holding only obj.
      new Bundle<T>(obj);

      // Create a new bundle holding all remaining items.
      new Bundle<T>(_bundle.RemoveAll(obj));
    }
    /// <summary>
    /// Disassociate all objects in this bundle.
    /// </summary>
    public void DisassociateAll()
    {
      // A bundle of one is already standalone, so nothing is rebuilt.
      if (_bundle.Length < 2) { return; }

      // Disassociate by creating a new bundle to each item.
      foreach (var item in _bundle) { new Bundle<T>(item); }
    }
    #endregion
  }
}
