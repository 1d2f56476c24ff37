using System;
using System.ComponentModel;
using Grasshopper.Types.Functions;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.UI.Graphing
{
  /// <summary>
  /// Represents a UI counterpart for a typed <see cref="Function"/>.
  /// </summary>
  /// <typeparam name="T">Type of function to create UI for</typeparam>
  public abstract class FunctionUi<T> : FunctionUi where T : Function
  {
    private T _function;
    
    #region Function

    /// <summary>
    /// Initialises a new base instance of the <see cref="FunctionUi{T}"/> class.
    /// </summary>
    /// <param name="original">The original function.</param>
    /// <param name="icon">The preferred function icon.</param>
    protected FunctionUi(T original, IIcon icon)
      : base(original, icon)
    {
      _function = original;
      // Any argument change drops the cached function, so the next access to Func rebuilds it from
      // the current arguments.
      FunctionChanged += (sender, e) => _function = default;
    }

    /// <summary>
    /// Initialises a function instance from serialised data.
    /// </summary>
    /// <param name="reader">The serialiser to deserialise from.</param>
    protected FunctionUi(IReader reader) : base(reader)
    {
      FunctionChanged += (sender, e) => _function = default;
    }

    /// <summary>
    /// Serves as a caching mechanism for functions that, because of dependencies,
    /// cannot be instantiated on creation. Subclasses of this base class will
    /// have to override the <see cref="Function"/> getter to properly handle
    /// instantiating these kinds of functions.
    /// </summary>
    /// <param name="function">The function to overwrite current function with.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected internal void OverrideFunctionCache(T function)
    {
      _function = function;
    }

    /// <summary>
    /// Gets the backing <see cref="Grasshopper.Types.Functions.Function"/> for this UI control.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override Function Function => Func;

    /// <summary>
    /// Gets the backing <typeparamref name="T"/> for this UI control.
    /// </summary>
    public T Func => _function ?? (_function = CreateFromArguments());

    /// <summary>
    /// Creates a new function from inputs.
    /// </summary>
    protected abstract T CreateFromArguments();

    #endregion
    
    #region Vectors

    /// <summary>
    /// Checks whether it is possible to insert a new vector near a provided location.
    /// </summary>
    /// <param name="location">The proposed vector location.</param>
    /// <param name="actualLocation">Outputs a validated vector location.</param>
    /// <returns>True if insertion is possible, false otherwise.</returns>
    public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
    {
      // When the function is null, the requested location is returned unchanged and counts as
      // valid if it is valid.
      actualLocation = location; // Initialise output.
      if (!VariableArguments)
        return false;

      var function = Func;
      if (function != null)
      {
        var y = function.Y(location.X);
        if (!double.IsNaN(y))
        {
          actualLocation = new Point2d(location.X, y);
        }
        else
        {
          // Where Y is undefined at this x, the nearest graph point within 100 units is used; it
          // is Unset and fails the check when nothing is found.
          actualLocation = EstimateProjection(location, 100);
        }
      }

      return actualLocation.IsValid;
    }

    /// <summary>
    /// Tries to insert a new vector near the provided location.
    /// </summary>
    /// <param name="location">The proposed vector location.</param>
    /// <returns>True if insertion is possible, false otherwise.</returns>
    public override bool TryInsertVector(Point2d location)
    {
      if (!VariableArguments)
        return false;

      // Reuses the lowest free index, so grip names can repeat after earlier grips were removed.
      int index = Arguments.LowestUnusedIndex();
      var nomen = new Nomen($"Grip {index}", $"Grip {index} for function {Nomen.Name}.", null, null, 0, Rank.Normal, null);
      Arguments.AddVector(index, nomen, location);
      // Rebuilt straight away because the cache was cleared by the argument-change event.
      _function = CreateFromArguments();
      return true;
    }

    /// <summary>
    /// Tries to remove some vectors.
    /// </summary>
    /// <param name="vectors">The vector arguments to remove.</param>
    /// <returns>True if removal is possible, false otherwise.</returns>
    public override bool TryRemoveVectors(VectorArgument[] vectors)
    {
      if (!VariableArguments)
        return false;

      int oldCount = Arguments.Count;
      foreach (var vector in vectors)
      {
        if (CanRemoveVector(vector))
        {
          // Success is measured by the change in argument count, not by the result of each Delete
          // call.
          Arguments.Delete(vector.Index, true);
        }
      }

      _function = CreateFromArguments();
      int newCount = Arguments.Count;

      return oldCount != newCount;
    }
    
    /// <summary>
    /// Checks whether it is possible to remove a vector.
    /// </summary>
    /// <param name="vector">The vector argument.</param>
    /// <returns>True if removal is possible, false otherwise.</returns>
    protected override bool CanRemoveVector(VectorArgument vector) => VariableArguments;
    
    #endregion
  }
}
