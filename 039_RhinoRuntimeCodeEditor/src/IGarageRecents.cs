namespace Rhino.Runtime.Code.Editor;

/// <summary>
/// The garage tool box that lists the recently used codes.
/// </summary>
public interface IGarageRecents : IGarageToolBox
{
}
