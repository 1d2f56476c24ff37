/*
 * Declares an empty Volet class with only a parameterless constructor.
 */
using Rhino.Collections;
using Rhino.Geometry;

namespace Grasshopper.Geometry.Voronoi
{
  public class Volet
  {
    public Volet()
    {

    }

    
  }
}
