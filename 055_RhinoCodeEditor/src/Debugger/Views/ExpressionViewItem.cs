/*
 * Builds header rows that group variables, one for globals and one for non-public members. Each
 * header fills only the icon and the localized name in its first two of four cells. The protected
 * constructor routes all creation through the two factories.
 */
using Eto.Drawing;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;

namespace RhinoCodeEditor.Debugger.Views;

internal class ExpressionViewItem : DebuggerViewItem
{
    public static string GLOBALS_NAME { get; } = Localization.LocalizeString("<globals>", 1);
    public static string NON_PUBLIC_NAME { get; } = Localization.LocalizeString("<non-public>", 52);

    public static ExpressionViewItem CreateGlobalScope(Icon? icon)
    {
        var item = new ExpressionViewItem();
        item.Values = [icon, GLOBALS_NAME, null, null];
        return item;
    }

    public static ExpressionViewItem CreatePrivateScope(Icon? icon)
    {
        var item = new ExpressionViewItem();
        item.Values = [icon, NON_PUBLIC_NAME, null, null];
        return item;
    }

    protected ExpressionViewItem()
    {
        // Keep protected, use static CreateGlobalScope/CreatePrivateScope.
    }
}
