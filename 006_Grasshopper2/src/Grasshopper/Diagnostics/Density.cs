/*
 * Values are bit masks, and each denser level sets every bit of the sparser ones.
 */
namespace Grasshopper.Diagnostics
{
    public enum Density
    {
        None = 0,
        Concise = 0b11111000,
        Middling = 0b11111110,
        Verbose = 0b11111111
    }
}
