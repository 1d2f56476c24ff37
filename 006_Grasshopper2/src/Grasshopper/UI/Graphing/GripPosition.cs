namespace Grasshopper.UI.Graphing
{
}
