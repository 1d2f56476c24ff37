/*
 * Keeps one settings tree in memory and mirrors it to disk. The constructor loads the file, or on
 * a missing or unreadable file starts from an empty "Settings" node. Typed Get overloads read
 * items and fall back to the given default. Set overloads change the tree and kick a delayed save,
 * which ends in TrySaveSettingsToFile. The lock guards only the load and save of _node; Get, Set,
 * Clear and Rename change the tree without taking it.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2
{
	/// <summary>
	/// Preferences held in one node tree and backed by a single file; Set calls
	/// schedule a save about one second later instead of writing at once.
	/// </summary>
	public sealed class SettingsFile
	{
		/// <summary>
		/// Replaced as a whole by loading and by Clear, so outside code holding the Node property
		/// may keep an old tree.
		/// </summary>
		private Node _node;

		private readonly object _lock = new object();
		private readonly DelayedMethod _saveMethod;

		public SettingsFile(string file)
		{
			if (string.IsNullOrWhiteSpace(file))
				throw new ArgumentNullException(nameof(file));

			File = file;

			TryLoadSettingsFromFile();

			// Created after the first load, so loading never schedules a save. When the timer
			// fires it calls TrySaveSettingsToFile, which stops the timer first.
			_saveMethod = new DelayedMethod(() => { TrySaveSettingsToFile(); }, TimeSpan.FromSeconds(1), int.MaxValue, false);
		}

		public const string Extension = ".ghs";

		public static SettingsFile InDefaultFolder(string name)
		{
			// The name is appended directly to the folder path. Example: "Canvas" becomes
			// Folders.SettingsFolder + "Canvas.ghs".
			return new SettingsFile(Folders.SettingsFolder + name + Extension);
		}

		/// <summary>
		/// Returns false both when the file is missing and when reading fails. In either case _node
		/// is reset to an empty Settings node, so the Get overloads have a tree to search.
		/// </summary>
		public bool TryLoadSettingsFromFile()
		{
			lock (_lock)
			{
				try
				{
					if (!System.IO.File.Exists(File))
					{
						_node = Node.Create("Settings");
						return false;
					}

					_node = (Node)IO.ReadNodeFromFile(File);
					return true;
				}
				catch (Exception e)
				{
					_node = Node.Create("Settings");

					Logger.Add(e, "SettingsFile.TryLoadSettingsFromFile()");
					return false;
				}
			}
		}

		/// <summary>
		/// Stopping the delayed method first means an explicit save cancels any pending one, so the
		/// file is not written twice. In sandbox mode nothing is written and the result is false.
		/// </summary>
		public bool TrySaveSettingsToFile()
		{
			_saveMethod.Stop();

			if (Settings.SandBox)
				return false;

			try
			{
				SaveSettingsToFile();
				return true;
			}
			catch (Exception e)
			{
				Logger.Add(e, "SettingsFile.SaveSettingsToFile()");
				return false;
			}
		}

		private void SaveSettingsToFile()
		{
			if (Settings.SandBox)
				return;

			lock (_lock)
			{
				// A null tree removes the file instead of writing an empty one.
				if (_node == null)
				{
					System.IO.File.Delete(File);
					return;
				}

				IO.WriteNodeToFile(_node, File);
			}
		}

		public string File { get; }

		public Node Node => _node;

		/// <summary>
		/// Returns the stored value only when its boxed raw data is exactly of type T. Example: an
		/// int 3 stored under "x" and read with Get("x", 0.0) yields 0.0, because a boxed int does
		/// not match double.
		/// </summary>
		private T G<T>(string name, T @default)
		{
			var item = _node.FindItem(name);

			if (item?.RawData is T value)
				return value;

			return @default;
		}

		public string Get(string name, string @default) => G(name, @default);

		public bool Get(string name, bool @default) => G(name, @default);

		public int Get(string name, int @default) => G(name, @default);

		public float Get(string name, float @default) => G(name, @default);

		public double Get(string name, double @default) => G(name, @default);

		public Guid Get(string name, Guid @default) => G(name, @default);

		public DateTime Get(string name, DateTime @default) => G(name, @default);

		public TimeSpan Get(string name, TimeSpan @default) => G(name, @default);

		/// <summary>
		/// Any failure while reading the float data, such as a short array, is swallowed and the
		/// default is returned.
		/// </summary>
		public Color Get(string name, Color @default)
		{
			try
			{
				var value = _node.FindItem(name);
				if (value == null)
					return @default;

				if (value.Type != DataType.Float32)
					return @default;

				// Composite values are stored as float arrays, so any other item type under the
				// name counts as absent.
				return _node.EtoColor(name);
			}
			catch { return @default; }
		}

		public SizeF Get(string name, SizeF @default)
		{
			try
			{
				var value = _node.FindItem(name);
				if (value == null)
					return @default;

				if (value.Type != DataType.Float32)
					return @default;

				return _node.EtoSizeF(name);
			}
			catch { return @default; }
		}

		public PointF Get(string name, PointF @default)
		{
			try
			{
				var value = _node.FindItem(name);
				if (value == null)
					return @default;

				if (value.Type != DataType.Float32)
					return @default;

				return _node.EtoPointF(name);
			}
			catch { return @default; }
		}

		public RectangleF Get(string name, RectangleF @default)
		{
			try
			{
				var value = _node.FindItem(name);
				if (value == null)
					return @default;

				if (value.Type != DataType.Float32)
					return @default;

				return _node.EtoRectangleF(name);
			}
			catch { return @default; }
		}

		/// <summary>
		/// IStorable values live in child nodes rather than items, which is why Set for them
		/// removes a node, not an item.
		/// </summary>
		public IStorable Get(string name, IStorable @default)
		{
			try { return _node.Storable(name) ?? @default; }
			catch { return @default; }
		}

		/// <summary>
		/// Skips the replace and the save when an item with the same name, type and equal raw data
		/// already exists. Calling Set("x", 5) twice therefore schedules only one save.
		/// </summary>
		private void S(Item value)
		{
			var item = _node.FindItem(value.Name);
			if (item != null && item.Type == value.Type && item.RawData.Equals(value.Value.RawData))
				return;

			_node.ReplaceItem(value);
			_saveMethod.Kick();
		}

		/// <summary>
		/// A null string is stored as empty, so a later Get returns "" rather than the default.
		/// </summary>
		public void Set(string name, string value) => S(new Item(name, value ?? string.Empty));

		public void Set(string name, bool value) => S(new Item(name, value));

		public void Set(string name, int value) => S(new Item(name, value));

		public void Set(string name, float value) => S(new Item(name, value));

		public void Set(string name, double value) => S(new Item(name, value));

		public void Set(string name, Guid value) => S(new Item(name, value));

		public void Set(string name, DateTime value) => S(new Item(name, value));

		public void Set(string name, TimeSpan value) => S(new Item(name, value));

		/// <summary>
		/// Composite values are always removed and rewritten with no equality check, so setting an
		/// unchanged colour still schedules a save.
		/// </summary>
		public void Set(string name, Color value)
		{
			_node.RemoveItem(name);
			_node.EtoColor(name, value);
			_saveMethod.Kick();
		}

		public void Set(string name, SizeF value)
		{
			_node.RemoveItem(name);
			_node.EtoSizeF(name, value);
			_saveMethod.Kick();
		}

		public void Set(string name, PointF value)
		{
			_node.RemoveItem(name);
			_node.EtoPointF(name, value);
			_saveMethod.Kick();
		}

		public void Set(string name, RectangleF value)
		{
			_node.RemoveItem(name);
			_node.EtoRectangleF(name, value);
			_saveMethod.Kick();
		}

		public void Set(string name, IStorable value)
		{
			_node.RemoveNode(name);
			_node.Storable(name, value);
			_saveMethod.Kick();
		}

		/// <summary>
		/// The file is not deleted; the next save writes an empty Settings node.
		/// </summary>
		public void Clear()
		{
			_node = Node.Create("Settings");
			_saveMethod.Kick();
		}

		/// <summary>
		/// Returns true when anything changed. An item already under newName is removed even if
		/// oldName does not exist. Example: with only "b" present, Rename("a", "b") deletes "b" and
		/// returns true. Only items are moved, not child nodes.
		/// </summary>
		public bool Rename(string oldName, string newName)
		{
			var changes = false;

			var item = _node.FindItem(oldName);

			var exist = _node.FindItem(newName);
			if (exist != null)
			{
				changes = true;
				_node.RemoveItem(newName);
			}

			if (item != null)
			{
				changes = true;
				_node.AddItem(newName, item);
				_node.RemoveItem(oldName);
			}

			if (changes)
				_saveMethod.Kick();

			return changes;
		}
	}
}
