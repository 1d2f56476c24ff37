/*
 * Abstract text box base that exposes Enabled, Visible, PlaceholderText and Font as bindable
 * properties. It raises PropertyChanged for members named by derived classes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;

namespace RhinoGreet.Controls
{
    public abstract class BaseTextBox : TextBox, INotifyPropertyChanged
    {
        /// <summary>
        /// Each of these getters creates a fresh binding on every access. The binding names its
        /// property by a string that must match the TextBox member exactly.
        /// </summary>
        public BindableBinding<BaseTextBox, bool> EnabledBinding => new BindableBinding<BaseTextBox, bool>(this, Binding.Property<bool>("Enabled"));

        public BindableBinding<BaseTextBox, bool> VisibleBinding => new BindableBinding<BaseTextBox, bool>(this, Binding.Property<bool>("Visible"));

        public BindableBinding<BaseTextBox, string> PlaceholderTextBinding => new BindableBinding<BaseTextBox, string>(this, Binding.Property<string>("PlaceholderText"));

        public BindableBinding<BaseTextBox, Eto.Drawing.Font> FontBinding => new BindableBinding<BaseTextBox, Eto.Drawing.Font>(this, Binding.Property<Eto.Drawing.Font>("Font"));

        /// <summary>
        /// Empty by default; derived classes override it to restyle themselves.
        /// </summary>
        protected virtual void OnThemeChanged()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, and a null or empty name raises
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            if (string.IsNullOrEmpty(memberName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
