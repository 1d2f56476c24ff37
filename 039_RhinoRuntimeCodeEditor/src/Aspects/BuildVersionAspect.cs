/*
 * Edits the project's version through separate major, minor and patch text fields and a beta flag.
 * Each part setter accepts only a non-negative integer and replaces m_value with a modified copy.
 * Errors are reported under a message id for that part, so fixing one part clears only its own
 * error. A loaded version without a patch gets patch 0, and replacing the whole value clears every
 * message and refreshes the derived properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class BuildVersionAspect : BuildMetaAspect<ProjectVersion>, IBuildVersion, ISafeInput<ProjectVersion>, IBinder, INotifier, INotifyPropertyChanged, IBinderBindings, IDisposable, IParentOnly
	{
		protected const string BETA_STR = "beta";

		protected readonly Guid m_majorMsgId = Guid.NewGuid();

		protected readonly Guid m_minorMsgId = Guid.NewGuid();

		protected readonly Guid m_patchMsgId = Guid.NewGuid();

		public PackageVersion PackageVersion => m_value;

		public bool HasMajorError { get; protected set; }

		public bool HasMinorError { get; protected set; }

		public bool HasPatchError { get; protected set; }

		/// <summary>
		/// Compares HasPreRelease, not beta-ness. If the value carries another label such as "rc",
		/// setting true changes nothing, while setting false drops the label.
		/// </summary>
		public bool IsBeta
		{
			get
			{
				if (m_value.HasPreRelease)
				{
					return m_value.PreRelease == BETA_STR;
				}
				return false;
			}
			set
			{
				if (m_value.HasPreRelease != value)
				{
					if (value)
					{
						m_value = m_value.WithPreRelease(BETA_STR);
					}
					else
					{
						m_value = m_value.WithFullRelease();
					}
					OnVersionPropertyChanged();
				}
			}
		}

		public string MajorStr
		{
			get
			{
				// A negative part is shown as an empty field.
				if (m_value.Major < 0)
				{
					return string.Empty;
				}
				return m_value.Major.ToString();
			}
			set
			{
				// Clears this part's old error first, so a valid entry removes it. "x" or "-1"
				// sets the error and leaves m_value unchanged.
				HasMajorError = false;
				Messages.Pop(m_majorMsgId);
				if (int.TryParse(value ?? string.Empty, out var result) && result >= 0)
				{
					if (m_value.Major != result)
					{
						m_value = m_value.WithMajor(result);
						OnVersionPropertyChanged();
					}
				}
				else
				{
					HasMajorError = true;
					Messages.Push(new Message(m_majorMsgId, GetMajorErrorMessage(), MessageKind.Error));
				}
				OnStatusChanged();
				OnPropertyChanged("HasMajorError");
			}
		}

		public string MinorStr
		{
			get
			{
				if (m_value.Minor < 0)
				{
					return string.Empty;
				}
				return m_value.Minor.ToString();
			}
			set
			{
				HasMinorError = false;
				Messages.Pop(m_minorMsgId);
				if (int.TryParse(value ?? string.Empty, out var result) && result >= 0)
				{
					if (m_value.Minor != result)
					{
						m_value = m_value.WithMinor(result);
						OnVersionPropertyChanged();
					}
				}
				else
				{
					HasMinorError = true;
					Messages.Push(new Message(m_minorMsgId, GetMinorErrorMessage(), MessageKind.Error));
				}
				OnStatusChanged();
				OnPropertyChanged("HasMinorError");
			}
		}

		public string PatchStr
		{
			get
			{
				if (m_value.Patch < 0)
				{
					return string.Empty;
				}
				return m_value.Patch.ToString();
			}
			set
			{
				HasPatchError = false;
				Messages.Pop(m_patchMsgId);
				if (int.TryParse(value ?? string.Empty, out var result) && result >= 0)
				{
					if (m_value.Patch != result)
					{
						m_value = m_value.WithPatch(result);
						OnVersionPropertyChanged();
					}
				}
				else
				{
					HasPatchError = true;
					Messages.Push(new Message(m_patchMsgId, GetPatchErrorMessage(), MessageKind.Error));
				}
				OnStatusChanged();
				OnPropertyChanged("HasPatchError");
			}
		}

		public BuildVersionAspect(IMessageTipAspect tip)
			: base(tip)
		{
		}

		protected abstract string GetMajorErrorMessage();

		protected abstract string GetMinorErrorMessage();

		protected abstract string GetPatchErrorMessage();

		protected override string GetErrorMessage()
		{
			return string.Empty;
		}

		protected override ProjectVersion GetDefault()
		{
			return ProjectVersion.Zero;
		}

		/// <summary>
		/// A stored version 1.2 is loaded as 1.2.0.
		/// </summary>
		protected override ProjectVersion GetValueFromProject(IProject project)
		{
			ProjectVersion result = project.Identity.Version;
			if (!result.HasPatch)
			{
				return result.WithPatch(0);
			}
			return result;
		}

		protected override void SetValueToProject(IProject project)
		{
			project.Identity.Version = Value;
		}

		protected override bool TryCheck(ProjectVersion input, out ProjectVersion corrected)
		{
			corrected = input;
			return true;
		}

		/// <summary>
		/// PopAny also removes any part errors left from earlier typing.
		/// </summary>
		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			Messages.PopAny();
			OnPropertyChanged("IsBeta");
			OnPropertyChanged("MajorStr");
			OnPropertyChanged("MinorStr");
			OnPropertyChanged("PatchStr");
			OnPropertyChanged("PackageVersion");
		}

		/// <summary>
		/// CallerMemberName supplies the calling property, such as "MajorStr" or "IsBeta". That
		/// name is notified together with Value, IsModified and PackageVersion, without passing
		/// through OnValueChanged.
		/// </summary>
		protected void OnVersionPropertyChanged([CallerMemberName] string memberName = null)
		{
			if (!string.IsNullOrEmpty(memberName))
			{
				OnPropertyChanged(memberName);
				OnPropertyChanged("Value");
				OnPropertyChanged("IsModified");
				OnPropertyChanged("PackageVersion");
			}
		}
	}
}
