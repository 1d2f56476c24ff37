using System;
using System.ComponentModel;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class BuildCopyrightAspect : BuildMetaStrAspect, IBuildCopyright, ISafeInput<string>, IBinder, INotifier, INotifyPropertyChanged, IBinderBindings, IDisposable
	{
		protected BuildAuthor m_author;

		public BuildAuthor CurrentAuthor
		{
			get
			{
				return m_author;
			}
			set
			{
				if (m_author != value)
				{
					m_author = value;
					OnPropertyChanged("CurrentAuthor");
				}
			}
		}

		public BuildCopyrightAspect(IMessageTipAspect tip)
			: base(tip)
		{
		}

		/// <summary>
		/// Uses the current time, so the year in the default text depends on when this is called.
		/// </summary>
		public void SetDefaultMessage()
		{
			if (CurrentAuthor is BuildAuthor buildAuthor)
			{
				Value = FormatCopyright(DateTime.Now, buildAuthor);
			}
			else
			{
				Value = FormatCopyright(DateTime.Now);
			}
		}

		protected abstract string FormatCopyright(DateTime now, BuildAuthor author);

		protected abstract string FormatCopyright(DateTime now);

		protected override string GetValueFromProject(IProject project)
		{
			return project.Identity.Copyright;
		}

		protected override void SetValueToProject(IProject project)
		{
			project.Identity.Copyright = Value;
		}
	}
}
