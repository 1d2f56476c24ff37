/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace Grasshopper2.Geometry.Voronoi
{
    public class Volet
    {
        public Volet()
        {
        }
    }
}
