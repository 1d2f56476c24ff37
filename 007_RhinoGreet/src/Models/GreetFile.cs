/*
 * Represents one listed file: a Rhino or Grasshopper file, or a built-in preset whose path starts
 * with "default/". The constructors fix the kind, names, date and display strings. The FileInfo
 * readers later fill the preview, description and settings through the Set methods, and GreetFiles
 * changes preferred and pin state through IPrivate. Filter records search hits for highlighting,
 * and equality compares full paths ignoring case.
 */
using Eto.Drawing;
using Rhino.FileIO;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Rhino;
using Rhino.Runtime;

namespace RhinoGreet.Models
{
	internal class GreetFile : GreetFiles.IPrivate, IEquatable<GreetFile>
	{
		protected readonly string m_filtername;
		protected readonly string m_filterpath;
		protected readonly bool m_searchPath;
		protected Rectangle m_previewBox = Rectangle.Empty;
		protected Rectangle m_cardBox = Rectangle.Empty;
		protected Rectangle m_pinBox = Rectangle.Empty;

		public static GreetFileKind GetKind(string path)
		{
			// The path is lowered first, so "Part.3DM" yields ".3dm" and R3dm; unlisted extensions
			// give Unknown.
			switch (System.IO.Path.GetExtension(path.ToLower()))
			{
				case ".3dm":
					return GreetFileKind.R3dm;
				case ".rws":
					return GreetFileKind.RRws;
				case ".gh":
					return GreetFileKind.GH;
				case ".ghx":
					return GreetFileKind.GHX;
				case ".ghz":
					return GreetFileKind.GHZ;
			}
			return GreetFileKind.Unknown;
		}

		public static GreetFile LargeObjects(string name)
		{
			// HasSettings is set, so LoadAsync skips reading settings; the two presets differ only
			// in tolerance, 0.01 against 0.001.
			return new GreetFile(GreetFileKind.R3dm, name, "default/largeObjects")
			{
				IsPinned = true,
				HasSettings = true,
				Tolerance = 0.01,
				Units = UnitSystem.Millimeters,
				DistanceDisplay = DistanceDisplayMode.Decimal,
			};
		}

		public static GreetFile SmallObjects(string name)
		{
			return new GreetFile(GreetFileKind.R3dm, name, "default/smallObjects")
			{
				IsPinned = true,
				HasSettings = true,
				Tolerance = 0.001,
				Units = UnitSystem.Millimeters,
				DistanceDisplay = DistanceDisplayMode.Decimal,
			};
		}

		/// <summary>
		/// Templates show the name without its extension and are matched by name only; recents keep
		/// the extension and also match their displayed path.
		/// </summary>
		public static GreetFile NewTemplate(string path, DateTime date)
		{
			return new GreetFile(path, date, false, false);
		}

		public static GreetFile NewRecent(string path, DateTime date)
		{
			return new GreetFile(path, date, true, true);
		}

		public static bool AreSamePath(string first, string second)
		{
			if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
			{
				return false;
			}
			// Both sides are made absolute, so relative paths resolve against the current
			// directory; "C:\a\..\b.gh" equals "c:\B.GH".
			return string.Equals(System.IO.Path.GetFullPath(first), System.IO.Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsDynamic(GreetFile file)
		{
			return file.Path!.StartsWith("default/");
		}

		// raw ctor values
		public GreetFileKind Kind { get; }
		public string FileName { get; }
		public string FolderName { get; }
		public string Path { get; }
		public DateTime Date { get; }

		// mutable metadata
		public Image? Preview { get; protected set; }
		public string? Description { get; protected set; }
		public int Order { get; protected set; } = int.MaxValue;
		public bool IsPreferred { get; protected set; }
		public bool IsCustom { get; protected set; }
		public bool IsPinned { get; protected set; }
		public bool HasSettings { get; protected set; }
		public double Tolerance { get; protected set; }
		public UnitSystem Units { get; protected set; }
		public DistanceDisplayMode DistanceDisplay { get; protected set; }

		// cached formatted strings
		public string DisplayPath { get; } = string.Empty;
		public string DisplayDate { get; } = string.Empty;
		public string DisplayTime { get; } = string.Empty;
		public string DisplayDescription { get; protected set; } = string.Empty;
		public string DisplaySettings { get; protected set; } = string.Empty;

		// positions of the first search hits
		public Match[] NameMatches { get; protected set; } = Array.Empty<Match>();
		public Match[] PathMatches { get; protected set; } = Array.Empty<Match>();

		// ctor for dynamic file
		protected GreetFile(GreetFileKind kind, string name, string path)
		{
			Kind = kind;
			Path = path;
			// For "default/largeObjects" this gives "default"; Date keeps its default value and
			// the display strings stay empty.
			FolderName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path)) ?? string.Empty;
			FileName = name;
			m_searchPath = false;
			m_filtername = FileName.ToLower();
			m_filterpath = string.Empty;
		}

		// ctor for system file
		protected GreetFile(string path, DateTime date, bool keepExt, bool searchPath)
		{
			// metadata
			Kind = GetKind(path);
			Date = date;
			DisplayDate = Date.ToShortDateString();
			// "h:mm tt" gives 12-hour time, so 14:05 shows as "2:05 PM" in an English culture.
			DisplayTime = Date.ToString("h:mm tt");

			// path
			Path = path ?? string.Empty;
			FolderName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path)) ?? string.Empty;
			FileName = keepExt ? System.IO.Path.GetFileName(Path) : System.IO.Path.GetFileNameWithoutExtension(Path);
			DisplayPath = SimplifyPath(Path);

			// filters
			m_searchPath = searchPath;
			m_filtername = FileName.ToLower();
			// Search runs on lowered copies of the name and display path, so Match positions index
			// into those strings.
			m_filterpath = DisplayPath.ToLower();
		}

		public bool IsRhinoFile()
		{
			// Kind is tested as a bit flag, so this is true for any kind that shares a bit with
			// GreetFileKind.Rhino.
			return (Kind & GreetFileKind.Rhino) != 0;
		}

		public void MarkPreferred(bool state = true)
		{
			IsPreferred = state;
		}

		public void MarkCustom(bool state = true)
		{
			IsCustom = state;
		}

		/// <summary>
		/// A null state flips the flag, and a value sets it outright; TogglePin below works the
		/// same way.
		/// </summary>
		void GreetFiles.IPrivate.TogglePreferred(bool? state)
		{
			IsPreferred = state ?? !IsPreferred;
		}

		void GreetFiles.IPrivate.TogglePin(bool? state)
		{
			IsPinned = state ?? !IsPinned;
		}

		public void SetOrder(int order)
		{
			Order = order;
		}

		public void SetPreview(Image? preview)
		{
			Preview = preview;
		}

		public void SetDescription(string? description)
		{
			string text = description ?? string.Empty;
			// Only the first line is shown: "Title\r\nBody" splits on \n to "Title\r", and the \r
			// becomes a space.
			DisplayDescription = text.Split('\n')[0].Replace("\r", " ");
			// Storing the raw argument keeps null distinct from empty; LoadAsync reads again while
			// Description is null.
			Description = description;
		}

		public void SetSettings(FileInfo.ModelSettings settings, GreetFileFormatter? formatter)
		{
			Tolerance = settings.Tolerance;
			Units = settings.Units;
			DistanceDisplay = settings.Display;
			HasSettings = true;
			// Without a formatter the settings are stored but DisplaySettings stays empty.
			DisplaySettings = formatter?.GetDisplaySettings(settings) ?? string.Empty;
		}

		public bool IsSamePath(string? path)
		{
			return AreSamePath(Path, path!);
		}

		public bool Filter(string term)
		{
			// one scan per field - matching and positions are the same pass
			bool show = string.IsNullOrEmpty(term);
			NameMatches = GetMatches(m_filtername, term).ToArray();
			show |= NameMatches.Length != 0;
			// PathMatches is left untouched for files whose path isn't searched.
			if (m_searchPath)
			{
				PathMatches = m_searchPath ? GetMatches(m_filterpath, term).ToArray() : Array.Empty<Match>();
				show |= PathMatches.Length != 0;
			}
			return show;
		}

		public bool Equals(GreetFile? other)
		{
			if (other is null)
			{
				return false;
			}
			return IsSamePath(other.Path);
		}

		public override bool Equals(object? obj)
		{
			return Equals(obj as GreetFile);
		}

		public override int GetHashCode()
		{
			return FileName.GetHashCode();
		}

		public readonly struct Match
		{
			public readonly int Start;
			public readonly int Length;
			public Match(int start, int length)
			{
				Start = start;
				Length = length;
			}
		}

		/// <summary>
		/// On Windows the full path is returned. Elsewhere only the folder is kept, and a leading
		/// user-profile folder becomes "~": "/Users/u/Docs/a.3dm" with profile "/Users/u" gives
		/// "~/Docs".
		/// </summary>
		protected static string SimplifyPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return string.Empty;
			}
			string result = System.IO.Path.GetDirectoryName(path) ?? string.Empty;
			if (HostUtils.RunningOnWindows)
			{
				// developers are smart, let 'em figure it out
				return path;
			}
			// mac can show long paths, use ~ to shorten
			string usersDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
			if (!string.IsNullOrEmpty(usersDir) && result.StartsWith(usersDir, StringComparison.OrdinalIgnoreCase))
			{
				string remain = result.Substring(usersDir.Length);
				result = "~" + remain;
			}
			return result;
		}


		protected static IEnumerable<Match> GetMatches(string source, string term)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(term))
			{
				yield break;
			}
			int start = 0;
			// Matches don't overlap. In "aaaa", the term "aa" yields hits at 0 and 2, because the
			// search resumes after each hit.
			while (start <= source.Length - term.Length)
			{
				int index = source.IndexOf(term, start, StringComparison.OrdinalIgnoreCase);
				if (index < 0)
				{
					break;
				}
				yield return new Match(index, term.Length);
				start = index + term.Length;
			}
		}
	}
}
