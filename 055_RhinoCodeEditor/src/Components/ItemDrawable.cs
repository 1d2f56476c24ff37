using System;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// Represents a drawable items with a <see cref="DataContext"/> of type <typeparamref name="TItem"/>.
    /// </summary>
    /// <typeparam name="TItem">Type of the data context.</typeparam>
    public abstract class ItemDrawable<TItem> : SelectableDrawable
      where TItem : class
    {
        /// <summary>
        /// Gets a value indicating whether a <typeparamref name="TItem"/> exists.
        /// </summary>
        public bool HasItem => DataContext is TItem;

        /// <summary>
        /// Gets the <typeparamref name="TItem"/>, if it exists. Otherwise returns null.
        /// </summary>
        public TItem Item => DataContext as TItem;

        /// <summary>
        /// Gets the tool tip binding.
        /// </summary>
        public BindableBinding<ItemDrawable<TItem>, string> ToolTipBinding =>
          new BindableBinding<ItemDrawable<TItem>, string>(this, Binding.Property<string>(nameof(ToolTip)));


        /// <summary>
        /// Placeholder colours until the first theme change fills them from the theme.
        /// </summary>
        protected Color m_textColor = Colors.Black;
        protected Color m_activeTextColor = Colors.Black;
        protected Color m_accentTextColor = Colors.Black;
        protected Color m_accentActiveTextColor = Colors.Black;

        /// <summary>
        /// Copies the theme's text colours into fields so drawing code reads them without going
        /// back to the theme each time.
        /// </summary>
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            m_textColor = Theme.TextColor;
            m_activeTextColor = Theme.TextActiveColor;
            m_accentTextColor = Theme.TextAccentColor;
            m_accentActiveTextColor = Theme.TextAccentActiveColor;
        }
        /// <summary>
        /// A new data context can change the item, its title or its status, so the row must be
        /// redrawn.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // Redraws even when the new context is not a TItem, so a cleared row does not keep old
            // content.
            Invalidate();
        }
    }
}
