/*
 * Supplies the script editor's colors, fonts and icons for Rhino's current light or dark
 * appearance. Colors come either from fixed dark/light field pairs chosen by IsDark, or from Rhino
 * paint settings that ResetThemeColors copies into fields. ResetThemeColors runs at construction
 * and again on each Rhino theme change, before OnAppearanceChanged notifies listeners. Each icon
 * overload turns its argument into a string id, through GetIconId or, for commands, GetCorrected,
 * and passes it to the protected TryGetIcon. That method builds a key with GetKey, checks a static
 * cache, and otherwise asks the ThemeSource for the image, fills or dims it and caches it. The
 * cache is shared by all instances and is disposed and emptied whenever the source, zen mode or
 * appearance changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Eto.Drawing;

using Rhino.Runtime.Code.Display;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Commands;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodePlatform.Projects;
using Rhino.ApplicationSettings;
using Eto.Forms;
using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;
using Icon = Eto.Drawing.Icon;

namespace RhinoCodePlatform.Themes
{
    public class PriviZaTheme : RhinoCodeEditor.UI.Theme
    {
        #region static members and helper classes

        /// <summary>
        /// Fill colors that FillIcon uses when the source marks an icon for filling: s_hoverDark in
        /// dark mode and s_hoverLight otherwise. Each hex string is parsed in base 16 before
        /// Color.FromRgb builds the color.
        /// </summary>
        protected static readonly Color s_hoverLight = Color.FromRgb(Convert.ToInt32("C8C8C8", 16));
        protected static readonly Color s_hoverDark = Color.FromRgb(Convert.ToInt32("5C5C5C", 16));

        /// <summary>
        /// Shared text box whose BackgroundColor is read by EntryFieldActiveColor on non-Windows
        /// targets. OnAppearanceChanged disposes it and creates a new one, so that color always
        /// comes from a box created after the latest appearance change. As a static initializer, it
        /// is built when the type is first used.
        /// </summary>
        static TextBox s_tb = new TextBox();

        /// <summary>
        /// Icon cache shared by every PriviZaTheme instance and keyed by GetKey strings. Only
        /// successful lookups are stored. CacheReset disposes each entry and clears the dictionary,
        /// so a reset started by any one instance empties the cache for all of them.
        /// </summary>
        protected static readonly Dictionary<string, Icon> s_iconCache = new Dictionary<string, Icon>();

        /// <summary>
        /// Parses a hex string as a base-16 integer, e.g. "FF" gives 255. With base 16,
        /// Convert.ToInt32 reads eight-digit values above int.MaxValue as two's complement, so
        /// "FFFFFFFF" gives -1 instead of throwing. This lets the ARGB strings below reach
        /// Color.FromArgb. A string with a non-hex character throws FormatException.
        /// </summary>
        protected static int FromHex(string hex) => Convert.ToInt32(hex, 16);

        /// <summary>
        /// Monospace family for the mono and terminal font initializers: Menlo when
        /// RhinoCode.TargetOS is Mac, Consolas for every other target. Being static lets property
        /// initializers call it, because initializers cannot reference instance members.
        /// </summary>
        protected static string GetMonoFontFamily() => RhinoCode.TargetOS == TargetOS.Mac ? "Menlo" : "Consolas";

        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field,
                    AllowMultiple = false, Inherited = false)]
        protected class N(string name) : Attribute
        {
            /// <summary>
            /// Reads the N attribute from a field and reports its Name. The attribute usage also
            /// permits properties, but this helper only accepts a FieldInfo. GetCustomAttribute
            /// returns null when the attribute is absent, so the pattern match fails and the method
            /// returns false.
            /// </summary>
            public static bool TryGetName(FieldInfo field, out string name)
            {
                // An out parameter must be assigned on every path, so callers see null whenever
                // the field carries no attribute.
                name = null;
                if (field.GetCustomAttribute<N>() is N attr)
                {
                    name = attr.Name;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Taken from the primary constructor argument and fixed for the attribute's lifetime;
            /// no null check is applied to it.
            /// </summary>
            public string Name { get; } = name;
        }

        #endregion

        #region instance fields

        /// <summary>
        /// Provider that TryGetIcon asks for icon images. The constructor and the Source setter
        /// keep OnSourceChanged subscribed to whichever source is current, and unsubscribe it from
        /// a source once that source is replaced.
        /// </summary>
        protected ThemeSource m_source;

        /// <summary>
        /// Paper and ink are set in ResetThemeColors as opposite black and white values. Dark
        /// appearance gives black paper and white ink, and light appearance gives the reverse. Ink
        /// also drives the active entry border, the tab slot, the logo accent and the accent fill.
        /// </summary>
        protected Color m_paperColor;

        protected Color m_inkColor;

        /// <summary>
        /// Copied by ResetThemeColors from Rhino's PanelBackground paint color. It backs the
        /// console tab, status tray, prompt field, inactive-focus tab and tip card colors, and is
        /// the base for the prompt group color.
        /// </summary>
        protected Color m_fieldColor;

        /// <summary>
        /// Copied from Rhino's NormalBorder paint color in ResetThemeColors and returned by both
        /// BorderColor and TipCardBorderColor.
        /// </summary>
        protected Color m_borderColor;

        // gray tints
        protected Color m_gray60 = Color.FromGrayscale(0.6f);
        /// <summary>
        /// Fields ending in D serve dark appearance and fields ending in L serve light appearance;
        /// each IsDark-switched property picks one field of a pair. TrayTextColor, for instance,
        /// returns m_gray60 when dark and m_gray40 when light.
        /// </summary>
        protected Color m_gray40 = Color.FromGrayscale(0.4f);

        // red, orange, blue, green
        protected Color m_redD = Color.FromRgb(FromHex("F41D09"));
        /// <summary>
        /// GetMessageColor(MessageKind) returns the red, orange, blue and green pairs for error,
        /// warning, information and ok messages. The purple pair marks library builds in
        /// GetMessageColor(BuildKind).
        /// </summary>
        protected Color m_redL = Color.FromRgb(FromHex("FF5343"));
        protected Color m_orangeD = Color.FromRgb(FromHex("F67500"));
        protected Color m_orangeL = Color.FromRgb(FromHex("ED9B00"));
        protected Color m_blueD = Color.FromRgb(FromHex("3184EE"));
        protected Color m_blueL = Color.FromRgb(FromHex("44A4FF"));
        protected Color m_greenD = Color.FromRgb(FromHex("74A300"));
        protected Color m_greenL = Color.FromRgb(FromHex("82B502"));
        protected Color m_purpleD = Color.FromRgb(FromHex("5A31ED"));
        protected Color m_purpleL = Color.FromRgb(FromHex("7259FF"));
        protected Color m_pinkD = Color.FromRgb(FromHex("BA00F6"));
        protected Color m_pinkL = Color.FromRgb(FromHex("9100ED"));

        /// <summary>
        /// Numbered palette steps used by key and debugger colors: blue for assign, yellow for
        /// clear and red for bad keys. Caps take step 7 when dark and step 5 when light, and bodies
        /// take a separate step (9 when dark; 6, or 8 for red, when light).
        /// DebuggerVarValueNoneColor uses red 7 when dark and red 9 when light.
        /// </summary>
        protected Color m_ocBlue5 = Color.FromRgb(FromHex("339AF0"));
        protected Color m_ocBlue6 = Color.FromRgb(FromHex("228BE6"));
        protected Color m_ocBlue7 = Color.FromRgb(FromHex("1C7ED6"));
        protected Color m_ocBlue9 = Color.FromRgb(FromHex("1864AB"));

        protected Color m_ocRed5 = Color.FromRgb(FromHex("FA5252"));
        protected Color m_ocRed7 = Color.FromRgb(FromHex("F03E3E"));
        protected Color m_ocRed8 = Color.FromRgb(FromHex("E03131"));
        protected Color m_ocRed9 = Color.FromRgb(FromHex("C92A2A"));

        protected Color m_ocYellow5 = Color.FromRgb(FromHex("FCC419"));
        protected Color m_ocYellow6 = Color.FromRgb(FromHex("FAB005"));
        protected Color m_ocYellow7 = Color.FromRgb(FromHex("F59F00"));
        protected Color m_ocYellow9 = Color.FromRgb(FromHex("E67700"));

        // logo band colors
        protected Color m_logoDD = Color.FromRgb(FromHex("404040"));
        /// <summary>
        /// LogoDark, LogoMedium and LogoLight each take the DD, MD or LD field when dark and the
        /// DL, ML or LL field when light, while LogoAccent follows the ink color.
        /// </summary>
        protected Color m_logoDL = Color.FromRgb(FromHex("A5A5A5"));
        protected Color m_logoMD = Color.FromRgb(FromHex("555555"));
        protected Color m_logoML = Color.FromRgb(FromHex("C3C3C3"));
        protected Color m_logoLD = Color.FromRgb(FromHex("6E6E6E"));
        protected Color m_logoLL = Color.FromRgb(FromHex("D9D9D9"));

        //this theme peculiarities
        protected Color m_entryFieldD = Color.FromRgb(FromHex("494949"));
        /// <summary>
        /// EntryFieldColor uses the entry field pair only on Windows; other targets return
        /// FieldColor instead. The border pair serves both EntryFieldBorderColor and
        /// EntryFieldTipColor.
        /// </summary>
        protected Color m_entryFieldL = Color.FromRgb(FromHex("F5F6F8"));
        protected Color m_entryBorderD = Color.FromRgb(FromHex("565656"));
        protected Color m_entryBorderL = Color.FromRgb(FromHex("C0C0C0"));
        /// <summary>
        /// Assigned from Rhino's enabled-entry background in ResetThemeColors.
        /// EntryFieldActiveColor reads that setting or the shared text box directly instead of this
        /// field.
        /// </summary>
        protected Color m_entryFieldActiveColor;

        protected Color m_tabD = Color.FromRgb(FromHex("272727"));
        protected Color m_tabL = Color.FromRgb(FromHex("E3E3E3"));
        protected Color m_tabOverD = Color.FromRgb(FromHex("4A5259"));
        protected Color m_tabOverL = Color.FromRgb(FromHex("A8A8A6"));
        /// <summary>
        /// Eight-digit strings go through Color.FromArgb, so their first byte is alpha and these
        /// tints blend over whatever lies beneath them. TrayBrowserActiveTabColor and TabHoverColor
        /// use them.
        /// </summary>
        protected Color m_tabBrowserActiveD = Color.FromArgb(FromHex("33EBEBEB"));
        protected Color m_tabBrowserActiveL = Color.FromArgb(FromHex("CCFFFFFF"));
        protected Color m_tabHoverD = Color.FromArgb(FromHex("14EBEBEB"));
        protected Color m_tabHoverL = Color.FromArgb(FromHex("0A111111"));

        /// <summary>
        /// Set from Rhino's TextDisabled paint color in ResetThemeColors, and also returned as
        /// DebuggerVarTypeColor and TipCardMoreColor.
        /// </summary>
        protected Color m_textColor;
        /// <summary>
        /// Set from Rhino's TextEnabled paint color in ResetThemeColors. It reaches tip card text
        /// through TextActiveColor and is the light-mode TextMatchAccentColor.
        /// </summary>
        protected Color m_textActiveColor;

        protected Color m_textAccentD = Color.FromRgb(FromHex("C0C0C0"));
        protected Color m_textAccentL = Color.FromRgb(FromHex("D9D9D9"));
        /// <summary>
        /// Taken from Eto's SystemColors.HighlightText in ResetThemeColors. TextMatchAccentColor
        /// returns it in dark mode and m_textActiveColor in light mode.
        /// </summary>
        protected Color m_textAccentActiveColor;

        /// <summary>
        /// Set to the same TextEnabled paint color as m_textActiveColor. The background pairs below
        /// feed TextMatchFillColor and TextMatchAccentFillColor.
        /// </summary>
        protected Color m_textMatchColor;
        protected Color m_textMatchBGD = Color.FromRgb(FromHex("5C3521"));
        protected Color m_textMatchBGL = Color.FromRgb(FromHex("F3CCB8"));
        protected Color m_textMatchBGAccentD = Color.FromRgb(FromHex("68565C"));
        protected Color m_textMatchBGAccentL = Color.FromRgb(FromHex("C1B0B6"));

        protected Color m_trayDropD = Color.FromRgb(FromHex("373737"));
        protected Color m_trayDropL = Color.FromRgb(FromHex("DDDDDD"));

        protected Color m_promptHoverD = Color.FromRgb(FromHex("3A3A3A"));
        protected Color m_promptHoverL = Color.FromRgb(FromHex("E5E5E5"));
        /// <summary>
        /// Prompt input colors are derived in ResetThemeColors: the input from EditBoxBackground,
        /// the group text from TextDisabled, and the group background from the field color shifted
        /// in lightness.
        /// </summary>
        protected Color m_promptInputColor;
        protected Color m_promptInputGroupTextColor;
        protected Color m_promptInputGroupColor;

        /// <summary>
        /// Editor surface pair reused by TabActiveColor, TrayBrowserFieldColor,
        /// TrayConsoleFieldColor and TrayConsoleActiveTabColor, so all four return the same color
        /// for a given appearance.
        /// </summary>
        protected Color m_monacoD = Color.FromRgb(FromHex("1E1E1E"));
        protected Color m_monacoL = Colors.White;

        protected Color m_previewD = Color.FromRgb(FromHex("E5E5E5"));
        /// <summary>
        /// PreviewColor takes this pair and PreviewEditorFillColor takes the BG pair, each chosen
        /// by IsDark.
        /// </summary>
        protected Color m_previewL = Color.FromRgb(FromHex("212529"));
        protected Color m_previewBGD = Color.FromRgb(FromHex("1F1F1F"));
        protected Color m_previewBGL = Color.FromRgb(FromHex("F6F6F6"));

        /// <summary>
        /// GetDebuggerVarValueColor returns the Str pair for string values and the plain pair,
        /// through DebuggerVarValueColor, for every other type.
        /// </summary>
        protected Color m_debugValueD = Color.FromRgb(FromHex("DEB0FF"));
        protected Color m_debugValueL = Color.FromRgb(FromHex("5D0E64"));
        protected Color m_debugValueStrD = Color.FromRgb(FromHex("74A300"));
        protected Color m_debugValueStrL = Color.FromRgb(FromHex("82B502"));

        /// <summary>
        /// Backing pairs for PackageLocalColor and PackageUpgradeColor. The text drawn over them
        /// comes from PackageLocalTextColor and PackageUpgradeTextColor, which are white in both
        /// appearances.
        /// </summary>
        protected Color m_pkgLocalD = Color.FromRgb(FromHex("74A300"));
        protected Color m_pkgLocalL = Color.FromRgb(FromHex("82B502"));
        protected Color m_pkgUpgradeD = Color.FromRgb(FromHex("F67500"));
        protected Color m_pkgUpgradeL = Color.FromRgb(FromHex("ED9B00"));

        // keyboard
        protected Color m_keyCapD = Color.FromRgb(FromHex("6E6E6E"));
        protected Color m_keyBdyD = Color.FromRgb(FromHex("4C4C4C"));

        protected Color m_keyCapPressedD = Color.FromRgb(FromHex("B8B8B8"));
        protected Color m_keyBdyPressedD = Color.FromRgb(FromHex("E2E2E2"));

        protected Color m_keyNamD = Color.FromRgb(FromHex("9A9A9A"));
        protected Color m_keyNamPressedD = Colors.Black;

        protected Color m_keyCapL = Color.FromRgb(FromHex("E6E6E6"));
        protected Color m_keyBdyL = Color.FromRgb(FromHex("D6D6D6"));

        protected Color m_keyCapPressedL = Color.FromRgb(FromHex("262626"));
        protected Color m_keyBdyPressedL = Color.FromRgb(FromHex("5B5B5B"));

        protected Color m_keyNamL = Color.FromRgb(FromHex("B8B8B8"));
        protected Color m_keyNamPressedL = Colors.White;

        /// <summary>
        /// Alpha-bearing notch tints for KeysNotchColor, parsed through Color.FromArgb in the same
        /// way as the tab tints.
        /// </summary>
        protected Color m_keyNotchD = Color.FromArgb(FromHex("0CFFFFFF"));
        protected Color m_keyNotchL = Color.FromArgb(FromHex("0C000000"));

        #endregion

        #region overrides
        /// <inheritdoc />
        public override Color TrayBrowserTabColor { get; } = Colors.Transparent;

        /// <inheritdoc />
        public override Color PackageLocalTextColor { get; } = Colors.White;

        /// <inheritdoc />
        public override Color PackageUpgradeTextColor { get; } = Colors.White;

        /// <inheritdoc />
        public override Color SplashFieldColor { get; } = Colors.Transparent;

        /// <inheritdoc />
        public override Color SplashBorderColor { get; } = Colors.Black;

        /// <inheritdoc />
        public override Color SplashTextColor { get; } = Colors.White;

        /// <inheritdoc />
        public override Color MessageTextColor { get; } = Colors.White;

        /// <inheritdoc />
        public override Font FontPrimary { get; } =
            SystemFonts.Default(RhinoCode.TargetOS == TargetOS.Mac ? 13 : 9);

        /// <inheritdoc />
        public override Font FontMedium { get; } =
            SystemFonts.Default(RhinoCode.TargetOS == TargetOS.Mac ? 12 : 8);

        /// <inheritdoc />
        public override Font FontSmall { get; } =
            SystemFonts.Default(RhinoCode.TargetOS == TargetOS.Mac ? 11 : 8);

        /// <inheritdoc />
        public override Font FontPrimaryMono { get; } =
            new Font(GetMonoFontFamily(),
                     RhinoCode.TargetOS == TargetOS.Mac ? 12 : 8);

        /// <inheritdoc />
        public override Font FontMediumMono { get; } =
            new Font(GetMonoFontFamily(),
                     RhinoCode.TargetOS == TargetOS.Mac ? 11 : 8);

        /// <inheritdoc />
        public override Font FontSmallMono { get; } =
            new Font(GetMonoFontFamily(),
                     RhinoCode.TargetOS == TargetOS.Mac ? 10 : 8);

        /// <inheritdoc />
        public override Font FontTerminal { get; } =
            new Font(GetMonoFontFamily(),
                     RhinoCode.TargetOS == TargetOS.Mac ? 11 : 8);

        /// <inheritdoc />
        public override Font FontEditor { get; } =
            new Font(RhinoCode.TargetOS == TargetOS.Mac ? "Menlo" : "Consolas",
                     12.0f);

        /// <summary>
        /// Subscribes to the source, fills the color fields, then hooks Rhino's ThemeChanged. A
        /// null source fails with NullReferenceException while source.Path is evaluated for the
        /// base call, before this body runs.
        /// </summary>
        public PriviZaTheme(ThemeSource source, string name) : base(source.Path, name)
        {
            m_source = source;
            m_source.Changed += OnSourceChanged;
            // Fills the appearance-derived fields so the color properties return real values from
            // their first read.
            ResetThemeColors();

            Rhino.UI.ThemeSettings.ThemeChanged += delegate
            {
                // Colors are recomputed first because OnAppearanceChanged raises the Appearance
                // change; listeners that read colors at that point therefore get the new values.
                ResetThemeColors();
                OnAppearanceChanged();
            };
        }

        /// <summary>
        /// Replacing the source moves the change subscription to the new source and then runs
        /// OnSourceChanged, so icons cached from the previous source are disposed and dropped.
        /// </summary>
        public ThemeSource Source
        {
            get => m_source;
            set
            {
                // Null is rejected before anything is detached, which leaves the current source
                // and its subscription intact.
                if (value is null)
                    throw new ArgumentNullException(nameof(Source));

                // Assigning the current source again is a no-op: there is no resubscription, cache
                // reset or notification.
                if (ReferenceEquals(m_source, value))
                    return;

                // Detaches from the old source first, so later changes to that source no longer
                // reset this theme's cache.
                m_source.Changed -= OnSourceChanged;
                m_source = value;
                m_source.Changed += OnSourceChanged;
                // Runs after the new subscription is in place, so the cache is cleared exactly
                // once for the swap.
                OnSourceChanged();
            }
        }

        /// <inheritdoc />
        public override Appearance Appearance => HostUtils.RunningInDarkMode ?
            Appearance.Dark : Appearance.Light;

        /// <inheritdoc />
        public override Color PaperColor => m_paperColor;

        /// <inheritdoc />
        public override Color InkColor => m_inkColor;

        /// <inheritdoc />
        public override Color FieldColor => m_fieldColor;

        /// <inheritdoc />
        public override Color BorderColor => m_borderColor;

        /// <inheritdoc />
        public override Color TrayBrowserFieldColor => IsDark ? m_monacoD : m_monacoL;

        /// <inheritdoc />
        public override Color TrayBrowserActiveTabColor => IsDark ? m_tabBrowserActiveD : m_tabBrowserActiveL;

        /// <inheritdoc />
        public override Color TrayConsoleFieldColor => IsDark ? m_monacoD : m_monacoL;

        /// <inheritdoc />
        public override Color TrayConsoleActiveTabColor => IsDark ? m_monacoD : m_monacoL;

        /// <inheritdoc />
        public override Color TrayConsoleTabColor => m_fieldColor;

        /// <inheritdoc />
        public override Color TrayConsoleTermFieldColor => m_paperColor;

        /// <inheritdoc />
        public override Color TrayDropColor => IsDark ? m_trayDropD : m_trayDropL;

        /// <inheritdoc />
        public override Color StatusTrayColor => m_fieldColor;

        /// <inheritdoc />
        public override Color StatusTrayTabColor => TabColor;

        /// <inheritdoc />
        public override Color StatusPanelColor => TabColor;

        /// <inheritdoc />
        public override Color StatusPanelTextColor => TrayTextColor;

        /// <inheritdoc />
        public override Color PromptFieldColor => m_fieldColor;

        /// <inheritdoc />
        public override Color PromptHoverColor => IsDark ? m_promptHoverD : m_promptHoverL;

        /// <inheritdoc />
        public override Color PromptInputColor => m_promptInputColor;

        /// <inheritdoc />
        public override Color PromptInputGroupTextColor => m_promptInputGroupTextColor;

        /// <inheritdoc />
        public override Color PromptInputGroupColor => m_promptInputGroupColor;

        /// <inheritdoc />
        public override Color KeysCapColor => IsDark ? m_keyCapD : m_keyCapL;

        /// <inheritdoc />
        public override Color KeysCapPressedColor => IsDark ? m_keyCapPressedD : m_keyCapPressedL;

        /// <inheritdoc />
        public override Color KeysBodyColor => IsDark ? m_keyBdyD : m_keyBdyL;

        /// <inheritdoc />
        public override Color KeysBodyPressedColor => IsDark ? m_keyBdyPressedD : m_keyBdyPressedL;

        /// <inheritdoc />
        public override Color KeysNameColor => IsDark ? m_keyNamD : m_keyNamL;

        /// <inheritdoc />
        public override Color KeysNamePressedColor => IsDark ? m_keyNamPressedD : m_keyNamPressedL;

        /// <inheritdoc />
        public override Color KeysAssignCapColor => IsDark ? m_ocBlue7 : m_ocBlue5;

        /// <inheritdoc />
        public override Color KeysAssignBodyColor => IsDark ? m_ocBlue9 : m_ocBlue6;

        /// <inheritdoc />
        public override Color KeysClearCapColor => IsDark ? m_ocYellow7 : m_ocYellow5;

        /// <inheritdoc />
        public override Color KeysClearBodyColor => IsDark ? m_ocYellow9 : m_ocYellow6;

        /// <inheritdoc />
        public override Color KeysBadCapColor => IsDark ? m_ocRed7 : m_ocRed5;

        /// <inheritdoc />
        public override Color KeysBadBodyColor => IsDark ? m_ocRed9 : m_ocRed8;

        /// <inheritdoc />
        public override Color KeysNotchColor => IsDark ? m_keyNotchD : m_keyNotchL;

        /// <inheritdoc />
        public override Color EntryFieldColor => RhinoCode.TargetOS == TargetOS.Windows ?
                                                 IsDark ? m_entryFieldD : m_entryFieldL :
                                                 FieldColor;
        /// <inheritdoc />
        public override Color EntryFieldActiveColor => RhinoCode.TargetOS == TargetOS.Windows ?
                                                 ThemeSettings.Content.Entry.Enabled.Background :
                                                 s_tb.BackgroundColor;

        /// <inheritdoc />
        public override Color EntryFieldBorderColor => IsDark ? m_entryBorderD : m_entryBorderL;

        /// <inheritdoc />
        public override Color EntryFieldBorderActiveColor => m_inkColor;

        /// <inheritdoc />
        public override Color EntryFieldTipColor => IsDark ? m_entryBorderD : m_entryBorderL;

        /// <inheritdoc />
        public override Color TabColor => IsDark ? m_tabD : m_tabL;

        /// <inheritdoc />
        public override Color TabActiveColor => IsDark ? m_monacoD : m_monacoL;

        /// <inheritdoc />
        public override Color TabActiveNoFocusColor => m_fieldColor;

        /// <inheritdoc />
        public override Color TabOverflowColor => IsDark ? m_tabOverD : m_tabOverL;

        /// <inheritdoc />
        public override Color TabHoverColor => IsDark ? m_tabHoverD : m_tabHoverL;

        /// <inheritdoc />
        public override Color TabSlotColor => m_inkColor;

        /// <inheritdoc />
        public override Color TextColor => m_textColor;

        /// <inheritdoc />
        public override Color TextActiveColor => m_textActiveColor;

        /// <inheritdoc />
        public override Color TextActiveColorFill => m_paperColor;

        /// <inheritdoc />
        public override Color TextAccentColor => IsDark ? m_textAccentD : m_textAccentL;

        /// <inheritdoc />
        public override Color TextAccentActiveColor => m_textAccentActiveColor;

        /// <inheritdoc />
        public override Color TextAccentActiveColorFill => m_inkColor;

        /// <inheritdoc />
        public override Color TrayTextColor => IsDark ? m_gray60 : m_gray40;

        /// <inheritdoc />
        public override Color TextMatchColor => m_textMatchColor;

        /// <inheritdoc />
        public override Color TextMatchAccentColor => IsDark ? m_textAccentActiveColor : m_textActiveColor;

        /// <inheritdoc />
        public override Color TextMatchFillColor => IsDark ? m_textMatchBGD : m_textMatchBGL;

        /// <inheritdoc />
        public override Color TextMatchAccentFillColor => IsDark ? m_textMatchBGAccentD : m_textMatchBGAccentL;

        /// <inheritdoc />
        public override Color GetDebuggerVarValueColor(Type type)
        {
            // IsAssignableFrom is true here only for string itself, since string is sealed. A null
            // type gives false and falls back to DebuggerVarValueColor.
            if (typeof(string).IsAssignableFrom(type))
            {
                return IsDark ? m_debugValueStrD : m_debugValueStrL;
            }
            return DebuggerVarValueColor;
        }

        /// <inheritdoc />
        public override Color DebuggerVarValueNoneColor => IsDark ? m_ocRed7 : m_ocRed9;

        /// <inheritdoc />
        public override Color DebuggerVarValueColor => IsDark ? m_debugValueD : m_debugValueL;

        /// <inheritdoc />
        public override Color DebuggerVarTypeColor => m_textColor;

        /// <inheritdoc />
        public override Color PackageLocalColor => IsDark ? m_pkgLocalD : m_pkgLocalL;

        /// <inheritdoc />
        public override Color PackageUpgradeColor => IsDark ? m_pkgUpgradeD : m_pkgUpgradeL;

        /// <inheritdoc />
        public override Color LogoDark => IsDark ? m_logoDD : m_logoDL;

        /// <inheritdoc />
        public override Color LogoMedium => IsDark ? m_logoMD : m_logoML;

        /// <inheritdoc />
        public override Color LogoLight => IsDark ? m_logoLD : m_logoLL;

        /// <inheritdoc />
        public override Color LogoAccent => m_inkColor;

        /// <inheritdoc />
        public override Color TipCardFieldColor => m_fieldColor;

        /// <inheritdoc />
        public override Color TipCardTextColor => TextActiveColor;

        /// <inheritdoc />
        public override Color TipCardMoreColor => m_textColor;

        /// <inheritdoc />
        public override Color TipCardBorderColor => BorderColor;

        /// <inheritdoc />
        public override Color SplashProgressColor => GetMessageColor(default(ProgressMessageKind));

        /// <inheritdoc />
        public override Color PreviewColor => IsDark ? m_previewD : m_previewL;

        /// <inheritdoc />
        public override Color PreviewEditorFillColor => IsDark ? m_previewBGD : m_previewBGL;

        /// <inheritdoc />
        public override Color GetMessageColor(BuildKind kind)
        {
            // Build kinds reuse message colors: executables take the warning color, disabled
            // builds take the ok color, and libraries take the purple pair. Any other kind gives
            // Transparent.
            switch (kind)
            {
                case BuildKind.Executable:
                    return GetMessageColor(MessageKind.Warning);
                case BuildKind.Library:
                    return IsDark ? m_purpleD : m_purpleL;
                case BuildKind.Disabled:
                    return GetMessageColor(MessageKind.Ok);
            }
            return Colors.Transparent;
        }

        /// <inheritdoc />
        public override Color GetMessageColor(ProgressMessageKind kind)
        {
            // Building maps to the ok color and RunningTests to the information color; every other
            // kind falls to the orange pair. SplashProgressColor passes
            // default(ProgressMessageKind), so its color depends on which member has the value
            // zero.
            switch (kind)
            {
                case ProgressMessageKind.Building:
                    return GetMessageColor(MessageKind.Ok);
                case ProgressMessageKind.RunningTests:
                    return GetMessageColor(MessageKind.Information);
            }
            return IsDark ? m_orangeD : m_orangeL;
        }

        /// <inheritdoc />
        public override Color GetMessageColor(MessageKind kind)
        {
            // Critical and platform errors deliberately share the error red. Unlisted kinds are transparent.
            switch (kind)
            {
                case MessageKind.CriticalError:
                case MessageKind.PlatformError:
                case MessageKind.Error:
                    return IsDark ? m_redD : m_redL;
                case MessageKind.Warning:
                    return IsDark ? m_orangeD : m_orangeL;
                case MessageKind.Information:
                    return IsDark ? m_blueD : m_blueL;
                case MessageKind.Ok:
                    return IsDark ? m_greenD : m_greenL;
            }
            return Colors.Transparent;
        }

        /// <inheritdoc />
        public override bool TryGetSplash(out Icon image)
        {
            // The splash image uses the fixed id editor.splash at Ruler.Splash render size with
            // default style and size, and goes through the same cache as every other icon.
            return TryGetIcon("editor.splash",
                                Ruler.Splash,
                                out image,
                                IconStyle.Default,
                                IconSize.Default);
        }

        /// <inheritdoc />
        public override bool TryGetStatIcon(
                PlatformIdentity platform,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            // A missing identity returns false with a null icon and never reaches the source.
            if (platform is null)
            {
                icon = null;
                return false;
            }

            // The id is built from the platform taxon family; a family named rhino, for example,
            // would give editor.status.platform.rhino.
            return TryGetIcon($"editor.status.platform.{platform.Taxon.Family}",
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetStatIcon(
                LanguageIdentity language,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            if (language is null)
            {
                icon = null;
                return false;
            }

            // Python ids carry the major version, so version 3 gives editor.status.py3. Every
            // Grasshopper version shares editor.status.gh1. Other families use their own name,
            // e.g. csharp gives editor.status.csharp.
            var name = language.Taxon.Family switch
            {
                "python" => $"editor.status.py{language.Version.Major}",
                "grasshopper" => "editor.status.gh1",
                _ => $"editor.status.{language.Taxon.Family}",
            };
            // Renders at Ruler.IconSlim but keys and requests the icon as Compact. Render size is
            // not part of the cache key, so a Compact icon cached here is what later Compact
            // lookups of the same id receive.
            return TryGetIcon(name,
                                Ruler.IconSlim,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
            Rhino.Runtime.Code.Editor.Commands.ICommand command,
            out Icon icon,
            IconStyle style = IconStyle.Default,
            IconSize size = IconSize.Default)
        {
            // Language and URI commands ignore their command id and use the icon of the language
            // or file they point to. A Menu request is lowered to Compact, and the render size
            // comes from the lowered size, so these icons draw at compact size in menus.
            if (command is ILanguageItemCommand langType)
            {
                // Override: make language icons smaller in menus
                size = size == IconSize.Menu ? IconSize.Compact : size;
                return TryGetIcon(GetIconId(langType.Language),
                                    Ruler.GetSizeOf(size),
                                    out icon,
                                    style,
                                    size);
            }

            if (command is IUriItemCommand uriType)
            {
                size = size == IconSize.Menu ? IconSize.Compact : size;
                return TryGetIcon(GetIconId(uriType.Uri),
                                    Ruler.GetSizeOf(size),
                                    out icon,
                                    style,
                                    size);
            }

            // Other commands go through GetCorrected, which may swap the id and lower the size.
            // The render size still comes from the requested size, while the key and the source
            // lookup use the corrected size. GetCorrected never alters the style, so useStyle
            // always equals style.
            if (command is not null)
            {
                string name = GetCorrected(command.Id, style, size, out
                                            IconStyle useStyle, out IconSize useSize);

                return TryGetIcon(name,
                                    Ruler.GetSizeOf(size),
                                    out icon,
                                    useStyle,
                                    useSize);
            }

            // A null command matches none of the type tests above, because an is-pattern is false
            // for null, and ends here with false.
            icon = null;
            return false;
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                ICode code,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            if (code is null)
            {
                icon = null;
                return false;
            }

            // Code items use a file-type id from GetIconId(ICode), always at compact size.
            return TryGetIcon(GetIconId(code),
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                ProjectPath path,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            if (path is null)
            {
                icon = null;
                return false;
            }

            // Four known project path ids get folder icons, two of which share the Grasshopper
            // folder id. Any other path is looked up with an empty id, so its result depends on
            // what the source answers for that id.
            string name;
            if (path.Id == PriviZaProject.RhinoCommandsPathId)
                name = "editor.browsers.folder.command";
            else if (path.Id == PriviZaProject.GrasshopperPathId)
                name = "editor.browsers.folder.gh";
            else if (path.Id == PriviZaProject.GrasshopperComponentSourceId)
                name = "editor.browsers.folder.gh";
            else if (path.Id == PriviZaProject.GrasshopperComponentCategoryId)
                name = "editor.browsers.folder.ghpanel";
            else
                name = string.Empty;

            return TryGetIcon(name,
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                ProjectCode code,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            if (code is null)
            {
                icon = null;
                return false;
            }
            // Contextual project code gets an underscore-joined id with the language major
            // version, e.g. major 1 gives editor_languages_gh1_contextual, unlike the dotted ids
            // used elsewhere. Other project code uses the language icon from
            // GetIconId(LanguageSpec).
            if (code is PriviZaProjectCode auto && auto.IsContextual)
            {
                string name = @$"editor_languages_gh{code.LanguageSpec.Version.Major}_contextual";
                return TryGetIcon(name,
                                    Ruler.IconCompact,
                                    out icon,
                                    style,
                                    IconSize.Compact);
            }

            return TryGetIcon(GetIconId(code.LanguageSpec),
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
            IPackageInfo package,
            out Icon icon,
            IconStyle style = IconStyle.Default)
        {
            if (package is null)
            {
                icon = null;
                return false;
            }
            // Starts empty; only library files with a non-empty description and an id ending in
            // .rhp or .gha get a named icon. EndsWith here is case-sensitive, so an id ending in
            // .RHP keeps the empty name.
            string name = string.Empty;

            // note: only localpath based taxons are supported.
            if (package is LibraryFileInfo || package is LibraryFile)
            {
                if (!string.IsNullOrEmpty(package.Description))
                {
                    if(package.Id.EndsWith(".rhp"))
                        name = "editor.packages.rhp";
                    else if(package.Id.EndsWith(".gha"))
                        name = "editor.packages.gha";
                }
            }

            return TryGetIcon(name,
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
            EnvironsSpec spec,
            out Icon icon,
            IconStyle style = IconStyle.Default)
        {
            if (spec is null)
            {
                icon = null;
                return false;
            }

            string name;
            var taxon = spec.Taxon.Family;
            // Only the pip, wheel, lib and nuget families have their own icons, e.g. nuget gives
            // editor.environs.nuget. Every other family uses the generic environ icon.
            if (taxon == "pip" || taxon == "wheel" || taxon == "lib" || taxon == "nuget")
            {
                name = "editor.environs." + spec.Taxon.Family;
            }
            else
            {
                name = GetIconId(Icons.Environ);
            }

            return TryGetIcon(name,
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                    LanguageSpec spec,
                    out Icon icon,
                    IconStyle style = IconStyle.Default)
        {
            if (spec is null)
            {
                icon = null;
                return false;
            }
            return TryGetIcon(GetIconId(spec),
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                    Uri uri,
                    out Icon icon,
                    IconStyle style = IconStyle.Default)
        {
            if (uri is null)
            {
                icon = null;
                return false;
            }
            // URI icons depend only on the path extension, as resolved by GetIconId(Uri).
            return TryGetIcon(GetIconId(uri),
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                Icons knownIcon,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            return TryGetIcon(GetIconId(knownIcon),
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                DiagnosticSeverity severity,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            // The severity's enum name is lowercased into the id, so a member named Warning would
            // give editor.diagnostics.warning.
            var name = $"editor.diagnostics.{severity.ToString().ToLowerInvariant()}";
            return TryGetIcon(name,
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
            EditorLibraryKind kind,
            EditorLibraryAttribute attribs,
            out Icon icon,
            IconStyle style = IconStyle.Default)
        {
            string name;
            // Builds editor.docs.<kind> from the lowercased enum name and appends .static when the
            // Static flag is set. For example, a kind named Method with Static set gives
            // editor.docs.method.static.
            string sType = kind.ToString().ToLowerInvariant();
            if (attribs.HasFlag(EditorLibraryAttribute.Static))
            {
                name = $"editor.docs.{sType}.static";
            }
            else
            {
                name = $"editor.docs.{sType}";
            }

            return TryGetIcon(name, Ruler.IconCompact, out icon, style, IconSize.Compact);
        }

        /// <inheritdoc />
        public override bool TryGetIcon(
                MessageKind kind,
                out Icon icon,
                IconStyle style = IconStyle.Default)
        {
            return TryGetIcon(GetIconId(kind),
                                Ruler.IconCompact,
                                out icon,
                                style,
                                IconSize.Compact);
        }
        #endregion

        /// <summary>
        /// Attempts to get a themed icon given current app theme for a given registry
        /// element id.
        /// </summary>
        /// <param name="id">The element id.</param>
        /// <param name="renderSize">The render size desired for the requested icon.</param>
        /// <param name="icon">Output icon.</param>
        /// <param name="style">Style of icon.</param>
        /// <param name="size">Size of icon.</param>
        protected bool TryGetIcon(
                string id,
                Size renderSize,
                out Icon icon,
                IconStyle style,
                IconSize size)
        {
            // The key covers id, style, size and dark mode, but neither render size nor zen mode.
            // A zen mode change therefore needs the reset done in OnZenModeChanged, and the first
            // icon cached under a key is returned for every render size.
            string key = GetKey(id, style, size, IsDark);
            if (TryGetCachedIcon(key, out icon)) return true;

            // On a miss, the source is asked with the current IsDark and ZenMode values. It also
            // reports whether the image should be filled, dimmed or both.
            if (m_source.TryGetIcon(id,
                                    renderSize,
                                    style,
                                    size,
                                    isDark: IsDark,
                                    isZen: ZenMode,
                                    out icon,
                                    out bool fill,
                                    out bool dim))
            {
                // Fill runs before dim, so a dimmed icon is the filled one. Both steps replace the
                // icon before it is cached, so later cache hits receive the processed image.
                if (fill)
                {
                    icon = FillIcon(icon, IsDark);
                }
                if (dim)
                {
                    icon = icon.DimIcon();
                }
                // Only hits are cached; a failed lookup returns false and queries the source again
                // on the next request.
                CacheIcon(key, icon);
                return true;
            }
            return false;
        }

        #region icon helpers

        /// <summary>
        /// Maps a command id to the icon id to draw, often one shared by many commands, and may
        /// lower the size to Compact. Style passes through unchanged. Ids with no case keep their
        /// own value, and the final check may still lower their size.
        /// </summary>
        protected static string GetCorrected(
                    string iconId,
                    IconStyle iconStyle,
                    IconSize iconSize,
                    out IconStyle useStyle,
                    out IconSize useSize)
        {
            useStyle = iconStyle;
            useSize = iconSize;

            switch (iconId)
            {
                // Commands from other namespaces borrow editor icons; garage.openLogs, for
                // example, draws editor.openLogs.
                case "garage.openLogs":
                    iconId = "editor.openLogs";
                    break;
                case "garage.dismissMessage":
                    iconId = "editor.dismissMessage";
                    break;
                case "logConsole.toggleErrors":
                    iconId = "editor.toggleWarnings";
                    break;
                case "logConsole.saveContents":
                    iconId = "editor.saveCode";
                    break;
                case "logConsole.copyContents":
                    iconId = "editor.copyTerminal";
                    break;

                case "editor.toggleEnumProjectsOnly":
                    iconId = "editor.toggleEnumProjects";
                    break;
                // Every close command draws the tab close icon.
                case "editor.closeSearchBar":
                case "editor.closeCurrentCode":
                case "editor.closeCode":
                    iconId = GetIconId(Icons.TabClose);
                    break;

                // In menus, all browser tray toggles share editor.common.toggleBrowserTray. At
                // other sizes, the project tray shows the project icon and the help tray below
                // shows the help icon.
                case "editor.toggleProjectTray":
                    if (IconSize.Menu == iconSize)
                    {
                        iconId = "editor.common.toggleBrowserTray";
                    }
                    else
                    {
                        iconId = GetIconId(Icons.Project);
                    }

                    break;

                // These trays change id only in menus; at other sizes they keep their own command
                // id.
                case "editor.toggleSearchTray":
                case "editor.toggleExplorerTray":
                case "editor.toggleExamplesTray":
                case "editor.toggleTemplatesTray":
                case "editor.toggleTestsTray":
                    if (IconSize.Menu == iconSize) iconId = "editor.common.toggleBrowserTray";
                    break;

                case "editor.toggleHelpTray":
                    if (IconSize.Menu == iconSize)
                    {
                        iconId = "editor.common.toggleBrowserTray";
                    }
                    else
                    {
                        iconId = GetIconId(Icons.Help);
                    }

                    break;
                case "editor.toggleHelpMatchCase":
                case "editor.toggleSearchMatchCase":
                    iconId = "editor.common.toggleMatchCase";
                    break;
                case "editor.toggleHelpWholeWord":
                case "editor.toggleSearchWholeWord":
                    iconId = "editor.common.toggleWholeWord";
                    break;
                case "editor.toggleSearchRegex":
                case "editor.toggleHelpRegex":
                    iconId = "editor.common.toggleRegex";
                    break;

                // Add-code commands share the new tab icon and drop from Menu to Compact.
                // editor.projectAddCode just below maps to the same icon but keeps the requested
                // size.
                case "editor.templatesAddCode":
                case "editor.explorerAddCode":
                case "editor.examplesAddCode":
                case "editor.newTab":
                case "editor.testsAddCode":
                    useSize = (IconSize.Menu == iconSize) ? IconSize.Compact : useSize;
                    iconId = "editor.newTab";
                    break;
                case "editor.projectAddCode":
                    iconId = "editor.newTab";
                    break;
                // Adding a folder or a toolbox shares the new-folder icon, which is also lowered
                // to Compact in menus.
                case "editor.addFolder":
                case "garage.addToolbox":
                    useSize = (IconSize.Menu == iconSize) ? IconSize.Compact : useSize;
                    iconId = GetIconId(Icons.FolderNew);
                    break;
                case "editor.newCodeFromTemplate":
                case "editor.newCode":
                    iconId = "editor.newCode";
                    break;

                // Every clear-search, clear-contents and clear-list command shares the generic
                // clear icon, whatever the size.
                case "editor.testsClearSearch":
                case "editor.clearRecentCodes":
                case "editor.clearBreakpoints":
                case "logConsole.clearContents":
                case "editor.projectClearSearch":
                case "editor.explorerClearSearch":
                case "editor.examplesClearSearch":
                case "editor.environsClearSearch":
                case "editor.helpClearSearch":
                case "editor.templatesClearSearch":
                case "editor.variablesClearSearch":
                case "editor.browsers.clearSearch":
                case "editor.clearSearch":
                case "editor.clearTerminal":
                    iconId = GetIconId(Icons.Clear);
                    break;

                // Filter commands from each browser share the common filter toggle.
                case "editor.explorerFilter":
                case "editor.examplesFilter":
                case "editor.templatesFilter":
                case "editor.testsFilter":
                case "editor.projectFilter":
                    iconId = "editor.common.toggleFilter";
                    break;

                // Change-directory commands share one icon, and the clear-directory commands below
                // share another.
                case "editor.testsChangeDir":
                case "editor.projectBrowseOne":
                case "editor.explorerChangeDir":
                case "editor.examplesChangeDir":
                case "editor.templatesChangeDir":
                case "editor.publisher.browsePath":
                    iconId = GetIconId(Icons.ChangeDir);
                    break;
                case "editor.explorerClearDir":
                case "editor.examplesClearDir":
                case "editor.templatesClearDir":
                case "editor.testsClearDir":
                    iconId = GetIconId(Icons.ClearDir);
                    break;

                // Adding a resource uses the project resources folder icon and lowers Menu to
                // Compact.
                case "editor.projectAddResource":
                    useSize = (IconSize.Menu == iconSize) ? IconSize.Compact : useSize;
                    iconId = GetIconId(Icons.FolderProjectResources);
                    break;

                // RUI commands keep their own id and only lower Menu to Compact.
                case "editor.projectLinkRUI":
                case "editor.projectToggleRUI":
                case "editor.projectModifyRUI":
                case "editor.projectUnlinkRUI":
                    useSize = (IconSize.Menu == iconSize) ? IconSize.Compact : useSize;
                    break;

                // Both run-tests commands share the test group icon, while running a single case
                // has its own icon.
                case "editor.publisher.runTests":
                case "editor.testsRunCases":
                    iconId = GetIconId(Icons.TestRunGroup);
                    break;
                case "editor.testsRunOneCase":
                    iconId = GetIconId(Icons.TestRunCase);
                    break;

                // Collapse commands take the shared collapse icon only at Compact size; at other
                // sizes they keep their own id.
                case "editor.collapseVariables":
                case "editor.collapseCallStack":
                    if (IconSize.Compact == iconSize)
                        iconId = GetIconId(Icons.Collapse);
                    break;

                // Console tray toggles share editor.common.toggleConsoleTray only in menus.
                case "editor.toggleProblemsTray":
                case "editor.toggleTerminalTray":
                case "editor.toggleVariablesTray":
                case "editor.toggleCallStackTray":
                case "editor.toggleBreakpointsTray":
                    if (IconSize.Menu == iconSize)
                        iconId = "editor.common.toggleConsoleTray";
                    break;

                // The help card tray uses the console tray icon in menus and the help icon at
                // other sizes.
                case "editor.toggleHelpCardTray":
                    if (IconSize.Menu == iconSize)
                    {
                        iconId = "editor.common.toggleConsoleTray";
                    }
                    else
                    {
                        iconId = GetIconId(Icons.Help);
                    }

                    break;

                // Option and list commands reuse the generic add, edit, relink, remove, cancel,
                // help and reveal icons at every size.
                case "editor.optionsAddSearchPath":
                    iconId = GetIconId(Icons.Add);
                    break;
                case "editor.testsRenameOne":
                case "editor.projectModifyOne":
                case "editor.explorerRenameOne":
                case "editor.examplesRenameOne":
                case "editor.projectEditAuthors":
                case "editor.templatesRenameOne":
                case "editor.projectEdit":
                    iconId = GetIconId(Icons.Edit);
                    break;
                case "editor.projectRelinkOne":
                case "editor.relinkProjectCode":
                    iconId = GetIconId(Icons.Relink);
                    break;
                case "editor.testsRemoveOne":
                case "editor.projectRemoveOne":
                case "editor.explorerRemoveOne":
                case "editor.examplesRemoveOne":
                case "editor.templatesRemoveOne":
                case "editor.optionsRemoveSearchPath":
                    iconId = GetIconId(Icons.Remove);
                    break;
                case "editor.testsClearFilter":
                case "editor.projectClearFilter":
                case "editor.explorerClearFilter":
                case "editor.examplesClearFilter":
                case "editor.templatesClearFilter":
                    iconId = GetIconId(Icons.Cancel);
                    break;
                case "editor.openHelpTopics":
                case "editor.tabs.helpPreview":
                    iconId = GetIconId(Icons.Help);
                    break;
                case "editor.projectRevealOne":
                case "editor.revealCode":
                case "editor.projectReveal":
                case "editor.optionsRevealSearchPath":
                    iconId = GetIconId(Icons.Reveal);
                    break;

                // Links to Python help pages share the help-link icon.
                case "editor.openRhinoPythonSamples":
                case "editor.openRhinoPythonBasics":
                case "editor.openRhinoPythonGuide":
                    iconId = GetIconId(Icons.HelpLink);
                    break;

                // Blank lines do not end a case group: gh1Editor.closeOnSave and every option
                // below fall into the toggle rule that follows.
                case "gh1Editor.closeOnSave":

                case "editor.toggleSnippetsComplete":
                case "editor.toggleRecordUndoOnExec":
                case "editor.toggleCompactDashboard":
                case "editor.toggleCompletions":
                case "editor.toggleDiagnostics":
                case "editor.toggleLineNumbers":
                case "editor.toggleWhitespaces":
                case "gh1Editor.recomputeOnSave":
                case "gh1Editor.saveScriptAndDef":
                case "editor.toggleDashboard":
                case "editor.toggleShowVarsOnDebug":
                case "editor.toggleNestedComplete":
                case "editor.toggleMinimizeOnExec":
                case "editor.toggleCompactBrowser":
                case "editor.toggleCompactConsole":
                case "gh1Editor.openConsoleOnEdit":

                case "editor.toggleMinimap":
                case "editor.toggleWordBasedComplete":
                case "editor.toggleCompactScriptTabs":
                case "editor.togglePauseOnExceptionPolicy":
                    // Option toggles show the generic toggle icon at Menu and Compact sizes and
                    // their own icon at other sizes.
                    if ((iconSize == IconSize.Menu) ||
                        (iconSize == IconSize.Compact))
                        iconId = GetIconId(Icons.Toggle);
                    break;

                // These two switch to the toggle icon only in menus.
                case "editor.toggleLegacyHelp":
                case "editor.toggleTipDots":
                    if (iconSize == IconSize.Menu)
                        iconId = GetIconId(Icons.Toggle);
                    break;

                // Copy commands share the copy icon, and pasting a project id uses the paste icon.
                case "editor.optionsCopySearchPath":
                case "editor.copyCodePath":
                case "editor.copyProjectId":
                    iconId = GetIconId(Icons.Copy);
                    break;

                case "editor.pasteProjectId":
                    iconId = GetIconId(Icons.Paste);
                    break;
            }

            // Runs after the switch, so a menu-sized language or file id, whether passed in or
            // produced above, is requested at Compact. A null id matches no case and throws
            // NullReferenceException here only when the size is Menu, since && skips StartsWith
            // otherwise.
            if (iconSize == IconSize.Menu
                && (iconId.StartsWith("editor.languages.")
                    || (iconId.StartsWith("editor.browsers.file."))))
            {
                useSize = IconSize.Compact;
            }

            return iconId;
        }

        /// <summary>
        /// Python major version 2 maps to the ironpython icon and any other major to python.
        /// Grasshopper major 0 or below gets the plain gh id, otherwise the version is appended,
        /// e.g. major 2 gives editor.languages.gh2. Data formats map to browser file ids and
        /// unknown families to an empty id. The spec must not be null, because its Taxon is read at
        /// once.
        /// </summary>
        protected static string GetIconId(LanguageSpec spec)
        {
            return spec.Taxon.Family switch
            {
                "python" => spec.Version.Major == 2 ?
                                    "editor.languages.ironpython" :
                                    "editor.languages.python",
                "csharp" => "editor.languages.csharp",
                "grasshopper" => spec.Version.Major <= 0 ? "editor.languages.gh" :
                                    $"editor.languages.gh{spec.Version.Major}",
                "json" => "editor.browsers.file.json",
                "yaml" => "editor.browsers.file.yaml",
                "xml" => "editor.browsers.file.xml",
                "markdown" => "editor.browsers.file.md",
                "gitdotfile" => "editor.browsers.file.gitdotfile",
                "ini" => "editor.browsers.file.ini",
                "text" => "editor.browsers.file.txt",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Classifies a URI by extension only. A null URI becomes an empty string with no extension
        /// and falls to the any-file icon. Matching is case-sensitive: main.cs gives
        /// editor.browsers.file.cs, but MAIN.CS gives the any-file icon.
        /// </summary>
        protected static string GetIconId(Uri uri)
        {
            string val = uri?.ToString() ?? string.Empty;
            // GetExtension returns the dot and the extension, or empty when there is none.
            // Removing dots leaves the bare extension, and a dot file such as .gitignore counts as
            // extension gitignore.
            switch(Path.GetExtension(val).Replace(".", string.Empty))
            {
                // py3 and py share one icon, and py2 has its own.
                case "py3":
                case "py":
                    return "editor.browsers.file.py";
                case "py2":
                    return "editor.browsers.file.py2";

                case "csx":
                case "cs":
                    return "editor.browsers.file.cs";

                case "yml":
                case "yaml":
                    return "editor.browsers.file.yaml";

                case "xml":
                case "props":
                case "targets":
                    return "editor.browsers.file.xml";

                case "gitkeep":
                case "gitattributes":
                case "gitconfig":
                case "gitignore":
                case "gitmodules":
                case "gitmessage":
                    return "editor.browsers.file.gitdotfile";

                // These extensions all share the pth icon.
                case "pth":
                case "pt":
                case "h5":
                case "onnx":
                case "safetensors":
                    return "editor.browsers.file.pth";

                // For these extensions the id is built from the extension itself, e.g. notes.md
                // gives editor.browsers.file.md and a .3dm file gives editor.browsers.file.3dm.
                case "ini":
                case "txt":
                case "3dm":
                case "ghx":
                case "md":
                case "gh":
                case "json":
                case "rhproj":
                    return "editor.browsers.file." + Path.GetExtension(val).Replace(".", string.Empty);
                default:
                    return "editor.browsers.file.any";
            }
        }

        /// <summary>
        /// Project code uses the language ids from GetIconId(LanguageSpec), while other code uses
        /// browser file ids keyed by language family. Families with no entry fall back to the
        /// extension of code.Uri, and null code gets the any-file icon. Visual Basic has an id here
        /// but none in GetIconId(LanguageSpec).
        /// </summary>
        protected static string GetIconId(ICode code)
        {
            if (code is ProjectCode pc) return GetIconId(pc.LanguageSpec);

            if (code is not null)
            {
                return code.LanguageSpec.Taxon.Family switch
                {
                    "python" => code.LanguageSpec.Version.Major == 2 ?
                                         "editor.browsers.file.py2" :
                                         "editor.browsers.file.py",
                    "csharp" => "editor.browsers.file.cs",
                    "visualbasic" => "editor.browsers.file.vb",
                    "markdown" => "editor.browsers.file.md",
                    "json" => "editor.browsers.file.json",
                    "yaml" => "editor.browsers.file.yaml",
                    "xml" => "editor.browsers.file.xml",
                    "ini" => "editor.browsers.file.ini",
                    "text" => "editor.browsers.file.txt",
                    "gitdotfile" => "editor.browsers.file.gitdotfile",
                    _ => GetIconId(code.Uri),
                };
            }

            return "editor.browsers.file.any";
        }

        /// <summary>
        /// Only Error and Warning have their own icons. Every other kind, including CriticalError
        /// and PlatformError, gets the info icon, although GetMessageColor paints those two kinds
        /// with the error red.
        /// </summary>
        protected static string GetIconId(MessageKind kind)
        {
            return kind switch
            {
                MessageKind.Error => "editor.messages.error",
                MessageKind.Warning => "editor.messages.warning",
                _ => "editor.messages.info",
            };
        }

        /// <summary>
        /// Unlisted Icons values return an empty id. Several values deliberately share one id, such
        /// as the errored and missing expressions.
        /// </summary>
        protected static string GetIconId(Icons knownIcon)
        {
            string iconId = string.Empty;
            switch (knownIcon)
            {
                case Icons.Add: iconId = "editor.icons.add"; break;
                case Icons.Folder: iconId = "editor.icons.folder"; break;
                case Icons.Cancel: iconId = "editor.icons.cancel"; break;
                case Icons.ChangeDir: iconId = "editor.icons.changeDir"; break;
                case Icons.Clear: iconId = "editor.icons.clear"; break;
                case Icons.ClearDir: iconId = "editor.icons.clearDir"; break;
                case Icons.Collapse: iconId = "editor.icons.collapse"; break;
                case Icons.Copy: iconId = "editor.icons.copy"; break;
                case Icons.Copyright: iconId = "editor.icons.copyright"; break;
                case Icons.Edit: iconId = "editor.icons.edit"; break;
                case Icons.Help: iconId = "editor.icons.help"; break;
                case Icons.HelpLink: iconId = "editor.icons.helpLink"; break;
                case Icons.Lock: iconId = "editor.icons.lock"; break;
                case Icons.Next: iconId = "editor.icons.next"; break;
                case Icons.Open: iconId = "editor.icons.open"; break;
                case Icons.Paste: iconId = "editor.icons.paste"; break;
                case Icons.Prev: iconId = "editor.icons.prev"; break;
                case Icons.Preview: iconId = "editor.icons.preview"; break;
                case Icons.Relink: iconId = "editor.icons.relink"; break;
                case Icons.Remove: iconId = "editor.icons.remove"; break;
                case Icons.Reveal: iconId = "editor.icons.reveal"; break;
                case Icons.Toggle: iconId = "editor.icons.toggle"; break;
                case Icons.BreakpointActive: iconId = "editor.icons.breakpoints.active"; break;
                case Icons.BreakpointContext: iconId = "editor.icons.breakpoints.context"; break;
                case Icons.BreakpointOff: iconId = "editor.icons.breakpoints.off"; break;
                case Icons.BreakpointToggle: iconId = "editor.icons.breakpoints.toggle"; break;
                case Icons.Environ: iconId = "editor.icons.environ"; break;
                case Icons.ExprErroredPinned: iconId = "editor.icons.expressions.pinned.error"; break;
                case Icons.ExprErrored:
                case Icons.ExprMissing: iconId = "editor.icons.expressions.missing"; break;
                case Icons.ExprModified: iconId = "editor.icons.expressions.modified"; break;
                case Icons.ExprPin: iconId = "editor.icons.expressions.pin"; break;
                case Icons.ExprPinned: iconId = "editor.icons.expressions.pinned"; break;
                case Icons.ExprPinnedModified: iconId = "editor.icons.expressions.pinned.modified"; break;
                case Icons.ExprUnpin: iconId = "editor.icons.expressions.unpin"; break;
                case Icons.FolderErrored: iconId = "editor.icons.folder.error"; break;
                case Icons.FolderGitRepo: iconId = "editor.icons.folder.git"; break;
                case Icons.FolderLanguageLibrary: iconId = "editor.icons.folder.libs.any"; break;
                case Icons.FolderNew: iconId = "editor.icons.folder.new"; break;
                case Icons.FolderProjectLibraries: iconId = "editor.icons.folder.libs"; break;
                case Icons.FolderProjectResources: iconId = "editor.icons.folder.data"; break;
                case Icons.FrameStopped: iconId = "editor.icons.frameStop"; break;
                case Icons.FrameCompletedErrored: iconId = "editor.icons.frameError"; break;
                case Icons.FrameDisconnected: iconId = "editor.icons.frameUnplugged"; break;
                case Icons.FramePaused: iconId = "editor.icons.framePause"; break;
                case Icons.FrameStack: iconId = "editor.icons.frameStack"; break;
                case Icons.OptionsGeneral: iconId = "editor.icons.options"; break;
                case Icons.OptionsKeys: iconId = "editor.icons.options.keys"; break;
                case Icons.Platform: iconId = "editor.icons.platform"; break;
                case Icons.Project: iconId = "editor.icons.project"; break;
                case Icons.ProjectServer: iconId = "editor.icons.projectServer"; break;
                case Icons.ScopeGlobal: iconId = "editor.icons.expressions.globalScope"; break;
                case Icons.ScopePrivate: iconId = "editor.icons.expressions.privateScope"; break;
                case Icons.ScopeStatic: iconId = "editor.icons.expressions.staticScope"; break;
                case Icons.StorageSite: iconId = "editor.icons.storageSite"; break;
                case Icons.TabClose: iconId = "editor.icons.tabs.close"; break;
                case Icons.TabErrored: iconId = "editor.icons.tabs.errored"; break;
                case Icons.TabExpired: iconId = "editor.icons.tabs.expired"; break;
                case Icons.TabMenu: iconId = "editor.icons.tabs.menu"; break;
                case Icons.TabSelector: iconId = "editor.icons.tabs.selector"; break;
                case Icons.TaskAwaiting: iconId = "editor.icons.taskAwaiting"; break;
                case Icons.TaskCompleted: iconId = "editor.icons.taskDone"; break;
                case Icons.TaskCompletedErrored: iconId = "editor.icons.taskError"; break;
                case Icons.TaskDisconnected: iconId = "editor.icons.taskUnplugged"; break;
                case Icons.TaskLockActive: iconId = "editor.icons.taskLock.active"; break;
                case Icons.TaskLockOff: iconId = "editor.icons.taskLock.off"; break;
                case Icons.TaskPaused: iconId = "editor.icons.taskPause"; break;
                case Icons.TaskPausedOnBreakPoint: iconId = "editor.icons.taskPauseBreakpoint"; break;
                case Icons.TaskStopped: iconId = "editor.icons.taskStop"; break;
                case Icons.TestCase: iconId = "editor.icons.test"; break;
                case Icons.TestCaseClear: iconId = "editor.icons.testClear"; break;
                case Icons.TestCaseFailed: iconId = "editor.icons.testFailed"; break;
                case Icons.TestCasePassed: iconId = "editor.icons.testPassed"; break;
                // TestFolder shares editor.icons.folder with Folder, so both draw the same image.
                case Icons.TestFolder: iconId = "editor.icons.folder"; break;
                case Icons.TestRunGroup: iconId = "editor.icons.testRunGroup"; break;
                case Icons.TestRunCase: iconId = "editor.icons.testRunCase"; break;
                case Icons.TipToggle: iconId = "editor.icons.tipToggle"; break;
                case Icons.WatchToggle: iconId = "editor.icons.toggleWatch"; break;
            }
            return iconId;
        }

        /// <summary>
        /// Returns a new icon filled with the hover color for the requested appearance: s_hoverDark
        /// when isDark is true and s_hoverLight otherwise.
        /// </summary>
        protected static Icon FillIcon(Icon icon, bool isDark)
        {
            return icon.FillIcon(isDark ? s_hoverDark : s_hoverLight);
        }

        /// <summary>
        /// Builds the cache key from the id with dots turned into underscores, plus a size suffix
        /// for Compact or Menu (none for other sizes), and then the style and dark-mode suffixes
        /// described below, ending in .svg. Example: editor.icons.add with Toggled and Hover, at
        /// Compact size in dark mode, gives editor_icons_add_compact_toggled_hover_darkmode.svg.
        /// </summary>
        public static string GetKey(
                    string iconId,
                    IconStyle iconStyle,
                    IconSize iconSize,
                    bool isDark)
        {
            var sb = new StringBuilder();
            sb.Append(iconId.Replace(".", "_"));
            switch (iconSize)
            {
                case IconSize.Compact:
                    sb.Append("_compact");
                    break;
                case IconSize.Menu:
                    sb.Append("_menu");
                    break;
            }

            // Toggled wins over Errored, so a style holding both gets the same key as Toggled
            // alone.
            if (iconStyle.HasFlag(IconStyle.Toggled))
            {
                sb.Append("_toggled");
            }
            else if (iconStyle.HasFlag(IconStyle.Errored))
            {
                sb.Append("_errored");
            }

            // Hover wins over Off in the same way, so a style holding both gets the hover key.
            if (iconStyle.HasFlag(IconStyle.Hover))
            {
                sb.Append("_hover");
            }
            else if (iconStyle.HasFlag(IconStyle.Off))
            {
                sb.Append("_disabled");
            }

            if (isDark) sb.Append("_darkmode");

            sb.Append(".svg");
            return sb.ToString();
        }

        /// <summary>
        /// Plain dictionary lookup; icon is null when the key is missing.
        /// </summary>
        protected static bool TryGetCachedIcon(string key, out Icon icon)
        {
            return s_iconCache.TryGetValue(key, out icon);
        }

        /// <summary>
        /// The indexer adds a new entry or replaces an existing one, so caching twice under one key
        /// does not throw.
        /// </summary>
        protected static void CacheIcon(string key, Icon icon)
        {
            s_iconCache[key] = icon;
        }

        /// <summary>
        /// Disposes each cached icon before clearing, so icons handed out earlier from the cache
        /// are disposed as well and should not be drawn after a reset.
        /// </summary>
        protected static void CacheReset()
        {
            foreach (var pair in s_iconCache)
            {
                pair.Value.Dispose();
            }
            s_iconCache.Clear();
        }
        #endregion

        /// <summary>
        /// Recomputes colors for the appearance reported by Appearance, which follows Rhino's
        /// dark-mode flag. Paper and ink flip between black and white, and the other colors are
        /// read from Rhino paint settings and Eto system colors.
        /// </summary>
        protected void ResetThemeColors()
        {
            bool isDark = Appearance == Appearance.Dark;

            m_inkColor = isDark ? Colors.White : Colors.Black;
            m_paperColor = isDark ? Colors.Black : Colors.White;

            m_fieldColor = AppearanceSettings.GetPaintColor(PaintColor.PanelBackground).ToEto();
            m_borderColor = AppearanceSettings.GetPaintColor(PaintColor.NormalBorder).ToEto();
            m_promptInputColor = AppearanceSettings.GetPaintColor(PaintColor.EditBoxBackground).ToEto();
            m_promptInputGroupTextColor = AppearanceSettings.GetPaintColor(PaintColor.TextDisabled).ToEto();
            // The group background shifts the field color's HSL lightness by 0.05: lighter in dark
            // mode and darker in light mode. For example, L 0.20 becomes 0.25 when dark, and L
            // 0.90 becomes 0.85 when light.
            var hslGroup = m_fieldColor.ToHSL();
            hslGroup.L += isDark ? 0.05f : -0.05f;
            m_promptInputGroupColor = hslGroup.ToColor();

            m_entryFieldActiveColor = Rhino.UI.ThemeSettings.Content.Entry.Enabled.Background;

            // m_textColor and the prompt group text both come from TextDisabled; active text and
            // match text both come from TextEnabled.
            m_textColor = AppearanceSettings.GetPaintColor(PaintColor.TextDisabled).ToEto();
            m_textActiveColor = AppearanceSettings.GetPaintColor(PaintColor.TextEnabled).ToEto();
            m_textAccentActiveColor = SystemColors.HighlightText;
            m_textMatchColor = AppearanceSettings.GetPaintColor(PaintColor.TextEnabled).ToEto();
        }

        /// <inheritdoc />
        protected override void OnZenModeChanged()
        {
            // Zen mode is passed to the source but not stored in cache keys, so the cache is
            // emptied before the base class handles the change.
            CacheReset();
            base.OnZenModeChanged();
        }

        /// <summary>
        /// Override to handle source changed event.
        /// </summary>
        protected virtual void OnSourceChanged()
        {
            // Icons from the old source are disposed and dropped, and then an Appearance property
            // change is raised so listeners re-read the theme.
            CacheReset();
            OnPropertyChanged(nameof(Appearance));
        }

        /// <summary>
        /// Override to handle appearance changed event.
        /// </summary>
        protected virtual void OnAppearanceChanged()
        {
            // Clears the icon cache and raises the Appearance change, then replaces the shared
            // text box, so that off Windows EntryFieldActiveColor reads a box created after this
            // change.
            CacheReset();
            OnPropertyChanged(nameof(Appearance));
            s_tb?.Dispose();
            s_tb = new TextBox();
        }
    }
}
