using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Diagnostics;

namespace RhinoCodeEditor.Editor.Panels.Consoles;

/// <summary>
/// Custom list item for the diagnostics tray.
/// </summary>
internal class DiagnosticsTrayItem : TreeGridItem
{

    public Image Image
    {
        // Values[0] holds the row icon and Values[1] the title, so the grid's columns must bind to
        // those two indices.
        get => Values[0] as Image;
        set => Values[0] = value;
    }

    public string Title
    {
        get => Values[1] as string;
        set => Values[1] = value;
    }

    public Diagnostic Diagnostic { get; }

    /// <summary>
    /// Initializes a new instance of <see cref="DiagnosticsTrayItem"/> class.
    /// </summary>
    public DiagnosticsTrayItem(Diagnostic diag)
    {
        // Must be allocated before Title is set below, since both properties index into this
        // array.
        Values = new object[2];

        // Set the text to the message.
        if (diag.HasReference)
            Title = $"{diag.Message} ({diag.Id}) {diag.Reference.Position}";
        else
            Title = $"{diag.Message} ({diag.Id})";

        Diagnostic = diag;
    }

    /// <summary>
    /// Sets an icon depending on the diagnostic severity.
    /// </summary>
    /// <param name="error">Icon for <see cref="DiagnosticSeverity.Error"/>.</param>
    /// <param name="warning">Icon for <see cref="DiagnosticSeverity.Warning"/>.</param>
    /// <param name="info">Icon for <see cref="DiagnosticSeverity.Info"/>.</param>
    public void SetIcon(Icon error, Icon warning, Icon info)
    {
        // Any severity other than Error, Warning or Info leaves Image unchanged, so such a row
        // keeps its previous icon or none.
        switch (Diagnostic.Severity)
        {
            case DiagnosticSeverity.Error:
                Image = error;
                return;
            case DiagnosticSeverity.Warning:
                Image = warning;
                return;
            case DiagnosticSeverity.Info:
                Image = info;
                return;
        }
    }
}
