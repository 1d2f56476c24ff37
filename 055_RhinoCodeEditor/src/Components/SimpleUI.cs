/*
 * Small themed building blocks for the editor UI. They include a border drawn in the theme's
 * border colour, a message pad that writes text inside that border, a panel that shows one of two
 * controls, and a drop-down and combo box that reload their items when the theme changes. There
 * are also a mnemonic-free label, a scroller and a disabled menu item.
 */
using Rhino.Runtime.Code.Editor.UI;
using RhinoCodeEditor.UI;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
    public class SimpleBorder : BaseDrawable
    {
        /// <summary>
        /// Thickness decides whether the border is drawn and how far its right and bottom edges are
        /// pulled in; the pen itself is always 1 pixel wide.
        /// </summary>
        protected int m_thickness = 1;

        public BindableBinding<SimpleBorder, int> ThicknessBinding => new BindableBinding<SimpleBorder, int>(this,
            Binding.Property<int>(nameof(Thickness)));

        public int Thickness { get => m_thickness; 
            set 
            {
                // A change raises a property change but does not repaint on its own.
                if (m_thickness != value)
                {
                    m_thickness = value;
                    OnPropertyChanged(nameof(Thickness));
                }
            } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Theme == null || Thickness <= 0)
            {
                return;
            }

            DrawBorder(e);
        }

        protected void DrawBorder(PaintEventArgs e)
        {
            using (var border = new Pen(Theme.BorderColor, 1))
            {
                var g = e.Graphics;
                var r = e.ClipRectangle;

                // With Thickness 1 and a 100 by 20 area, the rectangle is 99 by 19, which keeps
                // the right and bottom lines inside the area.
                g.DrawRectangle(border, 0, 0, r.Width - Thickness, r.Height - Thickness);
            }
        }
    }

    public class SimpleMessagePad : SimpleBorder
    {
        protected string m_message;

        public BindableBinding<SimpleMessagePad, string> MessageBinding => new BindableBinding<SimpleMessagePad, string>(this,
            Binding.Property<string>(nameof(Message)));
        
        public string Message { get => m_message; 
            set 
            {
                // Null is stored as an empty string, so null and empty count as the same message.
                var msg = value ?? string.Empty;

                if (m_message != msg)
                {
                    m_message = msg;
                    OnPropertyChanged(nameof(Message));
                }
            } }

        protected override void OnPaint(PaintEventArgs e)
        {
            // An empty message paints only the border, through SimpleBorder.
            if (string.IsNullOrEmpty(m_message))
            {
                base.OnPaint(e);
                return;
            }
            if (Theme == null)
            {
                return;
            }
            using (var brush = new SolidBrush(Theme.TextColor))
            {
                // Text starts at the ruler padding from the top-left corner, in the default system
                // font, and the border is drawn after it.
                e.Graphics.DrawText(SystemFonts.Default(), brush, Ruler.Padding, Ruler.Padding, m_message);
                DrawBorder(e);
            }
        }
    }

    public class SimpleLabel : BaseLabel
    {
        public SimpleLabel()
        {
            // Mnemonics are off, so ampersands show as typed.
            UseMnemonic = false;
        }
    }

    public class SimpleSwapPanel : BasePanel
    {
        protected readonly Control m_primary;
        protected bool m_isToggled = false;
        protected readonly Control m_toggled;

        public BindableBinding<SimpleSwapPanel, bool> ToggledBinding => new BindableBinding<SimpleSwapPanel, bool>(this,
            Binding.Property<bool>(nameof(Toggled)));

        public bool Toggled { get => m_isToggled; 
            set 
            {
                if (m_isToggled != value)
                {
                    m_isToggled = value;
                    OnPropertyChanged(nameof(Toggled));
                    // Only a real change swaps Content between the two controls given at
                    // construction.
                    Content = m_isToggled ? m_toggled : m_primary;
                }
            } }

        public SimpleSwapPanel(Control primary, Control toggled)
        {
            m_primary = primary;
            m_toggled = toggled;
            // The constructor shows the primary content, matching m_isToggled starting false.
            // Setting it to false also keeps the primary.
            Content = m_primary;
        }
    }

    public class SimpleScroller : BaseScrollable
    {
        public SimpleScroller() : base()
        {

        }
    }

    public class ChoiceListDropDown : BaseDropDown
    {
        public ChoiceListDropDown()
        {
            Height = Ruler.ButtonHeight;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            
            // Setting the data store to null and back makes the control reload its items for the
            // new theme. The index is saved first and put back because the reload can drop the
            // selection.
            var index = SelectedIndex;

            var data = DataStore;
            DataStore = null;
            DataStore = data;

            SelectedIndex = index;
        }
    }

    public class ChoiceListComboBox: BaseComboBox
    {
        public ChoiceListComboBox()
        {
            Height = Ruler.ButtonHeight;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            
            // Same reload and selection restore as ChoiceListDropDown.
            var index = SelectedIndex;

            var data = DataStore;
            DataStore = null;
            DataStore = data;

            SelectedIndex = index;
        }
    }

    public class LabelMenuItem : BaseButtonMenuItem
    {
        public LabelMenuItem()
        {
            // Created disabled, so the item only shows its text and cannot be chosen.
            Enabled = false;
        }
    }
}
