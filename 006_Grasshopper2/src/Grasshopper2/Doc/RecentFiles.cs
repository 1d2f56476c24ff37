/*
 * Keeps a newest-first list of document paths, each with a timestamp and a modified flag, cached
 * in memory and mirrored to a text file in the settings folder. The shared list is only touched
 * under a lock on it, and it is reloaded from disk whenever it is found empty. AddFile and
 * PurgeFile change the list and then rewrite the file, and GetFilesByPeriod sorts the files that
 * still exist into labelled time buckets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.Doc
{
	public static class RecentFiles
	{
		/// <summary>
		/// Shared cache guarded by lock(_files) and kept sorted newest first; an empty list is read
		/// as not yet loaded.
		/// </summary>
		private static readonly List<File> _files = new List<File>();

		private static string SettingsFile => Folders.SettingsFolder + "Recent Files.txt";

		public enum State
		{
			Unchanged = 0,
			Modified = 1
		}

		public readonly struct File : IComparable<File>
		{
			internal File(string path, DateTime time, State state)
			{
				Path = path;
				Time = time;
				State = state;
			}

			public string Path { get; }
			public DateTime Time { get; }
			public State State { get; }

			public static bool TryParse(string text, out File file)
			{
				file = default;

				// The text is split into at most three parts, so commas inside the path stay part
				// of it; for example "5, m, a,b.gh" gives a time of 5 ticks, the Modified state
				// and the path "a,b.gh".
				var split = text.Split(new[] { ',' }, 3);
				if (split.Length != 3) return false;

				// A raw tick count is tried first, then any text that DateTime.TryParse accepts in
				// the current culture.
				if (!long.TryParse(split[0].Trim(), out var time))
				{
					if (DateTime.TryParse(split[0].Trim(), out var ddd))
						time = ddd.Ticks;
					else
						return false;
				}

				var type = State.Unchanged;
				if (split[1].ToUpperInvariant().Trim() == "M") type = State.Modified;

				file = new File(split[2].Trim(), new DateTime(time), type);
				return true;
			}

			public override string ToString()
			{
				string tag = "U";
				if (State == State.Modified) tag = "M";

				return $"{Time.Ticks}, {tag}, {Path}";
			}

			int IComparable<File>.CompareTo(File other)
			{
				// The operands are reversed so that sorting puts the newest time first.
				return other.Time.CompareTo(Time);
			}
		}

		private static void LoadCache()
		{
			string[] paths = null;
			try
			{
				// A missing or unreadable file is ignored and leaves the list empty.
				paths = System.IO.File.ReadAllLines(SettingsFile);
			}
			catch { }

			lock (_files)
			{
				_files.Clear();
				if (paths != null)
				{
					foreach (string path in paths)
					{
						if (File.TryParse(path, out var file)) _files.Add(file);
					}
				}

				_files.Sort();
			}
		}

		private static void SaveCache()
		{
			if (Settings.SandBox) return;

			string[] paths;
			lock (_files)
			{
				paths = _files.ToArray().Convert(f => f.ToString());
			}

			try { System.IO.File.WriteAllLines(SettingsFile, paths); }
			catch {  }
		}

		public static File[] GetFiles()
		{
			File[] files;
			lock (_files)
			{
				// The lock is reentrant, so loading while holding it is allowed; an empty settings
				// file makes this reload repeat on every call.
				if (_files.Count == 0) LoadCache();
				files = _files.ToArray();
			}

			Array.Sort(files);
			return files;
		}

		public static void AddFile(string file, State state)
		{
			var files = GetFiles();

			for (int i = 0; i < files.Length; i++)
			{
				// Paths compare case-insensitively, so a re-added file replaces its older entry
				// instead of duplicating it.
				if (string.Equals(files[i].Path, file, StringComparison.OrdinalIgnoreCase))
				{
					files = files.RemoveAt(i);
					break;
				}
			}

			files = files.Append(new File(file, DateTime.UtcNow, state));
			Array.Sort(files);

			lock (_files)
			{
				_files.Clear();
				_files.AddRange(files);
			}

			SaveCache();
		}

		public static bool PurgeFile(string file)
		{
			lock (_files)
			{
				if (_files.Count == 0) LoadCache();
				for (int i = 0; i < _files.Count; i++)
				{
					// Unlike AddFile, this match is ordinal and case-sensitive, and only the first
					// match is removed.
					if (string.Equals(_files[i].Path, file))
					{
						_files.RemoveAt(i);
						SaveCache();

						return true;
					}
				}
			}

			return false;
		}

		public static bool GetRelevantDate(string path, out DateTime date, out State state)
		{
			lock (_files)
			{
				if (_files.Count == 0) LoadCache();
				foreach (var item in _files)
				{
					// Because the list is sorted newest first, the first match is the latest entry
					// for that path.
					if (string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase))
					{
						date = item.Time;
						state = item.State;

						return true;
					}
				}
			}

			date = DateTime.MinValue;
			state = State.Unchanged;
			return false;
		}

		public static (List<File>, string)[] GetFilesByPeriod()
		{
			// Counts the days back from the given weekday to Monday; for example, Wednesday gives
			// 2.
			TimeSpan ToMonday(DayOfWeek day)
			{
				switch (day)
				{
					case DayOfWeek.Monday: return TimeSpan.FromDays(0);
					case DayOfWeek.Tuesday: return TimeSpan.FromDays(1);
					case DayOfWeek.Wednesday: return TimeSpan.FromDays(2);
					case DayOfWeek.Thursday: return TimeSpan.FromDays(3);
					case DayOfWeek.Friday: return TimeSpan.FromDays(4);
					case DayOfWeek.Saturday: return TimeSpan.FromDays(5);
					case DayOfWeek.Sunday: return TimeSpan.FromDays(6);
					default: return TimeSpan.FromDays(0);
				}
			}

			File[] files = GetFiles();
			if (files.IsNullOrEmpty()) return null;

			var now = DateTime.UtcNow;
			var toMidnight = new DateTime(now.Year, now.Month, now.Day);
			// Boundaries run from latest to earliest, and midnight is built from the UTC date
			// parts.
			var eras = new List<DateTime> { now - TimeSpan.FromHours(1), toMidnight, toMidnight - TimeSpan.FromDays(1), toMidnight - TimeSpan.FromDays(2),
				toMidnight - ToMonday(now.DayOfWeek), toMidnight - ToMonday(now.DayOfWeek) - TimeSpan.FromDays(7) };
			// Returns the first bucket whose boundary is not later than the time, so each file
			// lands in the most recent matching period.
			int FindEra(DateTime time)
			{
				for (int i = 0; i < eras.Count; i++)
					if (time >= eras[i]) return i;

				return eras.Count - 1;
			}
			var sets = new List<(List<File>, string)> { (new List<File>(), "Just now"), (new List<File>(), "Today"), (new List<File>(), "Yesterday"), (new List<File>(), "Day before last"),
				(new List<File>(), "This week"), (new List<File>(), "Last week") };

			int year = now.Year, month = now.Month;
			for (int i = 1; i <= 24; i++)
			{
				var s = new DateTime(year, month, 1);
				// Only month starts earlier than the last boundary are added, so months already
				// covered by the week buckets are skipped, going back up to 24 months.
				if (s < eras.Last())
				{
					eras.Add(s);
					sets.Add((new List<File>(), i == 1 ? "This month" : $"{s:MMMM} {s:yyyy}"));
				}

				month--;
				if (month < 1) { year--; month = 12; }
			}
			eras.Add(DateTime.MinValue);
			sets.Add((new List<File>(), "Time immemorial"));

			for (int i = 0; i < files.Length; i++)
			{
				// Entries whose file no longer exists on disk are left out of every bucket.
				if (System.IO.File.Exists(files[i].Path))
				{
					int era = FindEra(files[i].Time);
					sets[era].Item1.Add(files[i]);
				}
			}

			return sets.ToArray();
		}
	}
}
