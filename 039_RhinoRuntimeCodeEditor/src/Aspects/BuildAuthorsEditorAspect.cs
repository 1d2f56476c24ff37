/*
 * Edits the known-publisher list as BuildAuthorFields rows that mirror the authors aspect. The
 * rows are rebuilt whenever that aspect's collection changes. ApplyChanges writes every row into
 * KnownPublishers, which makes the authors aspect rebuild, and then selects the author matching
 * the edited current row. SkipChanges throws away edits by rebuilding from the authors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
	public abstract class BuildAuthorsEditorAspect : ChoiceListAspect<BuildAuthorFields>, IBuildAuthorsEditorAspect, IChoiceListAspect<BuildAuthorFields>, IListAspect<BuildAuthorFields>, IAspect, IBinder, INotifier, INotifyPropertyChanged, IBinderBindings, IDisposable, ISerializable, INotifyCollectionChanged
	{
		protected readonly BuildAuthorsAspect m_authors;

		protected ITipAspect m_tip;

		protected string m_title = string.Empty;

		public ITipAspect Tip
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

		public string Title
		{
			get
			{
				return m_title;
			}
			protected set
			{
				string text = value ?? string.Empty;
				if (m_title != text)
				{
					m_title = text;
					OnPropertyChanged("Title");
				}
			}
		}

		public BuildAuthorsEditorAspect(IMessageTipAspect tip, BuildAuthorsAspect authors)
			: base(-1)
		{
			m_tip = tip;
			m_authors = authors;
			m_authors.CollectionChanged += OnAuthorsAspectChanged;
		}

		/// <summary>
		/// Appends a row seeded by the subclass and selects it.
		/// </summary>
		public void AddNew()
		{
			m_items.Add(new BuildAuthorFields(GetNewPublisher()));
			SetSelected(m_items.Count - 1);
		}

		public void RemoveCurrent()
		{
			RemoveAt(CurrentIndex);
		}

		public void Remove(BuildAuthorFields author)
		{
			RemoveAt(m_items.IndexOf(author));
		}

		public void ApplyChanges()
		{
			List<PublisherIdentity> list = new List<PublisherIdentity>();
			foreach (BuildAuthorFields item in m_items)
			{
				if (item.TryCreateIdentity(out var publisher))
				{
					list.Add(publisher);
				}
			}
			try
			{
				// Detaches the listener so that the rebuild triggered by the Reset below does not
				// replace these rows and their selection. The finally block reattaches it even
				// when an exception is logged.
				m_authors.CollectionChanged -= OnAuthorsAspectChanged;
				m_authors.KnownPublishers.Reset(list);
				PublisherIdentity id = null;
				if (Current?.TryCreateIdentity(out id) ?? false)
				{
					BuildAuthor buildAuthor = m_authors.GetItems().FirstOrDefault((BuildAuthor i) => i.Identity.Equals(id));
					if (buildAuthor != null)
					{
						m_authors.Current = buildAuthor;
					}
				}
			}
			catch (Exception exception)
			{
				RhinoCode.Logger.Error(string.Format("Error applying edit publishers | {0}", exception));
			}
			finally
			{
				m_authors.CollectionChanged += OnAuthorsAspectChanged;
			}
		}

		public void SkipChanges()
		{
			ResetFromAuthors();
		}

		protected abstract PublisherIdentity GetNewPublisher();

		/// <summary>
		/// Selects the row before the removed one: removing index 3 selects 2, and removing 0
		/// selects 0. A negative index, such as IndexOf finding no match, does nothing.
		/// </summary>
		protected void RemoveAt(int index)
		{
			if (index >= 0)
			{
				int index2 = index - 1;
				index2 = ((index2 >= 0) ? index2 : 0);
				m_items.RemoveAt(index);
				SetSelected(index2);
			}
		}

		protected void ResetFromAuthors()
		{
			// Enumerates the authors aspect, so in its no-author state the editor ends up empty.
			m_items.Reset(m_authors.Select((BuildAuthor i) => new BuildAuthorFields(i.Identity)));
			SetSelected(0);
		}

		protected void OnAuthorsAspectChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ResetFromAuthors();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_authors.CollectionChanged -= OnAuthorsAspectChanged;
			}
			base.Dispose(disposing);
		}
	}
}
