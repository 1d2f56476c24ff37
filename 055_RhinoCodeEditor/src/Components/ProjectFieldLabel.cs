/*
 * Builds a horizontal field label with the text on the left and a marker dot on the right that
 * shows whether the field is modified. The inner controls' bindings are exposed so callers bind
 * the text and the modified flag directly.
 */
using Eto.Forms;
using Eto.Drawing;

using Rhino.UI;
using Rhino.UI.Forms;
using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Models;

namespace RhinoCodeEditor.Components;

public class ProjectFieldLabel : BaseStackLayout
{
    protected readonly MarkerDot m_mod = new ();
    protected readonly Label m_label = new ();

    public BindableBinding<TextControl, string> TextBinding => m_label.TextBinding;
    public BindableBinding<MarkerDot, bool> IsModifiedBinding => m_mod.IsModifiedBinding;

    public ProjectFieldLabel(bool bold, VerticalAlignment valign = VerticalAlignment.Center)
    {
        m_label.TextAlignment = TextAlignment.Left;
        m_label.VerticalAlignment = VerticalAlignment.Center;

        if (bold) m_label.Font = SystemFonts.Bold();

        // The marker's theme follows this layout's Theme one way only.
        m_mod.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        if (valign is VerticalAlignment.Top)
        {
            // For top alignment the marker is made taller by LargePadding, and its padding is then
            // set to that enlarged height.
            m_mod.Height += Ruler.LargePadding;
            m_mod.Padding = m_mod.Height;
        }

        // Fixed width: the minimum project label width plus one spacing unit.
        Width = Ruler.MinProjectLabelWidth + Ruler.Spacing;

        Orientation = Orientation.Horizontal;
        HorizontalContentAlignment = HorizontalAlignment.Left;
        VerticalContentAlignment = valign;

        AlignLabels = true;

        Items.Add(m_label);
        // The spacer takes the free width, pushing the marker to the right edge.
        Items.Add(SpacerPanel.NewH());
        Items.Add(m_mod);
    }
}
