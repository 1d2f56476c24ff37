/*
 * Shading models for assets, including Lambert, Oren-Nayar and Gooch.
 */
namespace Grasshopper.Types.Shapes
{
    public enum AssetShading
    {
        None,
        Full,
        Flat,
        Lambert,
        OrenNayar,
        Gooch
    }
}
