/*
 * Floating hint attached to Listen parameters explaining that * and ? wildcards in the name match
 * several shouting objects.
 */
using Grasshopper.Parameters;
using Grasshopper.Parameters.Special;

namespace Grasshopper.UI.Canvas.Hints
{
sealed class ListenWildcardHint : Hint<Listen>
{
public ListenWildcardHint()
: base("Use * or ? wildcards in the name¶to collect data from a variety¶of shouting objects.", Kind.Floating)
{
}
}
}
