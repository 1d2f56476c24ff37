/*
 * Builds recent-file entries from the history files that Grasshopper 1 and Grasshopper 2 write.
 * Each Enumerate method finds its file, parses it lazily and collects the result into a HashSet,
 * so a path listed twice yields one entry. A missing or unreadable history gives an empty list
 * rather than an exception.
 */
using Rhino;
using Rhino.PlugIns;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RhinoGreet.Models
{
	internal static class FileRecents
	{
		public static IEnumerable<GreetFile> EnumerateGrasshopper1()
		{
			// Grasshopper 1 keeps its mru as grasshopper_mru.xml in its settings folder.
			if (!TryGetGrasshopper1MruPath(out string? path) || path is null || !File.Exists(path))
			{
				return Array.Empty<GreetFile>();
			}
			try
			{
				// ToHashSet runs the lazy parser here, inside the try; returning the iterator
				// itself would let XML errors surface later, outside this catch.
				return ParseGrasshopper1Recents(path).ToHashSet();
			}
			catch
			{
				return Array.Empty<GreetFile>();
			}
		}

		public static IEnumerable<GreetFile> EnumerateGrasshopper2()
		{
			// Grasshopper 2 keeps its history as "<timestamp,user,path>" lines.
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper2", "Settings", "Recent Files.txt");
			if (!File.Exists(path))
			{
				return Array.Empty<GreetFile>();
			}
			try
			{
				return ParseGrasshopper2Recents(path).ToHashSet();
			}
			catch
			{
				return Array.Empty<GreetFile>();
			}
		}

		private static bool TryGetGrasshopper1MruPath(out string? path)
		{
			path = null;
			try
			{
				if (HostUtils.RunningOnOSX)
				{
					PlugIn? grasshopper = PlugIn.Find(Grasshoppers.Grasshopper1Guid);
					if (grasshopper is not null)
					{
						// Mac: the mru file sits in the parent of the plug-in settings directory.
						DirectoryInfo? parent = new DirectoryInfo(grasshopper.SettingsDirectory).Parent;
						if (parent is not null)
						{
							path = Path.Combine(parent.FullName, "grasshopper_mru.xml");
							return true;
						}
					}
					return false;
				}
				// Windows: %APPDATA%\Grasshopper\grasshopper_mru.xml
				path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "grasshopper_mru.xml");
				// Returns true without checking that the file exists; EnumerateGrasshopper1 makes
				// that check.
				return true;
			}
			catch
			{
				path = null;
				return false;
			}
		}

		private static IEnumerable<GreetFile> ParseGrasshopper1Recents(string file)
		{
			XDocument document = XDocument.Load(file);
			XElement? items = document.Descendants(XName.Get("items")).FirstOrDefault();
			if (items is null)
			{
				yield break;
			}
			Dictionary<int, string> paths = new Dictionary<int, string>();
			Dictionary<int, DateTime> dates = new Dictionary<int, DateTime>();
			foreach (XElement item in items.Elements(XName.Get("item")))
			{
				// Item names look like "0:Path" / "0:Date".
				string name = item.Attribute(XName.Get("name"))?.Value ?? string.Empty;
				int index = name.IndexOf(':');
				// Skips names with no colon or with an empty or non-numeric prefix, such as
				// ":Path" or "x:Path".
				if (index <= 0 || !int.TryParse(name.Substring(0, index), NumberStyles.Integer, CultureInfo.InvariantCulture, out int key))
				{
					continue;
				}
				string kind = name.Substring(index + 1);
				string value = item.Value;
				if (kind == "Path")
				{
					// A repeated index overwrites the earlier value; Path and Date items pair up
					// by index in either order.
					paths[key] = value;
				}
				else if (kind == "Date" && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ticks))
				{
					// Dates are read as raw DateTime ticks with no time-zone conversion, unlike
					// the Grasshopper 2 reader.
					dates[key] = new DateTime(ticks);
				}
			}
			foreach (KeyValuePair<int, string> entry in paths)
			{
				// A path without a matching Date item gets DateTime.MinValue.
				DateTime date = dates.TryGetValue(entry.Key, out DateTime stamp) ? stamp : DateTime.MinValue;
				yield return GreetFile.NewRecent(entry.Value, date);
			}
		}

		private static IEnumerable<GreetFile> ParseGrasshopper2Recents(string file)
		{
			foreach (string line in File.ReadAllLines(file))
			{
				string trimmed = line.Trim();
				if (trimmed.Length == 0)
				{
					continue;
				}
				int firstComma = trimmed.IndexOf(',');
				// This finds the second comma, not the last one: "123,u,/a,b.ghz" gives ticks
				// "123" and path "/a,b.ghz", so commas inside a path survive.
				int lastComma = trimmed.IndexOf(',', firstComma + 1);
				if (firstComma < 0 || lastComma < 0)
				{
					continue;
				}
				string ticks = trimmed.Substring(0, firstComma).Trim();
				string path = trimmed.Substring(lastComma + 1).Trim();
				if (string.IsNullOrEmpty(path))
				{
					continue;
				}
				// Mac recents can be logged without their leading '/'.
				if (!HostUtils.RunningOnWindows && !path.StartsWith("/"))
				{
					path = "/" + path;
				}
				DateTime date = DateTime.MinValue;
				if (long.TryParse(ticks, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
				{
					// ToLocalTime treats the unspecified-kind ticks as UTC; unparsable ticks leave
					// DateTime.MinValue.
					date = new DateTime(value).ToLocalTime();
				}
				yield return GreetFile.NewRecent(path, date);
			}
		}
	}
}
