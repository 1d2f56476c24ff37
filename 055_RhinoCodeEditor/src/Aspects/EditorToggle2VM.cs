/*
 * Two-way toggle view model for a value of type T. It sets the title (null becomes empty) and
 * fixed default, custom and not-supported option texts, builds a tip of the given kind
 * (information by default) under a localized heading, and renders values as text through ToString.
 */
namespace RhinoCodeEditor.Aspects
{
    using Rhino.UI;
    using Rhino.Runtime.Code.Editor.Aspects;
    using Rhino.Runtime.Code.Editor.Models;
    using Rhino.Runtime.Code.Serialization;

    public class EditorToggle2VM<T> : Toggle2WayAspect<T>
    {
        #region Constants

        protected string m_defaultOptionText = "Default";
        protected string m_customOptionText = "Custom";
        protected string m_notSupportedOptionText = "Not Supported";

        #endregion

        #region Construction

        public EditorToggle2VM(string title, string tip, MessageKind kind = MessageKind.Information) : base(new TipAspect(kind, Localization.LocalizeString("Tip", 147), tip))
        {
            Title        = title ?? string.Empty;
            DefaultText  = m_defaultOptionText;
            CustomText   = m_customOptionText;
            DisabledText = m_notSupportedOptionText;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// A null value, such as an unset int?, renders as an empty string instead of throwing.
        /// </summary>
        protected override string GetValueText(T value)
        {
            return value?.ToString() ?? string.Empty;
        }

        #endregion
    }
}
