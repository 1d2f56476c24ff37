using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// Raised with the selector and the appearance that was picked.
/// </summary>
public delegate void SVGSelectorEventHandler(SVGSelector selector, Appearance appearance);

public partial class SVGSelector
{
    /// <summary>
    /// Asks for an SVG file for the icon of the appearance; the file's image, or the current one when nothing is picked.
    /// </summary>
    protected Svg EditSvg(Svg current, Appearance appearance, Control button)
    {
        using var dialog = new OpenFileDialog { Title = Rhino.UI.Localization.LocalizeString("Edit Icon", 95) };
        dialog.Filters.Add(new FileFilter("SVG (*.svg)", ".svg"));
        if (dialog.ShowDialog(button) != DialogResult.Ok || !System.IO.File.Exists(dialog.FileName))
            return current;
        return new Svg(System.IO.File.ReadAllText(dialog.FileName));
    }
}
