namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The watch panel: expressions evaluated while debugging, listed with their values.
/// </summary>
public interface IWatchAspect : IDebugAspect<IWatchItem>, IWatchExpressionAspect
{
}
