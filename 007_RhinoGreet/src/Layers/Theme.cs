/*
 * Supplies the colors and fonts that controls paint with, choosing light or dark variants from
 * IsDark. The parameterless constructor follows the host's dark-mode setting. When the host theme
 * changes, it updates IsDark, refreshes the shared hover color, then raises PropertyChanged for
 * IsDark followed by ThemeChanged, so bound controls and listeners can repaint. Light and Dark
 * return lazily created fixed-mode instances that do not subscribe to host changes. Fonts are
 * created on first use for each instance, at larger point sizes on macOS.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Rhino.UI;

namespace RhinoGreet.Layers
{
    internal class Theme : INotifyPropertyChanged
    {
        protected static readonly Color s_white = Colors.White;
        protected static readonly Color s_black = Colors.Black;
        protected static readonly Color s_trans = Colors.Transparent;
        /// <summary>
        /// Fallback returned by RecentCellHover when the host lookup produced no color.
        /// </summary>
        protected static readonly Color s_unset = Colors.Red;
        /// <summary>
        /// FromHex parses each hex string into a packed integer for Color.FromRgb. The fields
        /// ending in L and D are the light and dark variants that the properties below choose
        /// between.
        /// </summary>
        protected static readonly Color s_inkgray = Color.FromRgb(FromHex("7F7F80"));
        protected static readonly Color s_formClose = Color.FromRgb(FromHex("A9A9A9"));
        protected static readonly Color s_promptButton = Color.FromRgb(FromHex("B12222"));
        protected static readonly Color s_promptButtonBorder = Color.FromRgb(FromHex("B12222"));
        protected static readonly Color s_promptButtonHover = Color.FromRgb(FromHex("C80202"));
        protected static readonly Color s_recentOpeningFill = Color.FromArgb(50, 50, 50, 180);
        protected static readonly Color s_inkgraydarkL = Color.FromRgb(FromHex("3C3C3C"));
        protected static readonly Color s_inkgraydarkD = Color.FromRgb(FromHex("DCDCDC"));
        protected static readonly Color s_inkgraylightL = Color.FromRgb(FromHex("A9A9A9"));
        protected static readonly Color s_inkgraylightD = Color.FromRgb(FromHex("7E7E7E"));
        protected static readonly Color s_hovergrayL = Color.FromRgb(FromHex("EAEAEA"));
        protected static readonly Color s_hovergrayD = Color.FromRgb(FromHex("1E1E1E"));
        protected static readonly Color s_paperL = Color.FromRgb(FromHex("F4F4F5"));
        protected static readonly Color s_paperD = Color.FromRgb(FromHex("262626"));
        protected static readonly Color s_headerFillL = Color.FromRgb(FromHex("8C3737"));
        protected static readonly Color s_headerFillD = Color.FromRgb(FromHex("AE3E3E"));
        protected static readonly Color s_yellowFillL = Color.FromRgb(FromHex("FEFCEB"));
        protected static readonly Color s_yellowFillD = Color.FromRgb(FromHex("232220"));
        protected static readonly Color s_gridFillL = Color.FromRgb(FromHex("FAFAFA"));
        protected static readonly Color s_gridFillD = Color.FromRgb(FromHex("1D1E1E"));
        protected static readonly Color s_borderL = Color.FromRgb(FromHex("F0F0F0"));
        protected static readonly Color s_borderD = Color.FromRgb(FromHex("515151"));
        protected static readonly Color s_gridImageBorderL = Color.FromRgb(FromHex("787878"));
        protected static readonly Color s_gridImageBorderD = Color.FromRgb(FromHex("515151"));
        protected static readonly Color s_panelPaperL = Colors.White;
        protected static readonly Color s_panelPaperD = Color.FromRgb(FromHex("1E1E1E"));
        protected static readonly Color s_licenseButtonHoverL = Color.FromRgb(FromHex("EAEAEA"));
        protected static readonly Color s_licenseButtonHoverD = Color.FromRgb(FromHex("1D1E1E"));
        protected static readonly Color s_licenseButtonL = Colors.White;
        protected static readonly Color s_licenseButtonD = Color.FromRgb(FromHex("424242"));
        protected static readonly Color s_licenseBorderL = Color.FromRgb(FromHex("A9A9A9"));
        protected static readonly Color s_licenseBorderD = Color.FromRgb(FromHex("515151"));
        protected static readonly Color m_ocRed8 = Color.FromRgb(FromHex("E03131"));
        protected static readonly Color m_ocOrange6 = Color.FromRgb(FromHex("FD7E14"));
        protected static readonly Color m_ocYellow6 = Color.FromRgb(FromHex("FAB005"));
        protected static readonly Color m_ocGreen8 = Color.FromRgb(FromHex("2F9E44"));
        /// <summary>
        /// Static, so every Theme shares it. Each constructor call and each host theme change
        /// overwrites it, including creating the Light or Dark instance, which sets it for that
        /// instance's mode. It is null when the host has no default for the key.
        /// </summary>
        protected static Color? s_itemHover;
        /// <summary>
        /// Created by the Dark and Light properties on first read and cached per instance.
        /// </summary>
        protected Theme m_themeD;
        protected Theme m_themeL;
        /// <summary>
        /// Read once in the constructor; it selects the macOS point sizes for the fonts.
        /// </summary>
        protected readonly bool m_isMacOS;
        protected readonly string m_monoFont;
        protected Font m_fontXLargeBold;
        protected Font m_fontLargeBold;
        protected Font m_fontLarge;
        protected Font m_fontPrimBold;
        protected Font m_fontPrim;
        protected Font m_fontMedm;
        protected Font m_fontSmll;

        /// <summary>
        /// Created on first read and cached. For example, FontPrimary is 13 pt on macOS and 9 pt
        /// elsewhere.
        /// </summary>
        public Font FontExtraLargeBold => m_fontXLargeBold ?? (m_fontXLargeBold = SystemFonts.Bold(m_isMacOS ? 22 : 18, FontDecoration.None));

        public Font FontLargeBold => m_fontLargeBold ?? (m_fontLargeBold = SystemFonts.Bold(m_isMacOS ? 14 : 10, FontDecoration.None));

        public Font FontLarge => m_fontLarge ?? (m_fontLarge = SystemFonts.Default(m_isMacOS ? 14 : 10, FontDecoration.None));

        public Font FontPrimaryBold => m_fontPrimBold ?? (m_fontPrimBold = SystemFonts.Bold(m_isMacOS ? 13 : 9, FontDecoration.None));

        public Font FontPrimary => m_fontPrim ?? (m_fontPrim = SystemFonts.Default(m_isMacOS ? 13 : 9, FontDecoration.None));

        public Font FontMedium => m_fontMedm ?? (m_fontMedm = SystemFonts.Default(m_isMacOS ? 11 : 8, FontDecoration.None));

        public Font FontSmall => m_fontSmll ?? (m_fontSmll = SystemFonts.Default(m_isMacOS ? 10 : 7, FontDecoration.None));

        /// <summary>
        /// Each color property picks its variant from IsDark when it is read. Callers should read
        /// it at paint time rather than keep the result, or a theme change will not show.
        /// </summary>
        public virtual Color Ink => IsDark ? s_white : s_black;

        public virtual Color InkGray => IsDark ? s_inkgray : s_inkgray;

        public virtual Color InkDarkGray => IsDark ? s_inkgraydarkD : s_inkgraydarkL;

        public virtual Color Paper => IsDark ? s_paperD : s_paperL;

        public virtual Color Border => IsDark ? s_borderD : s_inkgraylightL;

        /// <summary>
        /// Transparent on macOS, otherwise the same as Border.
        /// </summary>
        public virtual Color FormBorder => Rhino.Runtime.HostUtils.RunningOnOSX ? s_trans : Border;

        public virtual Color FormCloseHover => IsDark ? s_black : s_black;

        public virtual Color FormClose => IsDark ? s_formClose : s_formClose;

        public virtual Color NavBarHover => IsDark ? s_hovergrayD : s_hovergrayL;

        public virtual Color PrimaryPanelPaper => IsDark ? s_panelPaperD : s_panelPaperL;

        public virtual Color TemplateHeaderInk => IsDark ? s_headerFillD : s_headerFillL;

        public virtual Color TemplateHintFill => IsDark ? s_yellowFillD : s_yellowFillL;

        public virtual Color TemplateHintBorder => IsDark ? s_borderD : s_borderL;

        public virtual Color RecentCellFill => IsDark ? s_gridFillD : s_gridFillL;

        public virtual Color RecentEmptyCellBorder => IsDark ? s_borderD : s_borderL;

        public virtual Color RecentCellBorder => IsDark ? s_gridImageBorderD : s_gridImageBorderL;

        /// <summary>
        /// The host's default hover border color for the mode of the last reset, or red when that
        /// lookup returned null.
        /// </summary>
        public virtual Color RecentCellHover => s_itemHover ?? s_unset;

        public virtual Color RecentOpeningFill => s_recentOpeningFill;

        public virtual Color RecentOpeningInk => s_white;

        public virtual Color PromptFill => IsDark ? s_yellowFillD : s_yellowFillL;

        public virtual Color PromptButton => IsDark ? s_promptButton : s_promptButton;

        public virtual Color PromptButtonBorder => IsDark ? s_promptButtonBorder : s_promptButtonBorder;

        public virtual Color PromptButtonHover => IsDark ? s_promptButtonHover : s_promptButtonHover;

        public virtual Color PromptButtonInk => IsDark ? s_white : s_white;

        public virtual Color AccountText => IsDark ? s_inkgraylightD : s_inkgraylightL;

        /// <summary>
        /// Taken from system colors, so it does not depend on IsDark.
        /// </summary>
        public virtual Color ListSelection => SystemColors.Highlight;

        public virtual Color ListSelectionInk => SystemColors.HighlightText;

        public virtual Color TemplateThumbFill => IsDark ? s_inkgraylightD : s_inkgraylightL;

        public virtual Color LicenseButtonPrimary => IsDark ? m_ocRed8 : m_ocRed8;

        public virtual Color LicenseButtonPrimaryInk => IsDark ? s_white : s_white;

        public virtual Color LicenseButtonHover => IsDark ? s_licenseButtonHoverD : s_licenseButtonHoverL;

        public virtual Color LicenseButton => IsDark ? s_licenseButtonD : s_licenseButtonL;

        public virtual Color LicenseButtonInk => IsDark ? s_white : s_black;

        public virtual Color LicenseButtonBorder => IsDark ? s_licenseBorderD : s_licenseBorderL;

        public virtual Color ToolTipFill => IsDark ? s_panelPaperD : s_panelPaperL;

        public virtual Color ToolTipBorder => IsDark ? s_borderD : s_inkgraylightL;

        public virtual Color ToolTipInk => IsDark ? s_white : s_black;

        public virtual Color ExpireInform => IsDark ? m_ocGreen8 : m_ocGreen8;

        public virtual Color ExpireWarn => IsDark ? m_ocOrange6 : m_ocOrange6;

        public virtual Color ExpireLastCall => IsDark ? m_ocRed8 : m_ocRed8;

        /// <summary>
        /// A fixed-mode instance built with the bool constructor, so it never follows host theme
        /// changes. Creating it also resets the shared hover color to its own mode.
        /// </summary>
        public virtual Theme Light => m_themeL ?? (m_themeL = new Theme(false));

        public virtual Theme Dark => m_themeD ?? (m_themeD = new Theme(true));

        /// <summary>
        /// White in dark mode or when hovered, black otherwise.
        /// </summary>
        public Color RecentCellText(bool hover) => IsDark || hover ? s_white : s_black;

        /// <summary>
        /// Any value other than Warn or LastCall maps to ExpireInform.
        /// </summary>
        public Color GetExpireColor(ExpireWarning warning)
        {
            switch (warning)
            {
                case ExpireWarning.Warn:
                    return ExpireWarn;
                case ExpireWarning.LastCall:
                    return ExpireLastCall;
                default:
                    return ExpireInform;
            }
        }

        /// <summary>
        /// Changed at runtime only by the host theme handler in the parameterless constructor.
        /// </summary>
        public bool IsDark { get; protected set; }

        public event Action ThemeChanged;

        public Theme(bool isDark)
        {
            // Decided once per instance; the font properties read it later.
            m_isMacOS = Rhino.Runtime.HostUtils.RunningOnOSX;
            m_monoFont = m_isMacOS ? "Menlo" : "Consolas";
            IsDark = isDark;
            ResetRhinoColors(IsDark);
        }

        /// <summary>
        /// Starts from the host's current dark-mode state and then stays in step with it.
        /// </summary>
        public Theme() : this(Rhino.Runtime.HostUtils.RunningInDarkMode)
        {
            ThemeSettings.ThemeChanged += (s, e) =>
            {
                // Reads the mode from the host again instead of from the event, so IsDark matches
                // the host at the moment of the change.
                var isDark = Rhino.Runtime.HostUtils.RunningInDarkMode;
                IsDark = isDark;
                ResetRhinoColors(IsDark);
                // IsDark and the shared hover color are already updated here, so both
                // notifications observe the new mode.
                OnPropertyChanged(nameof(IsDark));
                OnThemeChanged();
            };
        }

        /// <summary>
        /// Looks up the host's default enabled-hover button border color for the given mode and
        /// stores it statically for all instances.
        /// </summary>
        protected static void ResetRhinoColors(bool isDark) => s_itemHover =
            DefaultColors.GetDefaultColor("Content.Button.EnabledHover.Border", isDark);

        protected static bool TryGetColor(string key, out Color? color)
        {
            if (ThemeSettings.Settings.TryGetColor(key, out System.Drawing.Color sdColor))
            {
                color = sdColor.ToEto();
                return true;
            }
            color = null;
            return false;
        }

        protected void OnThemeChanged() => ThemeChanged?.Invoke();

        /// <summary>
        /// Parses base-16 text; non-hex input makes Convert.ToInt32 throw.
        /// </summary>
        protected static int FromHex(string hex) => Convert.ToInt32(hex, 16);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No notification is raised when no member name is available.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            if (string.IsNullOrEmpty(memberName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
