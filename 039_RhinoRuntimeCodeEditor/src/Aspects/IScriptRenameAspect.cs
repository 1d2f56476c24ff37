/*
 * Adds a rename gate and a try-get yielding the target URI and name.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;

public interface IScriptRenameAspect : IScriptEditAspect
{
  bool CanRename { get; }

  bool TryGet(out Uri uri, out string name);
}
