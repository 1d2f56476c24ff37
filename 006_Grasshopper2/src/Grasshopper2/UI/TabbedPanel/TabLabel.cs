/*
 * Represents one chapter tab. Its display name is translated on demand and remeasured on every
 * change, and its size is derived from that width. It also drives the elevation and shrink
 * animations that the drawing code reads. NameChanged fires only after the new width has been
 * stored.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Animation;
using System;
using Grasshopper2.Localisation;

namespace Grasshopper2.UI.TabbedPanel
{
    public sealed class TabLabel
    {
        private string _name;
        private int _sizeWidth;
        private bool _visible;

        public TabLabel(CompositionChapter chapter)
        {
            Chapter = chapter ?? throw new System.ArgumentNullException(nameof(chapter));
            DisplayName = chapter.Name;
            // Starting at English means the constructor's UpdateLocalisedName call does nothing
            // when the primary UI language is also English, so the untranslated chapter name is
            // kept.
            DisplayLanguage = Language.English;
            Bounds = new(PointF.Empty, Size);
            Elevation = Animators.Finished(0F, Duration.Fast, Motion.EaseInOut);
            Shrinkage = Animators.Finished(1F, Duration.Brief, Motion.Linear);
            _visible = true;
            UpdateLocalisedName(Settings.PrimaryUiLanguage);
        }
        internal event EventHandler NameChanged;
        public CompositionChapter Chapter { get; }
        internal void UpdateLocalisedName(Language language)
        {
            if (language == DisplayLanguage) return;
            DisplayLanguage = language;
            // The callback assigns through the DisplayName setter, so the width is remeasured
            // before NameChanged reaches listeners.
            Localisation.Translation.TranslateAndAssign(Chapter.Name, language, n => { DisplayName = n; NameChanged?.Invoke(this, new EventArgs()); });
        }
        private Language DisplayLanguage { get; set; }
        public string DisplayName
        {
            get => _name;
            private set
            {
                _name = value ?? string.Empty;
                var nameSize = StandardFonts.Sans(FontSize.Large, FontStyle.None).MeasureString(_name);
                _sizeWidth = (int)nameSize.Width;
            }
        }
        /// <summary>
        /// Width is the truncated text width plus padding on both sides; a name measuring 50.7
        /// gives 50 + 2 × TabPadding.
        /// </summary>
        public SizeF Size => new(_sizeWidth + 2 * Layout.TabPadding, Layout.TabHeight);
        public bool Visible
        {
            get => _visible;
            internal set
            {
                // Hiding keeps the label in the list and only animates its shrinkage toward 0;
                // showing animates it back to 1.
                _visible = value;
                if (_visible) Expand();
                else Shrink();
            }
        }
        internal Animated<float> Elevation { get; set; }
        internal Animated<float> Shrinkage { get; set; }
        public void Raise()
        {
            if (Elevation.Value1 != 1F) Elevation += 1F;
        }
        public void Lower()
        {
            if (Elevation.Value1 != 0F) Elevation += 0F;
        }
        public void Shrink()
        {
            if (Shrinkage.Value1 != 0F) Shrinkage += 0F;
        }
        public void Expand()
        {
            if (Shrinkage.Value1 != 1F) Shrinkage += 1F;
        }
        public RectangleF Bounds { get; internal set; }
    }
}
