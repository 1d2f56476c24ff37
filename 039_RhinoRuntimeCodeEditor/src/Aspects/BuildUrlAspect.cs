/*
 * Edits the project's URL. Typed text is validated in TryCheck, a blank entry maps to EmptyUri,
 * and the value is read from and written to Identity.Url.
 */
using System;
using System.ComponentModel;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class BuildUrlAspect : BuildMetaStrAspect<Uri>, IBuildUrl, ISafeInputStr<Uri>, ISafeInput<Uri>, IBinder, INotifier, INotifyPropertyChanged, IBinderBindings, IDisposable, IParentOnly
	{
		public BuildUrlAspect(IMessageTipAspect tip)
			: base(tip)
		{
		}

		protected override string GetValueStr(Uri value)
		{
			return value?.ToString() ?? string.Empty;
		}

		protected override Uri GetDefault()
		{
			return StorageExtensions.EmptyUri;
		}

		protected override Uri GetValueFromProject(IProject project)
		{
			return project.Identity.Url;
		}

		protected override void SetValueToProject(IProject project)
		{
			project.Identity.Url = Value;
		}

		protected override bool TryCheck(string input, out Uri corrected)
		{
			if (Uri.TryCreate(input, UriKind.Absolute, out corrected))
			{
				Messages.PopAny();
				return true;
			}
			if (string.IsNullOrWhiteSpace(input))
			{
				Messages.PopAny();
				corrected = StorageExtensions.EmptyUri;
				return true;
			}
			Messages.Push(new Models.Message(m_msgId, GetErrorMessage(), Models.MessageKind.Error));
			return false;
		}

		/// <summary>
		/// A value that is already a Uri is accepted unchanged.
		/// </summary>
		protected override bool TryCheck(Uri input, out Uri corrected)
		{
			corrected = input;
			return true;
		}
	}
}
