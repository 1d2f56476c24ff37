/*
 * Base for custom-painted controls that carry a Theme and read a RhinoGreetModel from their
 * DataContext. Setting Theme raises PropertyChanged and then repaints through OnThemeChanged. The
 * IPicture members let a frame driver ask whether the control animates and then repaint it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoGreet.Layers;

namespace RhinoGreet.Controls
{
    internal class BaseDrawable : Drawable, IPicture, INotifyPropertyChanged
    {
        protected Layers.Theme m_theme;

        /// <summary>
        /// Each access builds a new binding over the "Theme" property, which lets a model's theme
        /// be bound to this control.
        /// </summary>
        public BindableBinding<BaseDrawable, Layers.Theme> ThemeBinding => new BindableBinding<BaseDrawable, Layers.Theme>(this, Binding.Property<Layers.Theme>("Theme"));

        public Layers.Theme Theme
        {
            get => m_theme;
            // There is no equality check, so every assignment notifies and repaints, even when the
            // same theme is assigned again.
            set
            {
                m_theme = value;
                OnPropertyChanged(nameof(Theme));
                OnThemeChanged();
            }
        }

        /// <summary>
        /// Null when DataContext is unset or holds another type.
        /// </summary>
        protected RhinoGreetModel GetModel() => DataContext as RhinoGreetModel;

        protected bool TryGetModel(out RhinoGreetModel vm)
        {
            vm = GetModel();
            return vm != null;
        }

        /// <summary>
        /// Override to return true so IPicture.HasFrames reports animation; NextFrame then only
        /// repaints.
        /// </summary>
        protected virtual bool CheckHasFrames() => false;

        protected virtual void OnThemeChanged() => Invalidate();

        bool IPicture.HasFrames => CheckHasFrames();

        void IPicture.NextFrame() => Invalidate();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            if (string.IsNullOrEmpty(memberName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
