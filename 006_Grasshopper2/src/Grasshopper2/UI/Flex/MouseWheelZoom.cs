using System;
using System.Runtime.InteropServices;

using Rhino;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Single source of truth for the direction of mouse wheel zoom — every flex canvas zooms
  /// through this. The sign convention (which wheel motion zooms in) is not consistent across
  /// platforms, so it lives here, once, rather than being guessed at by each consumer.
  ///
  /// On Windows a positive wheel delta zooms in, elsewhere a negative one does. Rhino's reverse
  /// zoom setting is only honoured on Windows and macOS (<see cref="HonoursReverseSetting"/>).
  /// </summary>
  internal static class MouseWheelZoom
  {
    private static readonly Boolean IsWindows =
      RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

    private static readonly Boolean HonoursReverseSetting =
      IsWindows || RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

    public static float ZoomStep(float wheelDelta)
      => ZoomStep(wheelDelta, IsWindows, HonoursReverseSetting && RhinoReversesWheelZoom);

    /// <summary>
    /// Convert raw wheel delta to signed zoom steps (positive = zoom in).
    /// </summary>
    public static float ZoomStep(float wheelDelta, bool positiveDeltaZoomsIn, bool rhinoReversesZoom)
    {
      // Normalises the sign so positive always means zoom in before Rhino's reverse setting is
      // applied.
      var zoomSteps = positiveDeltaZoomsIn ? wheelDelta : -wheelDelta;
      return rhinoReversesZoom ? -zoomSteps : zoomSteps;
    }

    private static Boolean RhinoReversesWheelZoom
    {
      get
      {
        try
        {
          // A ZoomScale above 1.0 is read as the reverse setting; any failure to read it falls
          // back to unreversed.
          return Rhino.ApplicationSettings.ViewSettings.ZoomScale > 1.0;
        }
        catch
        {
          return false;
        }
      }
    }
  }
}
