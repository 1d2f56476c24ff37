/*
 * Floating hint attached to DataToFile components about exporting data to a *.ghdata file; it
 * applies to every such component.
 */
#region Usings

using Grasshopper.Components.Standard;
using Grasshopper.Parameters;

#endregion

namespace Grasshopper.UI.Canvas.Hints
{
sealed class DataToFileHint : Hint<DataToFile>
{
public DataToFileHint()
: base("Use this component¶to export data to a¶*.ghdata file compatible¶with Grasshopper 1.0.", Kind.Floating)
{
}
}
}
