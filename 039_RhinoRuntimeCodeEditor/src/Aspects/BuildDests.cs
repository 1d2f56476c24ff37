/*
 * Offers a project's publish targets as build destination choices, keeps the selected one, and
 * writes it back to the project settings on Apply. QueryAndSetItems clears the list, reads the
 * targets on a worker task, then SetTargets fills the list and restores the previous choice. The
 * IsModified and CanAuth properties are read from the current selection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Aspect providing build destination choices.
/// </summary>
public abstract class BuildDestsAspect : BuildChoiceListAspect<ProjectPublishTarget>, IBuildDestsAspect
{
	/// <summary>
	/// Placeholder target shared by all instances and passed to the base constructor.
	/// </summary>
	protected static readonly ProjectPublishTarget s_empty = new EmptyDest();

	public bool CanAuth =>
			Current?.NeedsAuth ?? false;

	/// <summary>
	/// With no project, only pending messages count. Otherwise a selection that differs from the
	/// target saved in settings also counts as a change.
	/// </summary>
	public override bool IsModified =>
		Messages.Count > 0 ||
		(m_project != null && m_project.Settings.PublishTarget != Current);

	public BuildDestsAspect(IMessageTipAspect tip)
		: base(s_empty, tip)
	{
	}

	public override void Apply()
	{
		// Nothing is written when there is no project or when the index is negative, meaning no
		// item is selected.
		if (m_project is not { } project ||
		    CurrentIndex < 0) {
			return;
		}

		project.Settings.PublishTarget = Current;
		// IsModified compares the settings with Current, so after this write it is false unless
		// messages remain.
		OnPropertyChanged(nameof(IsModified));
	}

	protected override async Task QueryAndSetItems()
	{
		Reset();

		if (m_project is not { } project) {
			return;
		}

		try {
			IsQuerying = true;
			// The await returns before SetTargets touches the list.
			var targets = await Task.Run(() => project.PublishTargets.ToArray());
			SetTargets(targets, project.Settings);
		}
		catch (Exception ex) {
			RhinoCode.Logger.Error($"Failed querying publish targets from project | {ex}");
			// The error message also makes IsModified true until the messages are cleared.
			Messages.Push(new Message(m_msgId, GetQueryErrorMessage(), MessageKind.Error));
		}
		finally {
			IsQuerying = false;
		}
	}

	protected override void OnSelectedIndexChanged()
	{
		base.OnSelectedIndexChanged();
		// CanAuth is derived from Current, so it changes with the selection.
		OnPropertyChanged(nameof(CanAuth));
	}

	protected void SetTargets(
		ProjectPublishTarget[] targets,
		ProjectSettings settings)
	{
		m_items.Reset(targets);

		// The saved target is chosen first, then a target with the same title, and otherwise index
		// 0.
		if (settings.PublishTarget is { } pbtarget) {
			if (targets.Contains(pbtarget)) {
				SetSelectedFromValue(pbtarget);
			}
			else if (targets.FirstOrDefault(t => t.Title == pbtarget.Title) is
				{ } altpub) {
				SetSelectedFromValue(altpub);
			}
			else {
				SetSelected(0);
			}
		}
		else {
			SetSelected(0);
		}

		// An empty target list still calls SetSelected(0) above but leaves HasChoice false.
		HasChoice = targets.Length != 0;
	}

	protected sealed class EmptyDest : ProjectPublishTarget
	{
		public EmptyDest()
			: base("<empty>", "...")
		{
		}

		public override Task<bool> TryAuthInto()
		{
			return Task.FromResult(false);
		}

		public override void Read(IReader reader)
		{
		}

		public override void Write(IWriter writer)
		{
		}
	}
}

/// <summary>
/// Aspect providing publish/auth destination choices.
/// </summary>
public interface IBuildDestsAspect : IBuildChoiceListAspect<ProjectPublishTarget>
{
	/// <summary>
	/// Gets if the current destination can potentially take authorization.
	/// </summary>
	bool CanAuth { get; }
}
