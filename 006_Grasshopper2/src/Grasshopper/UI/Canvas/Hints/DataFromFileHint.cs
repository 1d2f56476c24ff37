/*
 * Floating hint attached to DataFromFile components about importing data from a *.ghdata file; it
 * applies to every such component.
 */
#region Usings

using Grasshopper.Components.Standard;
using Grasshopper.Parameters;

#endregion

namespace Grasshopper.UI.Canvas.Hints
{
sealed class DataFromFileHint : Hint<DataFromFile>
{
public DataFromFileHint()
: base("Use this component to¶import Grasshopper 1.0¶data from a *.ghdata file.", Kind.Floating)
{
}
}
}
