/*
 * Groups recent projects, codes and paths; explorer and test paths are two separate path lists.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Serialization;

public interface IRecentsAspect : IAspectWithPrefs, ISerializable
{
  IRecentProjectsAspect Projects { get; }

  IRecentCodesAspect Codes { get; }

  IRecentPathsAspect Explorers { get; }

  IRecentPathsAspect Tests { get; }
}
