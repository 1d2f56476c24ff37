using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Coordinates
{
  /// <summary>
  /// Defines a user-defined coordinate system. The coordinate system is used to convert
  /// an array of native values into a point.
  /// </summary>
  public abstract class CoordinateSystem : ICoordinateSystem, IStorable
  {
    /// <summary>
    /// This is a private copy of the element declarations and is never changed after construction.
    /// </summary>
    readonly ICoordinateElement[] _components;

    /// <inheritdoc/>
    public abstract Guid Id { get; }

    const string IoDescriptionKey = "Description";
    const string IoCountKey = "ComponentCount";
    const string IoComponentKey = "Component";

    /// <inheritdoc/>
    public abstract ICoordinateSystem Transform(Transform transform);

    /// <summary>
    /// Convert an array of native values to a point. Validation has already been done on
    /// the array, which can be accessed via the PartAt methods on this coordinate system.
    /// </summary>
    /// <param name="components">Native value array with length equal to the <see cref="ComponentCount"/>.</param>
    /// <param name="point">Point to retrieve if the method returns true.</param>
    /// <param name="message">Failure message to show if the method returns false.</param>
    /// <returns>True if the members of components are valid and a correct point can be retrieved using the specified values.</returns>
    public abstract bool PointAt(object[] components, out Point3d point, out string message);

    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="nomen">Name describing this instance.</param>
    /// <param name="components">All the component declarations. At least one is required.</param>
    /// <exception cref="ArgumentNullException"><paramref name="nomen"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="components"/> is <c>null</c> or empty.</exception>
    protected CoordinateSystem(Nomen nomen, params ICoordinateElement[] components)
    {
      if (nomen is null)
        throw new ArgumentNullException("nomen");
      // An empty array is rejected with the same exception as null, because at least one element
      // is required.
      if (components is null || components.Length == 0)
        throw new ArgumentNullException("components");

      // The array is copied, so later changes to the caller's array do not affect this system.
      _components = components.Duplicate();
      Nomen = nomen;
    }

    /// <summary>
    /// Reader constructor.
    /// </summary>
    protected CoordinateSystem(IReader reader)
    {

    }

    /// <inheritdoc/>
    public virtual void Store(IWriter writer)
    {
      // Store writes the name first, then the element count, then each element under its own
      // indexed key.
      writer.Storable(IoDescriptionKey, Nomen);
      writer.Integer32(IoCountKey, _components.Length);
      for (int i = 0; i < _components.Length; i++)
      {
        // Each element gets a key made from the base key and its index, so all element keys are
        // unique.
        writer.Storable(new Name(IoComponentKey, i), _components[i]);
      }
    }

    /// <inheritdoc/>
    public Nomen Nomen { get; }

    /// <inheritdoc/>
    public int ComponentCount => _components.Length;

    /// <inheritdoc/>
    public ICoordinateElement this[int index] => _components[index];

    /// <inheritdoc/>
    public virtual bool FrameAt(object[] components, out Plane frame, out string message)
    {
      // The frame is Unset on failure, and the message comes from PointAt.
      frame = Plane.Unset;
      if (!PointAt(components, out Point3d pt, out message))
        return false;

      // The default frame is aligned with the world axes at the point. Override this method to
      // give the frame a different orientation.
      frame = new Plane(pt, Vector3d.XAxis, Vector3d.YAxis);
      message = null;
      return true;
    }

  }
}
