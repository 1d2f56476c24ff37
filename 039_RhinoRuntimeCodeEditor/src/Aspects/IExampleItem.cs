namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// An item of the examples site.
/// </summary>
public interface IExampleItem : ISiteItem
{
}
