/*
 * Base toolbar bound to an editor model that, while the pointer is over it, sets the model's
 * ShowAlternateRun whenever Shift is held, and clears it when the pointer leaves.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public abstract class EditorDashboard<TModel> : ControlBoard where TModel : class, IEditor
    {
        protected bool m_hover;

        public EditorDashboard()
        {
            BorderBottom = 1;
            LeftTraysSpacing = Ruler.Spacing;
            LeftTraysPadding = Ruler.Padding;
            RightTraysSpacing = Ruler.Spacing;
            RightTraysPadding = Ruler.Padding;
            Height = Ruler.DashboardHeight;
            DisplayPointerCursor = false;
        }
        protected TModel GetModel() => DataContext as TModel;

        protected override void OnMouseEnter(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Guards against subscribing to the keyboard event twice if enter fires again before
            // leave.
            if (m_hover)
                return;
            m_hover = true;
            // Applies the current modifier state at once, since Shift may already be held on
            // entry.
            OnModifiersChanged(null, null);
            Eto.Forms.Keyboard.ModifiersChanged += OnModifiersChanged;
        }

        protected override void OnMouseLeave(Eto.Forms.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Eto.Forms.Keyboard.ModifiersChanged -= OnModifiersChanged;
            // Clearing the flag before the final call forces ShowAlternateRun to false.
            m_hover = false;
            OnModifiersChanged(null, null);
        }

        protected void OnModifiersChanged(object _1, System.EventArgs _2)
        {
            var model = GetModel();
            if (model is null)
                return;
            model.ShowAlternateRun = m_hover && Eto.Forms.Keyboard.Modifiers.HasFlag(Eto.Forms.Keys.Shift);
        }
    }
}
