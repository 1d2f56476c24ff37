/*
 * Floating hint for parameters whose attributes expose a UI button, telling users to click the bar
 * to open the input UI. Attribute members are read dynamically, so any failure means the hint does
 * not apply, or is drawn at the given point.
 */
#region Usings

using Eto.Drawing;
using Grasshopper.Parameters;

#endregion

namespace Grasshopper.UI.Canvas.Hints
{
sealed class InputObjectHint : Hint<IParameter>
{
public InputObjectHint()
: base("Click on this bar¶to show the input¶UI for this object.", Kind.Floating)
{
}

/// <summary>
/// Any failure, such as a missing ShowUiButton member, a null value or a non-bool result, makes the
/// hint not apply.
/// </summary>
public override bool Applies(IParameter obj)
{
try
{
dynamic attrs = obj.Attributes;
return (bool)attrs.ShowUiButton;
}
catch
{
//Required
return false;
}
}

/// <summary>
/// When the attributes expose a Stack, the hint is centred horizontally on its entry at index 2;
/// otherwise the given point is used unchanged.
/// </summary>
public override void Draw(Context context, Font font, Color colour, PointF point, IParameter obj)
{
try
{
dynamic attrs = obj.Attributes;
point.X = ((StackF)attrs.Stack)[2].MiddleX;
}
catch
{
//Required
}

base.Draw(context, font, colour, point, obj);
}
}
}
