/*
 * Wraps a publisher identity as a selectable list entry with a display title and a selection flag.
 * The title comes from GetTitle, which BuildAuthorFields also calls. Equality and hashing use only
 * the identity, so two entries for the same publisher compare equal whatever their title or
 * selection. IsSelected notifies through both PropertyChanged and the IsSelectedChanged event, and
 * only on a real change.
 */
using System;
using System.ComponentModel;
using System.Text;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public class BuildAuthor : Binder, IEquatable<BuildAuthor>
	{
		protected bool m_selected;

		/// <summary>
		/// Joins the name and the email in parentheses: "A" with "a@b" gives "A (a@b)". An empty
		/// name with an email gives " (a@b)" with a leading space, and both empty give an empty
		/// string.
		/// </summary>
		public static string GetTitle(string name, string email)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (!string.IsNullOrEmpty(name))
			{
				stringBuilder.Append(name);
			}
			if (!string.IsNullOrEmpty(email))
			{
				stringBuilder.Append(" (");
				stringBuilder.Append(email);
				stringBuilder.Append(')');
			}
			return stringBuilder.ToString();
		}

		public static BuildAuthor NoAuthor(string title)
		{
			return new BuildAuthor(title);
		}

		public PublisherIdentity Identity { get; }

		public string Title { get; protected set; } = string.Empty;

		public bool IsSelected
		{
			get
			{
				return m_selected;
			}
			set
			{
				if (m_selected != value)
				{
					m_selected = value;
					OnPropertyChanged("IsSelected");
					this.IsSelectedChanged?.Invoke();
				}
			}
		}

		public event Action IsSelectedChanged;

		/// <summary>
		/// Builds the placeholder entry for NoAuthor: it has an empty identity and a
		/// caller-supplied title.
		/// </summary>
		protected BuildAuthor(string title)
		{
			Identity = PublisherIdentity.Empty;
			Title = title;
		}

		public BuildAuthor(PublisherIdentity id)
		{
			Identity = id;
			Title = GetTitle(Identity.Name, Identity.Email);
		}

		public bool Equals(BuildAuthor other)
		{
			if (other == null)
			{
				return false;
			}
			return Identity.Equals(other.Identity);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as BuildAuthor);
		}

		public override int GetHashCode()
		{
			return Identity.GetHashCode();
		}
	}
}
