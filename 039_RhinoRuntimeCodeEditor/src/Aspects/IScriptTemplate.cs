/*
 * Declares a named template that tries to produce a script for a URI.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;

public interface IScriptTemplate : IBinder
{
  string Name { get; }

  bool TryGetScript(Uri uri, out ICode code);
}
