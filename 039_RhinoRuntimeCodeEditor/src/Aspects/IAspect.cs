namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// A bindable part of the editor model that reads and writes its own state.
/// </summary>
public interface IAspect : IBinder, Rhino.Runtime.Code.Serialization.ISerializable
{
}
