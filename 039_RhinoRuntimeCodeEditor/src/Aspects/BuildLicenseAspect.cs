/*
 * Edits the project's license text, reading and writing Identity.License through the
 * BuildMetaStrAspect hooks.
 */
using System;
using System.ComponentModel;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class BuildLicenseAspect : BuildMetaStrAspect, IBuildLicense, ISafeInput<string>, IBinder, INotifier, INotifyPropertyChanged, IBinderBindings, IDisposable
	{
		public BuildLicenseAspect(IMessageTipAspect tip)
			: base(tip)
		{
		}

		protected override string GetValueFromProject(IProject project)
		{
			return project.Identity.License;
		}

		protected override void SetValueToProject(IProject project)
		{
			project.Identity.License = Value;
		}
	}
}
