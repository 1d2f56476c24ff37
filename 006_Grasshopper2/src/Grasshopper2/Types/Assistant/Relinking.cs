using Grasshopper2.Data.Meta;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
    internal static class Relinking
    {
        /// <summary>
        /// Checks if two objects are the same.
        /// </summary>
        /// <returns><see langword="true"/> when two objects are the same.</returns>
        // NOTE: Strictly speaking, this method is a re-implementation of 'Same' methods of type assistants. But since type assistant
        //       implementations are left to the third-party developers, it is not possible to claim this _is_ the implementation.
        //       So, the correct way to handle this right now is to re-implement the 'Same' methods in type assistant implementations.
        public static bool IsUnchanged(
            object existingItem, MetaData existingMeta,
            object currentItem, MetaData currentMeta)
        {
            // A missing item on either side always counts as changed, never as unchanged.
            if (existingItem is null || currentItem is null)
                return false;

            //Type changes mean NOT unchanged
            if (existingItem.GetType() != currentItem.GetType())
                return false;

            //If meta data changes, consider as changed
            if (!MetaData.Equals(existingMeta, currentMeta))
                return false;

            //Geometry is compared by its data checksum
            if (existingItem is GeometryBase a && currentItem is GeometryBase b)
                return a.DataCRC(0) == b.DataCRC(0); //Check 3dm structure

            // Items that are not geometry fall back to object.Equals. Types that do not override
            // Equals therefore count as unchanged only when both are the same instance.
            return object.Equals(existingItem, currentItem);
        }
    }
}
