/*
 * Floating hint attached to Listen parameters suggesting a file dependency to collect data from
 * another Grasshopper file.
 */
using Grasshopper.Parameters;
using Grasshopper.Parameters.Special;

namespace Grasshopper.UI.Canvas.Hints
{
sealed class ListenDependencyHint : Hint<Listen>
{
public ListenDependencyHint()
: base("Set a file dependency here¶to collect data from another¶grasshopper file.", Kind.Floating)
{
}
}
}
