/*
 * Wraps a PushButton in a drawable for a control board. The wrapper's Command is bound into the
 * inner button's Command and its Theme into the inner button's Theme, so the inner button handles
 * the icon, hover, tooltip and running the command. ControlBoardToggleButton also binds Toggled to
 * the command's Mode. While toggled and enabled, it paints a thin marker strip, and it sizes
 * itself to the icon width and tray height on each theme change.
 */
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code;
using RhinoCodeEditor.UI;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components
{
    public abstract class ControlBoardCommandButton<TCommand> : BaseDrawable where TCommand : class, ICommand
    {
        protected readonly bool m_compact;
        /// <summary>
        /// This is always a PushButton, so a click runs the command's Execute, or its window
        /// Execute, even in the toggle wrapper, and never calls Toggle.
        /// </summary>
        protected readonly PushButton m_button;

        protected TCommand m_command;

        public BindableBinding<ControlBoardCommandButton<TCommand>, TCommand> CommandBinding => new BindableBinding<ControlBoardCommandButton<TCommand>, TCommand>(this,
            Binding.Property<TCommand>(nameof(Command)));

        public virtual TCommand Command
        {
            get => m_command;
            set
            {
                // Assigning the same instance is ignored. Unlike CommandButton, this setter only
                // raises the change and leaves the tooltip and Enabled to the inner button through
                // the binding.
                if (m_command == value) { return; }
                m_command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        public ControlBoardCommandButton(bool compact)
        {
            m_compact = compact;
            m_button = new PushButton(compact);

            // Later assignments to this wrapper's Command flow into the inner button through this
            // binding.
            m_button.CommandBinding.Bind(this, t => t.Command);

            m_button.ThemeBinding.Bind(this, t => t.Theme);

            Content = m_button;
        }
        protected IconSize GetIconSize()
        {
            if (!m_compact)
                return IconSize.Default;

            return IconSize.Compact;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Forwards the leave to the inner button so its hover highlight is cleared when the
            // pointer leaves the wrapper.
            m_button.OnMouseLeft();
        }
    }

    public class ControlBoardPushButton : ControlBoardCommandButton<ICommand>
    {
        public ControlBoardPushButton(bool compact) : base(compact)
        { }
    }

    public class ControlBoardToggleButton : ControlBoardCommandButton<IToggleCommand>
    {
        protected bool m_marker;

        public BindableBinding<ControlBoardToggleButton, bool> ToggledBinding => new BindableBinding<ControlBoardToggleButton, bool>(this,
            Binding.Property<bool>(nameof(Toggled)));

        /// <summary>
        /// The setter always repaints, even when the value is the same, and raises no property
        /// change.
        /// </summary>
        public bool Toggled { get => m_marker;
            set 
            {
                m_marker = value;
                Invalidate();
            } 
        }

        protected int m_markerThickness = 1;
        protected Color m_markerColor = Colors.Black;
        protected VerticalAlignment m_markerAlignment = VerticalAlignment.Bottom;

        public ControlBoardToggleButton(bool compact) : base(compact)
        {
            // Replaces the Bottom field default, so the marker sits on the top edge.
            m_markerAlignment = VerticalAlignment.Top;
            
            // Binds Toggled to the current command's Mode on this same control.
            ToggledBinding.Bind(this, m => m.Command.Mode);

            BackgroundColor = Colors.Transparent;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            m_markerColor = Theme.TrayTextColor;
            // Width follows the compact or default icon width and height follows the tray height;
            // both are read again on every theme change.
            Width = Ruler.GetSizeOf(GetIconSize()).Width;
            Height = Ruler.TrayHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Top puts the strip at y = 0, while Bottom puts it on the last rows; for example, a
            // 24-pixel-high area with thickness 1 gives y = 23.
            float y = m_markerAlignment == VerticalAlignment.Top ? 0 : e.ClipRectangle.Height - m_markerThickness;

            if (m_marker && Enabled)
            {

                e.Graphics.FillRectangle(m_markerColor, 0, y, e.ClipRectangle.Width, m_markerThickness);

            }
        }
    }

}
