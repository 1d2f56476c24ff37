/*
 * Enumerations used to read legacy toolbar data: button styles, locales, target platforms, dock
 * sites and display styles. Most of them reserve zero for None.
 */
using System;

/// <summary>
/// Declared outside any namespace, so this enum and LegacyButtonDisplayMode live in the global
/// namespace.
/// </summary>
public enum LegacyButtonStyle
{
    None,
    Spacer
}
public enum LegacyButtonDisplayMode
{
    None,
    ControlAndText
}

namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>
    /// Names and values match the Locale enum in Rhino.Toolbars.IO member for member, so a numeric
    /// cast between the two keeps the same named member.
    /// </summary>
    public enum LegacyLocale
    {
        None = 0x0000,
        English_US = 0x0409,
        Spanish = 0x040A,
        Chinese_Taiwan = 0x0404,
        Czech = 0x0405,
        German = 0x0407,
        French = 0x040C,
        Italian = 0x0410,
        Japanese = 0x0411,
        Korean = 0x0412,
        Polish = 0x0415,
        Russian = 0x0419,
        Chinese = 0x0804,
        Portugese_Portugal = 0x0816
    }
    /// <summary>
    /// Values are single bits that combine; for example, Win | Mac gives 3.
    /// </summary>
    [Flags]
    public enum LegacyXmlFilePlatform
    {
        None = 0x0000,
        Win = 1,
        Mac = 2,
        Linux = 4

    }
    public enum LegacyToolbarMenuItemType
    {
        None = 0x0000,
        Separator
    }
    public enum LegacyToolbarFileSource
    {
        None = 0,
        File
    }
    /// <summary>
    /// With no access modifier, this enum, LegacyDockStyle and LegacySource are internal.
    /// </summary>
    enum LegacyTabType
    {
        None = 0,
        SideBar
    }
    /// <summary>
    /// LegacyWorkspaceLayout.TryGetFromLocation maps only Left, Top, Right and Bottom, so None and
    /// Floating give no dock site there.
    /// </summary>
    public enum LegacyDockSiteLocation
    {
        None = 0x0000,
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4,
        Floating = 5
    }

    enum LegacyDockStyle
    {
        None = 0x0000,
        TopAndBottom = 1,
        LeftAndRight = 2
    }

    enum LegacySource
    {
        None = 0x0000,
        File = 1
    }
    /// <summary>
    /// BitmapAndText equals Bitmap plus Text as a number, but the enum is not marked Flags.
    /// </summary>
    public enum LegacyItemDisplayStyle
    {
        None = 0x0000,
        Bitmap = 1,
        Text = 2,
        BitmapAndText = 3
    }
    public enum LegacyLinkStyle
    {
        None = 0x0000,
        Normal = 1
    } 
}
