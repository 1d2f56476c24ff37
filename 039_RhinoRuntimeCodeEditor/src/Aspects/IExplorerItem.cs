namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// An item of the explorer site.
/// </summary>
public interface IExplorerItem : ISiteItem
{
}
