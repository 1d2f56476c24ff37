/*
 * Declares the serializable terminal panel over a set of codes: text and selection access,
 * clearing all output or by Guid, and stdout and stderr streams with or without a build kind. It
 * also holds trace-line errors, a zoom level and the line-by-line capture flag, with toggle
 * commands for capture and auto-clear and action commands for opening a trace line's source,
 * resetting zoom, copying and clearing.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Execution;
using Editing = Rhino.Runtime.Code.Editing;

public interface ITerminalAspect : IAspectWithPrefs,
                                   ISerializable
{
  string Title { get; }

  ICodesList Codes { get; set; }
  
  bool HasText { get; }

  string Text { get; set; }

  void Clear(Guid id);

  void Clear();

  bool HasSelectedText { get; }

  string SelectedText { get; }

  ITerminalError Errors { get; }

  Editing.EditorStream GetStdout(bool platformWrite);

  Editing.EditorStream GetStderr(bool platformWrite);

  Editing.EditorStream GetStdout(BuildKind buildKind, bool platformWrite);

  Editing.EditorStream GetStderr(BuildKind buildKind, bool platformWrite);

  IToggleCommand ToggleCaptureLineByLineCommand { get; set; }

  IToggleCommand ToggleAutoClearCommand { get; set; }

  ICommand<ExecuteTraceLine> OpenSourceCommand { get; set; }

  ICommand ResetZoomCommand { get; set; }

  ICommand CopyContentsCommand { get; set; }

  ICommand ClearCommand { get; set; }

  float Zoom { get; set; }

  bool CaptureOutputLineByLine { get; set; }
}
