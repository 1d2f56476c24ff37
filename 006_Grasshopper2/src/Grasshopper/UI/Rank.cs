namespace Grasshopper.UI
{
    /// <summary>
    /// Defines UI standards for visibility of nested UI elements.
    /// </summary>
    public enum Rank
    {
        /// <summary>
        /// Indicates an UI element that should be hidden and cannot be exposed by the current user.
        /// </summary>
        Hidden = -1,
        /// <summary>
        /// Indicates an UI element for experts.
        /// </summary>
        Obscure = 10,
        /// <summary>
        /// Indicates an ordinary UI element.
        /// </summary>
        Normal = 21,
        /// <summary>
        /// Indicates an important UI element, that should be preferred over ordinary elements.
        /// </summary>
        Important = 43,
        /// <summary>
        /// Indicates a vital UI element, that should be preferred over important elements.
        /// </summary>
        Vital = 173
    }
}
