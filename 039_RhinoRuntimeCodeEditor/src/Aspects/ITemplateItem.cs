namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// An item of the templates site.
/// </summary>
public interface ITemplateItem : ISiteItem
{
}
