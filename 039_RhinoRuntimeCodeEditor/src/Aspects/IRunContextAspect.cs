/*
 * Declares a serializable aspect exposing debug controls and an execution context identity whose
 * tracking can be switched on or off.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Serialization;

public interface IRunContextAspect : IAspect,
                                     ISerializable
{
  IDebugControls DebugControls { get; set; }

  ContextIdentity ContextId { get; }
  bool TrackContextId { get; set; }
  bool HasNewContext { get; }
}
