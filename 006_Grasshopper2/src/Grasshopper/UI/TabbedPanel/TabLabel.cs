#region Using directives

using System;

using Eto.Drawing;

using Grasshopper.Localisation;
using Grasshopper.UI.Animation;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// A fitting label for a tab to choose a tab panel between chapters.
    /// </summary>
    public sealed class TabLabel
    {
        #region Private fields

        /// <summary>
        /// Encapsulates the storage of the label as a string.
        /// </summary>
        private string _name;
        
        /// <summary>
        /// Encapsulates the storage of the size of the label itself.
        /// </summary>
        private int _sizeWidth;

        /// <summary>
        /// For animation purposes on a per-chapter basis on visibility.
        /// </summary>
        private bool _visible;

        #endregion

        /// <summary>
        /// Instantiate a new label for the desired chapter.
        /// </summary>
        public TabLabel(CompositionChapter chapter)
        {
            // A null chapter throws, so Chapter is never null.
            Chapter = chapter ?? throw new ArgumentNullException(nameof(chapter));
            DisplayName = chapter.Name;
            // English is set before UpdateLocalisedName so that English is skipped and any other
            // language starts a translation.
            DisplayLanguage = Language.English;
            Bounds = new RectangleF(PointF.Empty, Size);
            Elevation = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
            Shrinkage = Animators.Finished(1f, Duration.Brief, Motion.Linear);
            _visible = true;
            // The translated name arrives through a callback, which sets DisplayName and raises
            // NameChanged.
            UpdateLocalisedName(Settings.PrimaryUiLanguage);
        }

        /// <summary>
        /// Internal event called whenever the name is changed..
        /// </summary>
        internal event EventHandler NameChanged;

        #region Public properties

        public CompositionChapter Chapter { get; }

        internal void UpdateLocalisedName(Language language)
        {
            // Calling again with the current language does nothing, so this can run on every draw.
            if (language == DisplayLanguage) return;

            DisplayLanguage = language;

            Translation.TranslateAndAssign(Chapter.Name, language, n =>
            {
                DisplayName = n;
                NameChanged?.Invoke(this, new EventArgs());
            });
        }

        private Language DisplayLanguage { get; set; }

        public string DisplayName
        {
            get => _name;
            private set
            {
                // Null becomes an empty string and the width is measured again, so Size always
                // matches the shown name.
                _name = value ?? string.Empty;
                var size = StandardFonts.Sans(FontSize.Large, FontStyle.None).MeasureString(_name);
                // The width is measured with the large font, not the normal font the label is
                // drawn with.
                _sizeWidth = (int)size.Width;
            }
        }
        
        /// <summary>
        /// The calculated size, based on the name and style (font) of the label.
        /// </summary>
        public SizeF Size => new((float)(_sizeWidth + 2 * Layout.TabPadding), Layout.TabHeight);

        /// <summary>
        /// For animation purposes on a per-chapter basis on visibility.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            internal set
            {
                _visible = value;
                // Showing the label expands it back to 1; hiding it shrinks it to 0 instead of
                // removing it at once.
                if (_visible) Expand();
                else Shrink();
            }
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// For animation purposes on a per-chapter basis on elevation (if indicated).
        /// </summary>
        internal Animated<float> Elevation { get; set; }
        
        /// <summary>
        /// For animation purposes on a per-chapter basis on shrinkage (when empty).
        /// </summary>
        internal Animated<float> Shrinkage { get; set; }

        #endregion

        #region Event functions

        /// <summary>
        /// Animates the elevation.
        /// </summary>
        public void Raise()
        {
            // The check skips a new animation when the target is already 1, so repeated mouse
            // moves do not restart it.
            if (Elevation.Value1 != 1f) Elevation += 1f;
        }

        /// <summary>
        /// Animates the elevation.
        /// </summary>
        public void Lower()
        {
            if (Elevation.Value1 != 0f) Elevation += 0f;
        }

        /// <summary>
        /// Animates the shrinkage.
        /// </summary>
        public void Shrink()
        {
            if (Shrinkage.Value1 != 0f) Shrinkage += 0f;
        }

        /// <summary>
        /// Animates the shrinkage.
        /// </summary>
        public void Expand()
        {
            if (Shrinkage.Value1 != 1f) Shrinkage += 1f;
        }

        /// <summary>
        /// The bounds of the label.
        /// </summary>
        public RectangleF Bounds { get; internal set; }

        #endregion
    }
}
