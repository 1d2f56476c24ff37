/*
 * Shows a labelled integer text box with a tip dot, bound to an IToggle2WayAspect<int?> data
 * context. The box edits the model's Value, where empty or unparsable text means null and a null
 * value shows the model's Default as a placeholder. The title, tip and enabled state come from the
 * model, while card, theme and dot visibility follow this field's own properties.
 */
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Toggle 2 way component.
  /// </summary>
  public class Toggle2Number : BaseOptionField
  {
    /// <summary>
    /// Gets the text box.
    /// </summary>
    protected readonly SafeTextBox m_text;

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle2Number"/> class.
    /// </summary>
    public Toggle2Number()
    {
      m_text = new()
      {
        Style = "dialogs.compactSafeTextBox",
      };

      var dot = new TipDot();

      var label = new Label { Style = "dialogs.leftLabel" };

      // This hack ensures the label text expands the width of the column.
      Rows.Add(new TableRow(new TableCell { Control = new StackLayout { Style = "dialogs.horizStackLayout", Items = { label, dot } }, ScaleWidth = true }, m_text));

      dot.CardBinding.Bind(this, c => c.Card);
      dot.TipBinding.BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?> m) => m.Tip);
      // The dot shows only when both the model's Enabled and ShowTipDots are true; each one-way
      // binding checks the other condition, so a change to either one recomputes visibility.
      dot.VisibleBinding.Convert(v => v && ShowTipDots, v => v && ShowTipDots).BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?> m) => m.Enabled, DualBindingMode.OneWay);
      dot.VisibleBinding.Convert(v => v && GetModel()?.Enabled == true, v => v && GetModel()?.Enabled == true).Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
      dot.ThemeBinding.Bind(this, c => c.Theme);

      label.TextBinding.BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?> m) => m.Title);

      // The text is parsed again each time the inner box's text changes: "12" gives 12, while "",
      // "abc" or an out-of-range number gives null.
      m_text.BindDataContext(Binding.Delegate<SafeTextBox, int?>(
          tb => int.TryParse(tb.Text ?? string.Empty, out int val) ? val : (int?)null,
          (tb, f) =>
          {
            if (f is null)
            {
              // A null value clears the text and shows Default as a hint, so a Default of 4
              // appears as the placeholder "4".
              tb.PlaceholderText = GetModel()?.Default?.ToString() ?? string.Empty;
              tb.Text = string.Empty;
              return;
            }

            tb.PlaceholderText = string.Empty;
            tb.Text = f.ToString();
          },
           (stb, h) => stb.InnerTextBox.TextChanged += h,
          (stb, h) => stb.InnerTextBox.TextChanged -= h
          ), Binding.Property((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?> m) => m.Value));

      m_text.ThemeBinding.Bind(this, t => t.Theme);
      m_text.InnerTextBox.KeyDown += (s, e) =>
      {
        // Escape cancels the enclosing dialog, and marking the key handled stops further
        // processing of it.
        if (Eto.Forms.Keys.Escape == e.Key)
        {
          e.Handled = true;
          FindParent<BaseDialog>().Cancel();
        }
      };

      EnabledBinding.BindDataContext((Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?> c) => c.Enabled);
    }

    /// <summary>
    /// Gets the data model.
    /// </summary>
    /// <returns>
    /// Returns the model data context if set; otherwise, <see langword="null"/>.
    /// </returns>
    protected Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?> GetModel() => DataContext as Rhino.Runtime.Code.Editor.Aspects.IToggle2WayAspect<int?>;
  }
}
