using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Doc
{
	/// <summary>
	/// Marks an important property and provides a default value and/or a list of named presets for the property.
	/// </summary>
	/// <remarks>
	/// Only simple values are supported by the attribute.<br/>
	///The following types are directly supported by the attribute: <see langword="bool"/>, <see langword="byte"/>,
	/// <see langword="int"/>, <see langword="long"/>, <see langword="double"/>, <see cref="System.Guid"/>
	/// and <see langword="string"/>. Values are also allowed to be null.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public class ImportantPropertyAttribute : Attribute
	{
		/// <summary>
		/// Accepts only null and the listed simple types and throws InvalidCastException for
		/// anything else, for example a float or a decimal.
		/// </summary>
		private void TestDynamicValidity(dynamic value)
		{
			if (value == null) return;
			if (value is bool) return;
			if (value is byte) return;
			if (value is int) return;
			if (value is long) return;
			if (value is double) return;
			if (value is Guid) return;
			if (value is string) return;

			throw new InvalidCastException("Attribute values must be of simple types");
		}

		/// <summary>
		/// The default, initial value on an important property. This value is allowed to be null.
		/// </summary>
		public object DefaultValue { get; set; }

		/// <summary>
		/// A list of named presets in the form of a mapping from a descriptive name to a value.
		/// The values must also be simple types.
		/// </summary>
		public SortedList<string, object> Presets { get; private set; }

		public ImportantPropertyAttribute()
		{
			Presets = new SortedList<string, object>();
		}

		public ImportantPropertyAttribute(object defaultValue) : this()
		{
			TestDynamicValidity(defaultValue);
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Names and values are paired by position, so the two sequences must be the same length
		/// and the names must be unique.
		/// </summary>
		public ImportantPropertyAttribute(object defaultValue, IEnumerable<string> presetNames, IEnumerable<object> presetValues) : this()
		{
			TestDynamicValidity(defaultValue);
			DefaultValue = defaultValue;

			if (presetNames == null) throw new ArgumentNullException(nameof(presetNames));
			if (presetValues == null) throw new ArgumentNullException(nameof(presetValues));

			// Test for validity before making any changes to the preset collection.
			foreach (var value in presetValues) TestDynamicValidity(value);

			// Both sequences are copied into lists before the counts are compared. If the counts
			// differ or a name repeats, the constructor throws, possibly after some presets were
			// already added.
			List<string> names = new List<string>(presetNames);
			List<object> values = new List<object>(presetValues);
			if (names.Count != values.Count) throw new InvalidOperationException("An equal number of preset names and values is required");

			for (int i = 0; i < names.Count; i++)
			{
				// A duplicate name throws rather than overwriting the earlier preset.
				if (Presets.ContainsKey(names[i])) throw new ArgumentException("All presets must have unique names");

				Presets.Add(names[i], values[i]);
			}
		}
	}
}
