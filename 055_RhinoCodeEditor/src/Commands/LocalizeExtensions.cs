using Rhino.UI;

namespace Rhino.Runtime.Code.Editor.Commands;

public static class LocalizeExtensions
{
    /// <summary>
    /// The text in the host's current language; these strings carry no context id.
    /// </summary>
    public static string Localize(this string text) => Localization.LocalizeString(text, 0);
}
