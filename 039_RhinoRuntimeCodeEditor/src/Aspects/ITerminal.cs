/*
 * Declares a text terminal identified by a Guid, with text and selection access and a clear. It
 * hands out separate stdout and stderr editor streams, optionally per build kind, and can capture
 * output line by line.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;
using Execution = Rhino.Runtime.Code.Execution;

public interface ITerminal
{
  Guid Id { get; }

  bool HasText { get; }

  string Text { get; set; }

  void Clear();

  bool HasSelectedText { get; }

  string SelectedText { get; }

  Rhino.Runtime.Code.Editing.EditorStream GetStdout(bool platformWrite);

  Rhino.Runtime.Code.Editing.EditorStream GetStderr(bool platformWrite);

  Editing.EditorStream GetStdout(Execution.BuildKind buildKind,
                                 bool platformWrite);

  Editing.EditorStream GetStderr(Execution.BuildKind buildKind,
                                 bool platformWrite);

  bool CaptureOutputLineByLine { get; set; }
}
