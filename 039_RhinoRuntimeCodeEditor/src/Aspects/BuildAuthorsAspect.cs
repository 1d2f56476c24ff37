/*
 * Offers a project's author choices: the entries come from KnownPublishers plus the project's
 * current publisher. Either one Current author is chosen or, in group mode, a set of selected
 * entries, and Apply writes the result to the project. ResetAuthors rebuilds the list when the
 * project or the known publishers change. Each entry's IsSelectedChanged calls
 * OnCurrentAuthorChanged, which under IsRequiredStrict pushes or pops an error in Messages, and
 * Status reports the top message. With no authors a placeholder item is stored, but enumeration
 * yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Rhino.Runtime.Code.Projects;
using System.ComponentModel;
using System.Linq;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class BuildAuthorsAspect : ChoiceListAspect<BuildAuthor>, IBuildAuthorsAspect, IChoiceListAspect<BuildAuthor>, IListAspect<BuildAuthor>, IAspect, IBinder, INotifier, INotifyPropertyChanged, IBinderBindings, IDisposable, ISerializable, INotifyCollectionChanged, IParentOnly
	{
		protected readonly BuildAuthorsEditorAspect m_editor;

		protected bool m_isRequiredStrict;

		protected bool m_isGroup;

		protected bool m_isNoAuthors;

		protected IProject m_project;

		protected IMessageTipAspect m_tip;

		/// <summary>
		/// One id for this aspect's error message, so repeated pushes refer to the same message.
		/// </summary>
		protected readonly Guid m_msgId = Guid.NewGuid();

		public bool IsRequiredStrict
		{
			get
			{
				return m_isRequiredStrict;
			}
			set
			{
				if (m_isRequiredStrict != value)
				{
					m_isRequiredStrict = value;
					OnPropertyChanged("IsRequiredStrict");
				}
			}
		}

		/// <summary>
		/// Compares the project's stored publisher with what Apply would write. It is false when no
		/// project is set.
		/// </summary>
		public bool IsModified
		{
			get
			{
				if (m_project != null)
				{
					return m_project.Identity.Publisher != GetAuthor();
				}
				return false;
			}
		}

		public bool IsGroup
		{
			get
			{
				return m_isGroup;
			}
			set
			{
				if (m_isGroup != value)
				{
					m_isGroup = value;
					OnPropertyChanged("IsGroup");
					OnIsGroupChanged();
				}
			}
		}

		public bool CanGroup => !m_isNoAuthors;

		public IProject Project
		{
			get
			{
				return m_project;
			}
			set
			{
				if (m_project != value)
				{
					m_project = value;
					OnPropertyChanged("Project");
					OnProjectChanged();
				}
			}
		}

		public IMessageTipAspect Tip
		{
			get
			{
				return m_tip;
			}
			protected set
			{
				if (m_tip != value)
				{
					m_tip = value;
					OnPropertyChanged("Tip");
				}
			}
		}

		public IBuildAuthorsEditorAspect Editor => m_editor;

		/// <summary>
		/// Looks only at the top message: Fail with its text if it is an error, otherwise Ok, and
		/// Ok when the stack is empty.
		/// </summary>
		public Result Status
		{
			get
			{
				if (Messages.TryPeek(out var message))
				{
					if (message.IsError)
					{
						return Result.Fail(message.Text);
					}
					return Result.Ok;
				}
				return Result.Ok;
			}
		}

		public IPublishersList KnownPublishers { get; } = new PublishersList();

		public MessageStack Messages { get; protected set; } = new MessageStack();

		/// <summary>
		/// CreateEditor runs inside this base constructor, so overrides run before the derived
		/// constructor body. The binding forwards each new Messages stack to the tip.
		/// </summary>
		public BuildAuthorsAspect(IMessageTipAspect tip)
			: base(-1)
		{
			m_tip = tip;
			m_editor = CreateEditor();
			ResetAuthors();
			this.Bind<MessageStack>(delegate(MessageStack ms)
			{
				m_tip.Messages = ms;
			}, this, "Messages");
			KnownPublishers.CollectionChanged += OnKnownPublishersChanged;
		}

		public void Apply()
		{
			if (m_project == null)
			{
				return;
			}
			m_project.Identity.Publisher = GetAuthor();
		}

		public void Reset()
		{
			Current = null;
			Messages.PopAny();
			OnModifiedOrStatusChanged();
		}

		protected abstract BuildAuthorsEditorAspect CreateEditor();

		protected abstract string GetNoAuthorTitle();

		protected abstract string GetErrorMessage();

		/// <summary>
		/// Selected A alone gives A. Selected A and B give a group carrying A's email and both
		/// members. Nothing selected gives Empty.
		/// </summary>
		protected PublisherIdentity GetAuthorGroup()
		{
			List<PublisherIdentity> list = new List<PublisherIdentity>();
			foreach (BuildAuthor item in m_items.Where((BuildAuthor i) => i.IsSelected))
			{
				list.Add(item.Identity);
			}
			if (list.Count > 0)
			{
				PublisherIdentity publisherIdentity = list[0];
				if (list.Count > 1)
				{
					return new PublisherGroupIdentity(publisherIdentity.Email, list);
				}
				return publisherIdentity;
			}
			return PublisherIdentity.Empty;
		}

		protected PublisherIdentity GetAuthor()
		{
			if (IsGroup)
			{
				return GetAuthorGroup();
			}
			if (TryGetCurrent(out var current))
			{
				return current.Identity;
			}
			return PublisherIdentity.Empty;
		}

		protected virtual void OnProjectChanged()
		{
			ResetAuthors();
		}

		protected override void OnSelectedIndexChanged()
		{
			base.OnSelectedIndexChanged();
			OnCurrentAuthorChanged();
		}

		/// <summary>
		/// In the no-author state m_items holds the placeholder, but callers that enumerate,
		/// including the editor, see an empty list.
		/// </summary>
		public override IEnumerator<BuildAuthor> GetEnumerator()
		{
			if (m_isNoAuthors)
			{
				yield break;
			}
			foreach (BuildAuthor item in m_items)
			{
				yield return item;
			}
		}

		/// <summary>
		/// Keeps the previous selection index across the rebuild: -1 becomes 0, and 2 stays 2.
		/// </summary>
		protected void OnKnownPublishersChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			int currentIndex = CurrentIndex;
			ResetAuthors();
			SetSelected((currentIndex < 0) ? 0 : currentIndex);
		}

		protected void OnModifiedOrStatusChanged()
		{
			OnPropertyChanged("IsModified");
			OnPropertyChanged("Status");
		}

		protected void OnCurrentAuthorChanged()
		{
			if (m_isRequiredStrict)
			{
				// In group mode the first selected entry decides; otherwise Current decides.
				PublisherIdentity publisherIdentity = ((!IsGroup) ? Current?.Identity : m_items.FirstOrDefault((BuildAuthor i) => i.IsSelected)?.Identity);
				if (PublisherIdentity.Empty == (publisherIdentity ?? PublisherIdentity.Empty))
				{
					Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
				}
				else
				{
					Messages.PopAny();
				}
			}
			else
			{
				Messages.PopAny();
			}
			OnModifiedOrStatusChanged();
		}

		protected void OnIsGroupChanged()
		{
			// Marks the current entry as selected when entering group mode, so the group starts
			// with at least that author.
			if (IsGroup)
			{
				BuildAuthor current = Current;
				if (current != null)
				{
					current.IsSelected = true;
				}
			}
			if (m_isRequiredStrict)
			{
				PublisherIdentity authorGroup = GetAuthorGroup();
				if (PublisherIdentity.Empty == authorGroup)
				{
					Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
				}
				else
				{
					Messages.PopAny();
				}
			}
			else
			{
				Messages.PopAny();
			}
			OnModifiedOrStatusChanged();
		}

		/// <summary>
		/// With known [A,B] and a project group [B,C], the members are inserted in reverse, first C
		/// and then B, giving [B,C,A] with B and C selected.
		/// </summary>
		protected void ResetAuthors()
		{
			List<BuildAuthor> authors = new List<BuildAuthor>(KnownPublishers.GetItems().Select((PublisherIdentity pid) => NewAuthor(pid, selected: false)));
			PublisherIdentity id = m_project?.Identity.Publisher;
			PublisherGroupIdentity publisherGroupIdentity = id as PublisherGroupIdentity;
			if (!(id is null) && id != PublisherIdentity.Empty)
			{
				if (!(publisherGroupIdentity is null))
				{
					// A single-member group leaves IsGroup unchanged.
					IsGroup = publisherGroupIdentity.Members.Length > 1;
					foreach (PublisherIdentity pid2 in publisherGroupIdentity.Members.Reverse())
					{
						InsertAuthor(authors, pid2, selected: true);
					}
				}
				else
				{
					InsertAuthor(authors, id, selected: true);
				}
			}
			// Detaches the old entries before the list is replaced, so discarded entries stop
			// calling OnCurrentAuthorChanged.
			m_items.ForEach(delegate(BuildAuthor i)
			{
				i.IsSelectedChanged -= OnCurrentAuthorChanged;
			});
			m_isNoAuthors = authors.Count == 0;
			if (m_isNoAuthors)
			{
				m_items.Reset(BuildAuthor.NoAuthor(GetNoAuthorTitle()));
			}
			else
			{
				m_items.Reset(authors);
			}
			// Selects index 0, which is the project's publisher whenever it has one, because
			// InsertAuthor put it first.
			SetSelected(0);
			OnPropertyChanged("CanGroup");
		}

		/// <summary>
		/// Removes any entry with an equal identity before inserting at the front, so a publisher
		/// never appears twice.
		/// </summary>
		protected void InsertAuthor(List<BuildAuthor> authors, PublisherIdentity pid, bool selected)
		{
			BuildAuthor buildAuthor = authors.FirstOrDefault((BuildAuthor a) => a.Identity.Equals(pid));
			if (buildAuthor != null)
			{
				authors.Remove(buildAuthor);
			}
			authors.Insert(0, NewAuthor(pid, selected));
		}

		protected BuildAuthor NewAuthor(PublisherIdentity pid, bool selected)
		{
			BuildAuthor buildAuthor = new BuildAuthor(pid);
			buildAuthor.IsSelected = selected;
			buildAuthor.IsSelectedChanged += OnCurrentAuthorChanged;
			return buildAuthor;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				KnownPublishers.CollectionChanged -= OnKnownPublishersChanged;
				m_editor.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
