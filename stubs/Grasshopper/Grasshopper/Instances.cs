// Stand-in for the older node editor's SDK: the editor's shared objects. There is no editor window
// (DocumentEditor is null); the active document is the one added last to the document server.
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Rhino;

namespace Grasshopper
{
  public static class Instances
  {
    public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();
    public static GH_Document ActiveDocument => DocumentServer.ActiveDocument;
#if WINFORMS
    public static GH_DocumentEditor DocumentEditor => null;
#endif
    public static RhinoDoc ActiveRhinoDoc => RhinoDoc.ActiveDoc;
#if WINFORMS
    public static GH_CursorServer CursorServer { get; } = new GH_CursorServer();
#endif
    public static GH_SettingsServer Settings { get; } = new GH_SettingsServer();
    public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    /// <summary>The canvas documents are shown on (no editor window shows it here).</summary>
    public static GUI.Canvas.GH_Canvas ActiveCanvas => activeCanvas ??= new GUI.Canvas.GH_Canvas();
    static GUI.Canvas.GH_Canvas activeCanvas;
    public static bool IsComponentServer => ComponentServer is not null;
    /// <summary>The editor's Eto window (none here).</summary>
    public static Eto.Forms.Window EtoDocumentEditor => null;
    /// <summary>Redraws the canvas, or every canvas and viewport (nothing is drawn).</summary>
    public static void RedrawCanvas() => activeCanvas?.Refresh();
    public static void RedrawAll() => activeCanvas?.Refresh();
  }
}
