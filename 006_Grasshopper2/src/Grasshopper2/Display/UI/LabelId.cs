using Grasshopper2.Display;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display.UI
{
  /// <summary>
  /// Refers to different columns in the <see cref="Composer"/> and the different sections within.
  /// </summary>
  internal enum LabelId
  {
    /// <summary>
    /// Members alternate standard then selected for each category, so the selection state follows
    /// from parity.
    /// </summary>
    StandardPoints,
    SelectedPoints,
    StandardPlanes,
    SelectedPlanes,
    StandardCurves,
    SelectedCurves,
    StandardEdges,
    SelectedEdges,
    StandardFaces,
    SelectedFaces
  }
}
