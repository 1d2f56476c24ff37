using Eto.Drawing;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// EmptyStack is the most basic implementation of the object stack. This implementation returns
  /// a constant background colour when sampled and always indicates that there are no objects.
  /// </summary>
  public sealed class EmptyStack : IObjectStack
  {
    /// <summary>
    /// The background colour is fixed at construction. Sample and ContinueAndSample both return it,
    /// so compositing over an empty stack blends with this colour.
    /// </summary>
    private readonly Color _colour;

    /// <summary>
    /// Initializes a new instance of the EmptyStack class.
    /// </summary>
    /// <param name="colour">
    /// The background colour to use when sampling.
    /// </param>
    public EmptyStack(Color colour)
    {
      _colour = colour;
    }

    /// <summary>
    /// Returns the background colour value for this object stack.
    /// </summary>
    /// <param name="ray">The ray to sample.</param>
    /// <returns>The background colour.</returns>
    public Color Sample(Ray ray)
    {
      return (_colour);
    }

    /// <summary>
    /// Returns the background colour value for this object stack.
    /// </summary>
    /// <param name="ray">The ray to sample.</param>
    /// <returns>The background colour.</returns>
    public Color ContinueAndSample(Ray ray)
    {
      return (_colour);
    }

    /// <summary>
    /// Always returns -1, indicating that there are no objects in the stack.
    /// </summary>
    /// <param name="x">The horizontal seed coordinate.</param>
    /// <param name="y">The vertical seed coordinate.</param>
    /// <param name="startAt">Each iterated step increments by one, starting at this number.</param>
    /// <returns>-1</returns>
    public int FirstObjectBelow(double x, double y, int startAt)
    {
      // -1 signals no object, so callers iterating layers stop at once.
      return (-1);
    }
    /// <summary>
    /// Always returns -1, indicating that there are no objects in the stack.
    /// </summary>
    /// <param name="x">The horizontal seed coordinate.</param>
    /// <param name="y">The vertical seed coordinate.</param>
    /// <param name="startAt">Each iterated step increments by one, starting at this number.</param>
    /// <returns>-1</returns>
    public int FirstObjectAbove(double x, double y, int startAt)
    {
      return (-1);
    }

    /// <summary>
    /// Always returns an empty array, indicating that there are no objects in the stack.
    /// </summary>
    /// <param name="u">The horizontal seed coordinate.</param>
    /// <param name="v">The vertical seed coordinate.</param>
    /// <param name="startAt">Each iterated step increments by one, starting at this number.</param>
    /// <returns>An empty array.</returns>
    public int[] AllObjectsBelow(double u, double v, int startAt)
    {
      // A new empty array is allocated on every call, so callers may change the result without
      // affecting other calls.
      return (new int[0]);
    }

    /// <summary>
    /// Always returns an empty array, indicating that there are no objects in the stack.
    /// </summary>
    /// <param name="u">The horizontal seed coordinate.</param>
    /// <param name="v">The vertical seed coordinate.</param>
    /// <param name="startAt">Each iterated step increments by one, starting at this number.</param>
    /// <returns>An empty array.</returns>
    public int[] AllObjectsAbove(double u, double v, int startAt)
    {
      return (new int[0]);
    }
  }
}
