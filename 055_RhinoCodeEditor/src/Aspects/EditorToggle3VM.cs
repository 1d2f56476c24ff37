/*
 * Three-way toggle view models for editor options. EditorToggle3VM sets the title (null becomes
 * empty), fixed default, yes, no and not-supported texts, and a tip under a localized heading. Its
 * extra constructors chain to the main one and then replace either the yes/no texts or the
 * disabled text. EditorToggle3InvertedVM only reports true from IsInverted and leaves how the
 * inversion is applied to the base.
 */
namespace RhinoCodeEditor.Aspects
{
    using Rhino.UI;
    using Rhino.Runtime.Code.Editor.Aspects;
    using Rhino.Runtime.Code.Editor.Models;
    using Rhino.Runtime.Code.Serialization;

    public class EditorToggle3VM : Toggle3WayAspect
    {
        #region Constants

        protected string m_defaultOptionText = "Default";
        protected string m_yesOptionText = "Yes";
        protected string m_noOptionText = "No";
        protected string m_notSupportedOptionText = "Not Supported";

        #endregion

        #region Construction

        /// <summary>
        /// Only the tip heading is localized; the option texts come from the plain string fields
        /// above.
        /// </summary>
        public EditorToggle3VM(string title, string tip, MessageKind kind = MessageKind.Information) : base(new TipAspect(kind, Localization.LocalizeString("Tip", 148), tip))
        {
            Title        = title ?? string.Empty;
            DefaultText  = m_defaultOptionText;
            YesText      = m_yesOptionText;
            NoText       = m_noOptionText;
            DisabledText = m_notSupportedOptionText;
        }

        /// <summary>
        /// Because this constructor chains to the main one first, the given texts overwrite the
        /// defaults, and a null yesText or noText is stored as given rather than replaced the way a
        /// null title is.
        /// </summary>
        public EditorToggle3VM(string title, string tip, string yesText, string noText, MessageKind kind = MessageKind.Information) : this(title, tip, kind)
        {
            YesText      = yesText;
            NoText       = noText;
        }

        /// <summary>
        /// Same chaining: only the not-supported text replaces the default, and the yes and no
        /// texts stay at their defaults.
        /// </summary>
        public EditorToggle3VM(string title, string tip, string disabledText, MessageKind kind = MessageKind.Information) : this(title, tip, kind)
        {
            DisabledText = disabledText;
        }

        #endregion
    }

    public class EditorToggle3InvertedVM : EditorToggle3VM
    {
        #region Construction

        public EditorToggle3InvertedVM(string title, string tip, MessageKind kind = MessageKind.Information) : base(title, tip, kind)
        {
        }

        public EditorToggle3InvertedVM(string title, string tip, string yesText, string noText, MessageKind kind = MessageKind.Information) : base(title, tip, yesText, noText, kind)
        {
        }

        public EditorToggle3InvertedVM(string title, string tip, string disabledText, MessageKind kind = MessageKind.Information) : base(title, tip, disabledText, kind)
        {
        }

        #endregion

        #region Implementation

        protected override bool IsInverted()
        {
            return true;
        }

        #endregion
    }
}
