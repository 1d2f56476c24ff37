/*
 * Maps a dotted settings path to a directory under the main settings folder. It hands out one
 * cached SettingsFile per name and reads or writes loose text and binary files there. Writes are
 * skipped in sandbox mode, and a folder that cannot be created is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

namespace Grasshopper2
{
	public sealed class SettingsFolder
	{
		private readonly Dictionary<string, SettingsFile> _files = new Dictionary<string, SettingsFile>();

		/// <summary>
		/// Dots become directory separators, and the result always ends with one. Example:
		/// "Plugins.Foo" becomes SettingsFolder + "Plugins/Foo/" on a slash-separated system. If
		/// creating the directory fails, Folder is still set.
		/// </summary>
		public SettingsFolder(string folder)
		{
			if (string.IsNullOrWhiteSpace(folder))
				throw new ArgumentNullException(nameof(folder));

			var separator = Path.DirectorySeparatorChar.ToString();

			folder = folder.Replace(".", separator);
			folder = Folders.SettingsFolder + folder;

			if (!folder.EndsWith(separator))
				folder += separator;

			try
			{
				if (!Directory.Exists(folder))
					Directory.CreateDirectory(folder);
			}
			catch (Exception e)
			{
				Logger.Add(e, $"new SettingsFolder(\"{folder}\")");
			}

			Folder = folder;
		}

		public string Folder { get; }

		/// <summary>
		/// Unions files on disk with files of SettingsFile instances already handed out, which may
		/// not be saved yet. The HashSet removes names found in both places.
		/// </summary>
		public IEnumerable<string> FileNames(string pattern = "*")
		{
			var names = new HashSet<string>();

			if (Directory.Exists(Folder))
				foreach (var file in Directory.GetFiles(Folder, pattern, SearchOption.TopDirectoryOnly))
					names.Add(Path.GetFileName(file));

			foreach (var settings in _files.Values)
			{
				var name = Path.GetFileName(settings.File);
				if (name.WildcardMatch(pattern))
					names.Add(name);
			}

			return names;
		}

		/// <summary>
		/// Caching by name means repeated calls share one instance, with its tree and pending save.
		/// Two separate instances writing the same file would overwrite each other.
		/// </summary>
		public SettingsFile GetSettings(string name)
		{
			lock (_files)
			{
				if (_files.TryGetValue(name, out var settings))
					return settings;

				var file = Folder + name + SettingsFile.Extension;
				settings = new SettingsFile(file);
				_files.Add(name, settings);

				return settings;
			}
		}

		/// <summary>
		/// A name without a dot gets ".txt". Example: "notes" reads "notes.txt", but "v1.2" is used
		/// as is. A missing file gives null.
		/// </summary>
		public string GetText(string name)
		{
			if (!name.Contains("."))
				name += ".txt";

			var file = Folder + name;
			if (!File.Exists(file))
				return null;

			return File.ReadAllText(file);
		}

		/// <summary>
		/// The old file is deleted first, so a null text just removes it.
		/// </summary>
		public void SetText(string name, string text)
		{
			if (Settings.SandBox)
				return;

			if (!name.Contains("."))
				name += ".txt";

			var file = Folder + name;
			if (File.Exists(file)) File.Delete(file);
			if (text != null) File.WriteAllText(file, text);
		}

		/// <summary>
		/// Same naming rule as GetText, with ".dat" as the default extension.
		/// </summary>
		public byte[] GetBytes(string name)
		{
			if (!name.Contains("."))
				name += ".dat";

			var file = Folder + name;
			if (!File.Exists(file))
				return null;

			return File.ReadAllBytes(file);
		}

		public void SetBytes(string name, byte[] bytes)
		{
			if (Settings.SandBox)
				return;

			if (!name.Contains("."))
				name += ".dat";

			var file = Folder + name;
			if (File.Exists(file)) File.Delete(file);
			if (bytes != null) File.WriteAllBytes(file, bytes);
		}
	}
}
