/*
 * Declares the editor-side codes aspect contract. It covers the item list and count, a current
 * item, and lookups by id, code, reference, execution frame or diagnostic. It also covers per-code
 * editor options and theme, bulk diagnosis, and switching between editor and preview. Find and
 * TryFind pair up for code, id and reference.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ICodesAspectEx : ICodesAspect
{
	ICodesListEx CodesList { get; }

	int Count { get; }

	ICodeItemEx Current { get; set; }

	int IndexOf(ICodeItemEx item);

	ICodeItemEx Find(Guid codeId);
	ICodeItemEx Find(ICode code);
	ICodeItemEx Find(CodeReference reference);
	ICodeItemEx Find(ExecFrame diagnostic);
	ICodeItemEx Find(Diagnostic diagnostic);

	bool IsCurrent(ICodeItemEx item);
	/// <summary>
	/// The Try members return whether a match exists and pass the item out through the out
	/// parameter.
	/// </summary>
	bool TryGetCurrent(out ICodeItemEx item);

	bool TryFind(ICode code, out ICodeItemEx match);
	bool TryFind(Guid id, out ICodeItemEx match);
	bool TryFind(CodeReference reference, out ICodeItemEx match);

	bool PrefixContextId { get; set; }
	SearchCriteria SearchCriteria { get; set; }
	bool IsActiveCodeOnly { get; set; }
	IOptionsAspect Options { get; set; }

	event CodeItemHandler<ICodeItemEx> ErrorClicked;
	event CodeItemHandler<ICodeItemEx> ErrorCleared;

	EditorOptions GetEditorOptions(ICode code);
	EditorTheme GetEditorTheme(ICode code);

	bool IsDiagnosing { get; }
	/// <summary>
	/// Asynchronous, so callers await the returned Task to know when the run is over.
	/// </summary>
	Task DiagnoseAll();

	bool TryFindEditor(Guid id, out ICodeEditContext context);
	bool TryFindEditor(CodeReference reference, out ICodeEditContext context);

	bool TryFindPreviewEditor(out IPreviewItem context);

	/// <summary>
	/// Takes the concrete Code type, unlike the lookups above, which accept ICode.
	/// </summary>
	bool IsEditing(Code code);
	
	bool IsShowingPreview { get; }
	bool TrySwitchToEditor();
	bool TrySwitchToPreview();
}
