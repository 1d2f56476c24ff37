/*
 * Holds the full set of files and the filtered, sorted view of it that enumeration returns, along
 * with the search term, pinned paths and change events. Refresh, a new search term, or a preferred
 * or pin toggle rebuilds or resorts the view and raises a Reset with CollectionChanged true.
 * LoadFileInfoAsync raises the same event with false after each file's info is read.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace RhinoGreet.Models
{
	internal class GreetFiles : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable<GreetFile>
	{
		protected readonly IComparer<GreetFile> m_comparer;
		/// <summary>
		/// Pinned paths, compared ignoring case, that outlive Refresh; ApplyPins copies them onto
		/// each new file set.
		/// </summary>
		protected readonly HashSet<string> m_pinned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		protected GreetFile[] m_files = Array.Empty<GreetFile>();
		protected List<GreetFile> m_filtered = new List<GreetFile>();
		protected string m_searchTerm = string.Empty;

		public int Count
		{
			get { return m_files.Length; }
		}

		public bool HasSearchTerm
		{
			get { return !string.IsNullOrEmpty(m_searchTerm); }
		}

		public bool HasPinned
		{
			get { return m_files.Any(gf => gf.IsPinned); }
		}

		public string SearchTerm
		{
			get
			{
				return m_searchTerm;
			}
			set
			{
				string term = value ?? string.Empty;
				if (m_searchTerm != term)
				{
					m_searchTerm = term;
					OnPropertyChanged(nameof(SearchTerm));
					OnPropertyChanged(nameof(HasSearchTerm));
					Filter();
				}
			}
		}

		public GreetFiles(IComparer<GreetFile> comparer)
		{
			m_comparer = comparer;
		}

		public async Task LoadFileInfoAsync(GreetFileFormatter? formatter, CancellationToken token)
		{
			// Iterates the array that is current at the call; a Refresh in the meantime replaces
			// m_files, but this loop stays on the old files.
			foreach (GreetFile file in GetEveryFile())
			{
				await FileInfo.LoadAsync(file, formatter);
				// Checked after each load, so the file in progress still finishes but raises no
				// event.
				if (token.IsCancellationRequested)
				{
					return;
				}
				OnCollectionChanged(new GreetFilesChangedEventArgs(false));
			}
		}

		public IEnumerable<GreetFile> GetEveryFile()
		{
			return m_files.AsEnumerable();
		}

		public bool TryGetGreetFile(string path, out GreetFile? file)
		{
			foreach (GreetFile match in m_files)
			{
				if (match.IsSamePath(path))
				{
					file = match;
					return true;
				}
			}
			file = null;
			return false;
		}

		public void TogglePreferred(GreetFile file)
		{
			// Not a flip: every file equal to the argument becomes preferred, and all other files
			// lose the mark.
			ForEvery(m_files, (GreetFile f) => {
				(f as IPrivate)?.TogglePreferred(f.Equals(file));
			});
			m_filtered.Sort(m_comparer);
			OnCollectionChanged(new GreetFilesChangedEventArgs(true));
		}

		public void TogglePin(GreetFile file)
		{
			(file as IPrivate)?.TogglePin(null);
			// Only the current view is resorted here; Filter sorts again whenever the view is
			// rebuilt.
			m_filtered.Sort(m_comparer);
			if (file.IsPinned)
			{
				m_pinned.Add(file.Path!);
			}
			else
			{
				m_pinned.Remove(file.Path!);
			}
			OnCollectionChanged(new GreetFilesChangedEventArgs(true));
			OnPropertyChanged(nameof(HasPinned));
		}

		public void RestorePinned(IEnumerable<string> paths)
		{
			// Replaces the saved set without touching current files; pins take effect at the next
			// Refresh, so call this first.
			m_pinned.Clear();
			foreach (string path in paths)
			{
				if (!string.IsNullOrEmpty(path))
				{
					m_pinned.Add(path);
				}
			}
		}

		public void Refresh(IEnumerable<GreetFile> files)
		{
			m_files = files.ToArray();
			ApplyPins();
			OnPropertyChanged(nameof(Count));
			Filter();
		}

		protected void ApplyPins()
		{
			if (m_pinned.Count == 0)
			{
				return;
			}
			foreach (GreetFile file in m_files)
			{
				// Only adds pins: a file already pinned is left as is, and no file is unpinned
				// here.
				if (!file.IsPinned && m_pinned.Contains(file.Path!))
				{
					(file as IPrivate)?.TogglePin(null);
				}
			}
		}

		protected void Filter()
		{
			string searchTerm = m_searchTerm.ToLower();
			// Filter also records each file's match positions, so every file must be visited;
			// AddRange performs that enumeration.
			IEnumerable<GreetFile> filtered = m_files.Where(f => f.Filter(searchTerm));
			m_filtered.Clear();
			m_filtered.AddRange(filtered);
			m_filtered.Sort(m_comparer);
			OnCollectionChanged(new GreetFilesChangedEventArgs(true));
		}

		protected static void ForEvery(IEnumerable<GreetFile> files, Action<GreetFile> action)
		{
			foreach (GreetFile file in files)
			{
				action.Invoke(file);
			}
		}

		public event NotifyCollectionChangedEventHandler? CollectionChanged;

		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			CollectionChanged?.Invoke(this, args);
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string? memberName = null)
		{
			if (string.IsNullOrEmpty(memberName))
			{
				return;
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
		}

		public IEnumerator<GreetFile> GetEnumerator()
		{
			return m_filtered.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public interface IPrivate
		{
			void TogglePreferred(bool? state);
			void TogglePin(bool? state);
		}
	}
}
