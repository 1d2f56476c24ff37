using Grasshopper.Data;
using Rhino.Geometry;

namespace Grasshopper.Parameters
{
    /// <summary>
    /// Interface for <see cref="DataParameter"/> instances that can be targeted using rays.
    /// </summary>
    /// <remarks>Used by bindings in <see cref="Activity.Attributes.RayBindings"/>.</remarks>
    public interface IRayTarget
    {
        /// <summary>
        /// Determines whether a ray can target an item contained within this parameter.
        /// </summary>
        /// <param name="ray">The mouse position as a ray line from the active viewport's frustum.</param>
        /// <param name="beam">The thickness of the ray.</param>
        /// <param name="hit">The nearest target that could be found.</param>
        /// <returns>
        /// True if the parameter contains an item that can be referenced by this ray; False otherwise.
        /// </returns>
        /// <remarks>
        /// Cartesian coordinates inside the ray-line are implied to be screen coordinates.
        /// </remarks>
        bool RayHit(Line ray, double beam, out RayHit hit);

        /// <summary>
        /// Performs a drag operation on an item previously targeted using <see cref="RayHit"/>.
        /// </summary>
        /// <param name="drag">The location the user is dragging the mouse towards.</param>
        /// <param name="hit">The target as it was determined previously using <see cref="RayHit"/>.</param>
        /// <returns>True if the drag succeeds; false otherwise.</returns>
        /// <remarks>
        /// <para>Cartesian coordinates inside the drag-point are implied to be screen coordinates.</para>
        /// <para>The input hit is guaranteed to have been returned by <see cref="RayHit"/> at some point, 
        /// but configuration and underlying data might have changed since the ray-hit was performed.</para>
        /// <para>Risk: Calling this method does not imply a solution so you must call this.ExpireSolution manually
        /// once you are done making modifications to the input data tree.</para>
        /// </remarks>
        bool RayDrag(Point3d drag, RayHit hit);
    }
}
