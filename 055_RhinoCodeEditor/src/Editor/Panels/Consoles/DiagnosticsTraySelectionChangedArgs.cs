using Rhino.Runtime.Code.Diagnostics;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

/// <summary>
/// Provides event data for the diagnostics tray's selection changed event.
/// </summary>
internal sealed class DiagnosticsTraySelectionChangedArgs : EventArgs
{
    public DiagnosticsTrayItem Item { get; }
    public Diagnostic Diagnostic { get; }

    /// <summary>
    /// Initializes a new instance with the new selected item.
    /// </summary>
    public DiagnosticsTraySelectionChangedArgs(DiagnosticsTrayItem item)
    {
        // Diagnostic is copied from the item here, so a null item throws at construction rather
        // than in a handler.
        Item = item;
        Diagnostic = item.Diagnostic;
    }
}
