/*
 * Passed to the ITwig ToMetaArray, ToNullArray and ToPearArray methods; IfExists is zero.
 */
namespace Grasshopper.Data
{
    public enum ToArrayMethod
    {
        IfExists,
        Always
    }
}
