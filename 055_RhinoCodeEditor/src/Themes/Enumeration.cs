using System;

namespace RhinoCodeEditor.Themes;

/// <summary>
/// Specifies icon size. 
/// </summary>
public enum IconSize
{
    /// <summary>
    /// Specifies the source size of the icon, without any modifications to the size of the icon.
    /// This is useful when the icon is part of a menu item or button, and the size of the icon is already appropriate.
    /// </summary>
    Source,

    /// <summary>
    /// Specifies the default icon size. This size is suitable for most use cases,
    /// especially when the icon is displayed prominently in a dialog or form, such as a toolbar buttons, popup buttons, sidebar buttons, etc.
    /// </summary>
    Default,

    /// <summary>
    /// Specifies a compact icon size, which is 12x12 pixels. This size is useful when space is limited and a smaller icon is needed,
    /// such as in a text box which may contain buttons or a small sidebar button.
    /// </summary>
    Compact, // 12px

    /// <summary>
    /// Specifies the size of icon intended for use in menu items, which is 16x16 pixels. This size is appropriate for icons that are
    /// part of menu items or other small UI elements where a smaller icon is needed to fit the space of menu display.
    /// </summary>
    Menu // 16px
}

/// <summary>
/// Specifies icon style modifiers.
/// </summary>
[Flags]
public enum IconStyle
{
    /// <summary>
    /// Specifies no style modifier.
    /// </summary>
    Default = 0,

    /// <summary>
    /// Specifies highlight on the icon, useful for indicating selection or focus.
    /// This will accent the icon so that it stands out from the surrounding elements, making it clear that the icon is active or selected.
    /// </summary>
    Highlighted = 1 << 0,

    /// <summary>
    /// Specifies hover-like effect on the icon.
    /// </summary>
    Hover = 1 << 8,

    /// <summary>
    /// Specifies disabled icon style.
    /// </summary>
    Disabled = 1 << 9
}
