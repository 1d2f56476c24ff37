/*
 * Option passed to the metadata merge methods of pears, twigs and trees.
 */
namespace Grasshopper.Data.Meta
{
    public enum MergeBehaviour
    {
        Keep = 0x00,
        Overwrite = 0x01,
    }
}
