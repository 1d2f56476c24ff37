/*
 * Abstract panel base that holds a TrayTabs strip passed in by subclasses and exposes an Expanded
 * flag. The flag raises a property-change notification only when its value actually changes. The
 * background follows the theme's field color each time the theme changes.
 */
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
    public abstract class TrayContainer : BasePanel, ISplitterTray
    {
        public TrayTabs Tabs { get; }

        protected bool m_expanded;
        /// <summary>
        /// Each read builds a new binding object that targets the Expanded property by name.
        /// </summary>
        public BindableBinding<TrayContainer, bool> ExpandedBinding => new(this, Binding.Property<bool>(nameof(Expanded)));
        public bool Expanded
        {
            get => m_expanded;
            set
            {
                if (m_expanded != value)
                {
                    m_expanded = value;
                    OnPropertyChanged(nameof(Expanded));
                }
            }
        }

        protected TrayContainer(TrayTabs tabs)
        {
            Tabs = tabs;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            BackgroundColor = Theme.FieldColor;
        }
    }
}
