/*
 * Floating hint attached to QuickGraphObject parameters that points users to the Sort and Reverse
 * graph menu modifiers.
 */
#region Usings

using Grasshopper.Parameters;
using Grasshopper.Parameters.Special;

#endregion

namespace Grasshopper.UI.Canvas.Hints
{
sealed class GraphSortingHint : Hint<QuickGraphObject>
{
public GraphSortingHint()
: base("Use the 'Sort' or 'Reverse'¶modifiers in the graph menu¶to adjust the drawn graphs.", Kind.Floating)
{
}
}
}
