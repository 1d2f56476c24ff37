using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Toggle 2 way component.
  /// </summary>
  public class Toggle2Font : BaseOptionField
  {
    /// <summary>
    /// Gets the font picker.
    /// </summary>
    protected readonly FontPicker m_picker;

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle2Font"/> class.
    /// </summary>
    public Toggle2Font()
    {
      m_picker = new FontPicker();

      var dot = new TipDot();

      var label = new Label { Style = "dialogs.leftLabel" };

      // This hack ensures the label text expands the width of the column.
      Rows.Add(new TableRow(new TableCell { Control = new StackLayout { Style = "dialogs.horizStackLayout", Items = { label, dot } }, ScaleWidth = true }, m_picker));
      dot.CardBinding.Bind(this, c => c.Card);
      dot.TipBinding.BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?> m) => m.Tip);
      // Visibility needs both the model's Enabled and ShowTipDots; each binding re-checks the
      // other value, so either change updates the dot.
      dot.VisibleBinding.Convert(v => v && ShowTipDots, v => v && ShowTipDots).BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?> m) => m.Enabled);
      dot.VisibleBinding.Convert(v => v && GetModel()?.Enabled == true, v => v && GetModel()?.Enabled == true).Bind(this, c => c.ShowTipDots);
      dot.ThemeBinding.Bind(this, c => c.Theme);

      label.TextBinding.BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?> m) => m.Title);
      // The picker always holds a font: a null model value shows the system default font, and the
      // model is read through ValueOrDefault.
      m_picker.BindDataContext(Binding.Delegate<FontPicker, Rhino.Runtime.Code.Display.Font?>(
          p => p.Value.ToDisplayFont(),
          (p, f) => p.Value = f?.ToEtoFont() ?? SystemFonts.Default(),
          (fp, h) => fp.ValueChanged += h,
          (fp, h) => fp.ValueChanged -= h
          ), Binding.Property((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?> m) => m.ValueOrDefault));

      // The whole field follows the setting's enabled state.
      EnabledBinding.BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?> c) => c.Enabled);
    }

    /// <summary>
    /// Gets the data model.
    /// </summary>
    /// <returns>
    /// Returns the model data context if set; otherwise, <see langword="null"/>.
    /// </returns>
    protected Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?> GetModel() => DataContext as Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<Rhino.Runtime.Code.Display.Font?>;

  }
}
