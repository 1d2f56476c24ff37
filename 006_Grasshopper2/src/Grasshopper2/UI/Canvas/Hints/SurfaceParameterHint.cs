/*
 * Floating hint for surface parameters listing the geometry kinds they accept. It adds no logic.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class SurfaceParameterHint : Hint<SurfaceParameter> {

  public SurfaceParameterHint()
   : base("This parameter handles¶surfaces, polysurfaces,¶SubDs and extrusions.",
          Kind.Floating) { }
}
