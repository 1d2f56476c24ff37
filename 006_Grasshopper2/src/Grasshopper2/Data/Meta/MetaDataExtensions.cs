/*
 * Extension methods that move metadata between MetaData and other stores, and that answer queries
 * against it. Embed writes metadata into a Rhino ArchivableDictionary as "GH2:"-prefixed entries,
 * and Extract with its private parsers reads those entries back. ToMetaData sniffs Rhino user
 * strings into typed values. Resolve and PerformCompare look up values by name pattern through
 * MetaData.ValuesByPattern, try the requested type first and in some overloads fall back to
 * numeric conversions; the typed PerformCompare overloads then pass to private Op overloads that
 * map an Operator to a MetaDataComparison. The remaining members strip or replace reference ids,
 * user text and transient entries, returning the same instance when nothing changes, and map
 * MetaType or Notation values to lazily loaded icons and hint messages.
 */
using System.Collections.Specialized;
using System.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI.Icon;
using Rhino.Collections;
using Color = Eto.Drawing.Color;
using Notation = Grasshopper2.Parsing.Notation;
using Plane = Rhino.Geometry.Plane;
using System.Globalization;

namespace Grasshopper2.Data.Meta;

public static class MetaDataExtensions
{
	/// <summary>
	/// Pairs each item with the metadata at the same position. As with LINQ Zip, pairing stops at
	/// the end of the shorter sequence, so extra items or extra metadata are dropped without
	/// notice; Pear&lt;T&gt;.Create builds each pair.
	/// </summary>
	public static IEnumerable<Pear<T>> Zip<T>(this (IEnumerable<T> contents, IEnumerable<MetaData> meta) contents) => 
		contents.contents.Zip(contents.meta, Pear<T>.Create);
	/// <summary>
	/// Same pairing as the tuple overload, written as a two-argument extension on the item
	/// sequence.
	/// </summary>
	public static IEnumerable<Pear<T>> Zip<T>(this IEnumerable<T> items, IEnumerable<MetaData> metaData) => items.Zip(metaData, Pear<T>.Create);

	
	#region meta vs interface
	
	/// <summary>
	/// Treats a null reference and a MetaData with zero entries alike, so callers can test both
	/// with one call; several methods below use it as their early exit.
	/// </summary>
	public static bool IsNullOrEmpty(this MetaData? meta)
	{
		if (meta is null)
			return true;

		return meta.Count == 0;
	}
	
	#endregion meta vs interface
	
	/// <summary>
	/// Null-tolerant front for MetaData.Get. A null meta yields false with the default of T;
	/// otherwise the result of Get decides whether a value was found and could be read as T.
	/// </summary>
	public static bool TryGet<T>(this MetaData? meta, MetaName name, out T? value)
	{
		if (meta is null)
		{
			value = default(T);
			return false;
		}
		
		return meta.Get(name, out value);
	}
	
	/// <summary>
	/// As above, but passes both the primary name and an alternate to Get, which decides how the
	/// two are consulted.
	/// </summary>
	public static bool TryGet<T>(this MetaData? meta, MetaName name, MetaName alternate, out T? value)
	{
		if (meta is null)
		{
			value = default(T);
			return false;
		}
		
		return meta.Get(name, alternate, out value );
	}
	
	/// <summary>
	/// Scans names in the order Names() returns them and stops at the first whose Match against
	/// namePattern succeeds, so when several names match only the first one's value is returned.
	/// Null or empty metadata, or no match, yields MetaValue.Null and false.
	/// </summary>
	public static bool TryGetMatch(this MetaData? data, string namePattern, out MetaValue value)
	{
		if (IsNullOrEmpty(data))
		{
			value = MetaValue.Null;
			return false;
		}

		foreach (var s in data.Names())
		{
			if (s.Match(namePattern))
			{
				value = data[s];
				return true;
			}
		}

		value = MetaValue.Null;
		return false;
	}
	
	/// <summary>
	/// True as soon as one element is non-null and has at least one entry. Null elements are
	/// skipped rather than causing a failure, and an empty sequence yields false.
	/// </summary>
	public static bool AnyMetaData(this IEnumerable<MetaData> items) => items.Any(static a => a is not null && a.Count > 0);
	/// <summary>
	/// Same rule as the enumerable overload, checked with an indexed loop over the array.
	/// </summary>
	public static bool AnyMetaData(this MetaData[] items)
	{
		for (var q = 0; q < items.Length; q++)
		{
			var a = items[q];
			if (a is not null && a.Count > 0)
				return true;
		}

		return false;
	}
	
	#region rhino

	/// <summary>
	/// Writes each metadata entry into the Rhino user dictionary under "GH2:" plus its name, and
	/// returns how many entries were written. Types the dictionary stores natively are set
	/// directly. Angle, date and time span values are wrapped in text forms that Extract
	/// recognises, None becomes the "__null__" marker, and any type not in the switch is skipped
	/// and not counted.
	/// </summary>
	public static int Embed(this MetaData data, ArchivableDictionary userDictionary)
	{
		if (IsNullOrEmpty(data))
			return 0;

		var count = 0;
		foreach (var name in data.Names())
		{
			var v = data[name];
			// The "GH2:" prefix is what Extract filters on, so entries written without it would
			// not be read back.
			var keyString = $"GH2:{name}";

			switch (v.Type)
			{
				case MetaType.None:
					userDictionary.Set(keyString, "__null__");
					break;
				case MetaType.Boolean:
					userDictionary.Set(keyString, (bool)v.InternalData!);
					break;
				case MetaType.Integer:
					userDictionary.Set(keyString, (int)v.InternalData!);
					break;
				case MetaType.Number:
					userDictionary.Set(keyString, (double)v.InternalData!);
					break;
				case MetaType.Interval:
					userDictionary.Set(keyString, (Interval)v.InternalData!);
					break;
				case MetaType.Angle:
					// Degrees are written with the round-trip "R" format and the invariant
					// culture. For example, 90 degrees becomes "angle=(90)" and parses back
					// exactly whatever the machine's locale.
					userDictionary.Set(keyString, $"angle=({((Angle)v.InternalData!).Degrees.ToString("R", CultureInfo.InvariantCulture)})");
					break;
				case MetaType.DateTime:
					// Only the raw ticks are stored inside the marker text; the Kind of the
					// DateTime is not part of the string, and Extract rebuilds the value with new
					// DateTime(ticks).
					userDictionary.Set(keyString, $"datetime=({((DateTime)v.InternalData!).Ticks})");
					break;
				case MetaType.TimeSpan:
					userDictionary.Set(keyString, $"timespan=({((TimeSpan)v.InternalData!).Ticks})");
					break;
				case MetaType.Function:
					// Functions are kept as their notation text; on extraction this text comes
					// back through the plain string path of TryExtractMetaValue.
					userDictionary.Set(keyString, ((Function)v.InternalData!).Notation);
					break;
				case MetaType.Guid:
					userDictionary.Set(keyString, (Guid)v.InternalData!);
					break;
				case MetaType.Point:
					userDictionary.Set(keyString, (Point3d)v.InternalData!);
					break;
				case MetaType.Vector:
					userDictionary.Set(keyString, (Vector3d)v.InternalData!);
					break;
				case MetaType.Plane:
					userDictionary.Set(keyString, (Plane)v.InternalData!);
					break;
				case MetaType.Transform:
					userDictionary.Set(keyString, (Transform)v.InternalData!);
					break;
				case MetaType.Colour:
					// The dictionary takes a System.Drawing colour, so the value goes from Colour
					// to Eto to GDI; Extract reverses this through ToArgb.
					userDictionary.Set(keyString, ((Colour)v.InternalData!).ToEto().ToGdi());
					break;
				case MetaType.Gradient:
					userDictionary.Set(keyString, ((Gradient)v.InternalData!).ToString());
					break;
				case MetaType.Text:
					userDictionary.Set(keyString, (string)v.InternalData!);
					break;
				case MetaType.ByteArray:
					// The cast to IEnumerable<byte> selects the Set overload for byte sequences.
					userDictionary.Set(keyString, (IEnumerable<byte>)(byte[])v.InternalData!);
					break;
				default:
					// continue skips the count++ below, so unsupported types do not add to the
					// returned count.
					continue;
			}

			count++;
		}

		return count;
	}
	
	/// <summary>
	/// Reads back entries written by Embed. Only keys that start with "GH2:" and whose remainder
	/// parses as a MetaName are considered, and entries whose value cannot become a MetaValue are
	/// skipped without notice. A null or empty dictionary, or one with no usable entries, returns
	/// MetaData.Empty rather than null.
	/// </summary>
	public static MetaData Extract(this ArchivableDictionary userDictionary)
	{
		if (userDictionary is null || userDictionary.Count == 0)
			return MetaData.Empty;

		// The list is created only when the first usable entry is found, so dictionaries without
		// GH2 entries allocate nothing.
		List<(MetaName name, MetaValue value)>? values = null;
		foreach (var keyString in userDictionary.Keys)
		{
			if (string.IsNullOrEmpty(keyString) || !keyString.StartsWith("GH2:", StringComparison.Ordinal))
				continue;

			// Substring(4) strips exactly the four characters of "GH2:" checked just above; for
			// example, "GH2:Layer" parses the name "Layer".
			var parse = MetaName.TryParse(keyString.Substring(4));
			if (!parse.Success)
				continue;
			
			if (!userDictionary.TryGetValue(keyString, out var raw))
				continue;

			if (!TryExtractMetaValue(raw, out var value))
				continue;

			values ??= new List<(MetaName name, MetaValue value)>();
			values.Add((parse.Value!, value));
		}

		return values is null ? MetaData.Empty : new MetaData(values.ToArray());
	}
	
	/// <summary>
	/// Turns one raw dictionary value into a MetaValue. Null and the "__null__" marker both give
	/// MetaValue.Null and return true. Strings are tested for the angle, datetime and timespan
	/// markers written by Embed before being taken as text. System.Drawing colours are converted to
	/// Colour, and anything else goes straight to MetaValue.TryCreate, whose success decides the
	/// result.
	/// </summary>
	private static bool TryExtractMetaValue(object? raw, out MetaValue value)
	{
		if (raw is null)
		{
			value = MetaValue.Null;
			return true;
		}
		
		if (raw is string text)
		{
			if (string.Equals(text, "__null__", StringComparison.Ordinal))
			{
				value = MetaValue.Null;
				return true;
			}
			
			// A marker only counts if its inner text also parses. "angle=(abc)" fails the double
			// parse and falls through to the later checks and finally to plain text.
			if (TryParseAffixedValue(text, "angle=(", out var angleText) &&
			    double.TryParse(angleText, NumberStyles.Float, CultureInfo.InvariantCulture, out var angleDegrees))
				return MetaValue.TryCreate((object)Angle.FromDegrees(angleDegrees), out value, out _);

			if (TryParseAffixedValue(text, "datetime=(", out var dateText) &&
			    long.TryParse(dateText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var dateTicks))
				return MetaValue.TryCreate((object)new DateTime(dateTicks), out value, out _);

			if (TryParseAffixedValue(text, "timespan=(", out var timeText) &&
			    long.TryParse(timeText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var timeTicks))
				return MetaValue.TryCreate((object)new TimeSpan(timeTicks), out value, out _);
			
			// Text with no recognised marker, including function notations and gradient strings
			// written by Embed, goes to TryCreate as a string.
			return MetaValue.TryCreate(text, out value, out _);
		}

		// Colours come out of the dictionary as System.Drawing.Color; packing them to an ARGB
		// integer and rebuilding an Eto colour lets Colour.FromEto build the value.
		if (raw is System.Drawing.Color sdColour)
			return MetaValue.TryCreate(Colour.FromEto(Color.FromArgb(sdColour.ToArgb())), out value, out _);

		return MetaValue.TryCreate(raw, out value, out _);
	}
	
	/// <summary>
	/// Strips a known prefix and, if present, one trailing ")". For "datetime=(123)" with the
	/// prefix "datetime=(" the inner text is "123". The closing bracket is optional, so
	/// "datetime=(123" gives the same result; an empty remainder, as in "angle=()", returns false.
	/// </summary>
	private static bool TryParseAffixedValue(string text, string prefix, out string inner)
	{
		// inner must be assigned on every path; its value only matters when the method returns
		// true.
		inner = null!;
		if (!text.StartsWith(prefix, StringComparison.Ordinal))
			return false;
		
		inner = text.Substring(prefix.Length);
		if (inner.EndsWith(")", StringComparison.Ordinal))
			inner = inner.Substring(0, inner.Length - 1);
		
		return inner.Length > 0;
	}
	
	/// <summary>
	/// Converts Rhino user strings into metadata by sniffing each key's first value as one of the
	/// listed notations. Returns null, not an empty MetaData, when the collection is null or empty.
	/// Problems are reported through the optional messages list: an invalid name adds an error and
	/// skips the key, and several values under one key add a warning, with only the first value
	/// used. Keys that are null or whitespace are skipped without a message.
	/// </summary>
	public static MetaData? ToMetaData(this NameValueCollection? userStrings, List<Message>? messages = null)
	{
		if (userStrings is null)
			return null;

		if (userStrings.Count == 0)
			return null;
		
		var metaTuples = new List<(MetaName name, MetaValue value)>(userStrings.Count);
		for (var index = 0; index < userStrings.Count; index++)
		{
			var name = userStrings.GetKey(index);
			if (string.IsNullOrWhiteSpace(name))
				continue;
			
			var metaName = MetaName.TryParse(name);
			if (!metaName.Success)
			{
				messages?.Add(Message.Error("Invalid Name", metaName.Error));
				continue;
			}

			// Every name produced here is marked transient, so filters such as
			// WithoutTransientMetaData can remove these entries later.
			var metaValue = metaName.Value!.MakeTransient();

			var strings = userStrings.GetValues(index);
			// A key with no values is still kept, holding MetaValue.Null, so the name itself
			// survives the conversion.
			if (strings.IsNullOrEmpty())
			{
				metaTuples.Add((metaValue, MetaValue.Null));
				continue;
			}

			if (strings.Length > 1)
			{
				messages?.Add(Message.Warning("Multiple Values", "Metadata does not support multiple values stored under a single key."));
			}

			// Fragments the first string and lets Interpret.Sniff choose among the listed
			// notations. notation reports which one was recognised and drives the colour special
			// case below.
			var result = Interpret.Sniff(Fragments.Create(strings[0], Fragmentation.Default), Notation.Null | Notation.Text | Notation.Boolean |
				Notation.Integer | Notation.Decimal | Notation.Angle | Notation.Complex | Notation.TimeSpan | Notation.DateTime | 
				Notation.Guid | Notation.Point | Notation.Vector | Notation.Plane | Notation.Interval | Notation.Colour | Notation.Gradient | Notation.Constructor, 
				out var notation);

			// A non-negative integer under a key whose name contains "colour" or "color", in any
			// case, is reinterpreted as a packed ARGB colour. For example, key "LineColour" with
			// value "255" becomes a Colour built from Color.FromArgb(255) instead of the integer
			// 255; negative integers and other key names keep the number.
			if (notation == Notation.Integer &&
			    result.Value is int asInt32 && asInt32 >= 0)
			{
				var tryAsColour = name.ToLowerInvariant();
				if (tryAsColour.Contains("colour", StringComparison.OrdinalIgnoreCase) ||
				    tryAsColour.Contains("color", StringComparison.OrdinalIgnoreCase))
					result = result.WithValue(Colour.FromEto(Color.FromArgb(asInt32)));
			}
			
			// If the sniffed value cannot become a MetaValue, the original first string is stored
			// instead, so the entry is not lost.
			if (!MetaValue.TryCreate(result.Value, out var value, out _))
			{
				metaTuples.Add((metaValue, strings[0]));
			}
			else
			{
				metaTuples.Add((metaValue, value));
			}
		}

		return new MetaData(metaTuples.ToArray());
	}

	/// <summary>
	/// Convenience overload that discards the anchor point.
	/// </summary>
	public static bool HasVectorAnchor(this MetaData? data) => HasVectorAnchor(data, out _);
	/// <summary>
	/// Looks up the display anchor as a Point3d. A null meta gives Point3d.Unset and false;
	/// otherwise Get decides both the point and the result.
	/// </summary>
	public static bool HasVectorAnchor(this MetaData? data, out Point3d anchor)
	{
		if (data is null)
		{
			anchor = Point3d.Unset;
			return false;
		}
		
		return data.Get(StandardNames.Display.Anchor, out anchor);
	}
	
	/// <summary>
	/// Convenience overload that discards the id.
	/// </summary>
	public static bool HasReferenceId(this MetaData? data) => HasReferenceId(data, out _);
	/// <summary>
	/// Looks up the Rhino id entry as a Guid. A null meta gives Guid.Empty and false.
	/// </summary>
	public static bool HasReferenceId(this MetaData? data, out Guid id)
	{
		if (data is null)
		{
			id = Guid.Empty;
			return false;
		}

		return data.Get(StandardNames.Rhino.Id, out id);
	}

	/// <summary>
	/// Returns true only when the user text entry exists and is not null, empty or whitespace.
	/// userText receives whatever Get produced, even when the method returns false.
	/// </summary>
	internal static bool HasUserText(this MetaData? data, out string? userText)
	{
		if (data is null)
		{
			userText = null;
			return false;
		}

		// The result of Get is not used; the whitespace test on the next line alone decides the
		// outcome.
		data.Get(StandardNames.Record.UserText, out userText);
		return !string.IsNullOrWhiteSpace(userText);
	}

	/// <summary>
	/// Removes the user text entry if it is present and otherwise returns the same instance. Null
	/// or empty input is passed through unchanged, including null.
	/// </summary>
	internal static MetaData WithoutUserText(this MetaData? data)
	{
		if (IsNullOrEmpty(data))
			return data!;
		
		if (data.ContainsName(StandardNames.Record.UserText))
			return data.Remove(StandardNames.Record.UserText);

		return data;
	}

	/// <summary>
	/// Removes the given names from every element and returns the original array when nothing
	/// changed. The array is duplicated only at the first element that Remove actually changes,
	/// detected by reference, so unchanged input costs no allocation and the caller's array is not
	/// written to. Null elements are left as they are, and an empty names list returns the array
	/// directly.
	/// </summary>
	public static MetaData[] Remove(this MetaData[] array, params MetaName[] names)
	{
		if (names.IsNullOrEmpty())
			return array;

		MetaData[]? clone = null;

		for (var i = 0; i < array.Length; i++)
		{
			var a = array[i];
			if (a is null)
				continue;

			var b = a.Remove(names);
			if (ReferenceEquals(b, a))
				continue;
			
			// After the first change, later changed elements are written into the same clone;
			// unchanged elements keep their original references from the duplicate.
			clone = clone ?? array.Duplicate();
			clone[i] = b;
		}

		if (clone is null)
			return array;

		// the clone array is only counted if it does not contain ONLY new nulls
		return clone.All(m => m is null) ? null! : clone;
	}

	/// <summary>
	/// Ensures the metadata carries exactly the given id under the Rhino id name. Null input starts
	/// from MetaData.Empty, and an existing equal id returns the same instance. A different id is
	/// removed and then re-added, so the new value replaces it.
	/// </summary>
	public static MetaData WithReferenceId(this MetaData? data, Guid id)
	{
		if (data is null)
			return MetaData.Empty.Add(StandardNames.Rhino.Id, id);
		
		if (data.HasReferenceId(out var prev))
		{
			if (prev == id)
				return data;

			return data.Remove(StandardNames.Rhino.Id).Add(StandardNames.Rhino.Id, id);
		}

		return data.Add(StandardNames.Rhino.Id, id);
	}

	/// <summary>
	/// Drops the Rhino id entry or, when retainUnderAlternate is set, renames it to the id-origin
	/// name so the value is kept under another key. Metadata without an id, and null or empty
	/// input, are returned unchanged.
	/// </summary>
	public static MetaData WithoutReferenceId(this MetaData? data, bool retainUnderAlternate)
	{
		if (IsNullOrEmpty(data))
			return data!;
		
		if (data.HasReferenceId())
		{
			if (retainUnderAlternate)
				return data.Rename(StandardNames.Rhino.Id, StandardNames.Rhino.IdOrigin);
			
			return data.Remove(StandardNames.Rhino.Id);
		}

		return data;
	}
	
	#endregion rhino
	
	#region transience

	/// <summary>
	/// Removes the kinds of metadata selected by the filter flags, mapping the Transient, RhinoId
	/// and UserText flags to the three booleans of RemoveTransient. With filter None, or no
	/// metadata, the pear is returned untouched. A new pear is built with WithMeta only when
	/// RemoveTransient returned a different instance.
	/// </summary>
	public static IPear WithoutTransientMetaData(this IPear pear, TransientMetaData filter)
	{
		if (filter is TransientMetaData.None || !pear.HasMeta())
			return pear;

		var replace = pear.Meta.RemoveTransient(filter.HasFlag(TransientMetaData.Transient), filter.HasFlag(TransientMetaData.RhinoId), filter.HasFlag(TransientMetaData.UserText));
		if (!ReferenceEquals(replace, pear.Meta))
			return pear.WithMeta(replace);

		return pear;
	}

	/// <summary>
	/// Generic twin of the IPear overload, with the same filter mapping, that keeps the
	/// Pear&lt;T&gt; type in the result.
	/// </summary>
	public static Pear<T> WithoutTransientMetaData<T>(this Pear<T> pear, TransientMetaData filter)
	{
		if (filter is TransientMetaData.None || !pear.HasMeta())
			return pear;

		var replace = pear.Meta.RemoveTransient(filter.HasFlag(TransientMetaData.Transient), filter.HasFlag(TransientMetaData.RhinoId), filter.HasFlag(TransientMetaData.UserText));
		if (!ReferenceEquals(replace, pear.Meta))
			return pear.WithMeta(replace);

		return pear;
	}
	
	#endregion transience
	
	#region metadata resolution

	/// <summary>
	/// Returns the first value whose name matches the pattern, whatever its type; value is null
	/// when nothing matches.
	/// </summary>
	public static bool Resolve(this MetaData meta, string pattern, out MetaValue value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern)) { value = m; return true; }

		value = null!;
		return false;
	}

	/// <summary>
	/// The typed Resolve overloads follow one pattern: walk the values whose names match the
	/// pattern, in order, and return the first one that Get can read as the requested type. A
	/// matching value of another type is skipped rather than treated as failure; when none fits,
	/// the method returns false with a default value.
	/// </summary>
	public static bool Resolve(this MetaData meta, string pattern, out bool value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out bool o))
			{
				value = o;
				return true;
			}
		}

		value = false;
		return false;
	}
	public static bool Resolve(this MetaData meta, string pattern, out int value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out int o))
			{
				value = o;
				return true;
			}
		}

		value = 0;
		return false;
	}
	public static bool Resolve(this MetaData meta, string pattern, out System.Numerics.BigInteger value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out System.Numerics.BigInteger o))
			{
				value = o;
				return true;
			}
		}

		value = 0;
		return false;
	}
	/// <summary>
	/// Works in two passes. The first takes any matching value readable as double; only if none is
	/// found does the second take the first matching DateTime or TimeSpan, converted by ToNumber.
	/// So a double under a later name wins over a date under an earlier one.
	/// </summary>
	public static bool Resolve(this MetaData meta, string pattern, out double value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out double o))
			{
				value = o;
				return true;
			}
		}
		
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out DateTime d))
			{
				value = d.ToNumber();
				return true;
			}
			
			if (m.Get(out TimeSpan t))
			{
				value = t.ToNumber();
				return true;
			}
		}

		value = 0;
		return false;
	}
	
	/// <summary>
	/// Prefers a stored DateTime; otherwise the first matching double is converted with ToDateTime,
	/// mirroring the double overload's fallback.
	/// </summary>
	public static bool Resolve(this MetaData meta, string pattern, out DateTime value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out DateTime o))
			{
				value = o;
				return true;
			}
		}
		
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out double o))
			{
				value = o.ToDateTime();
				return true;
			}
		}

		value = default;
		return false;
	}
	
	/// <summary>
	/// Prefers a stored TimeSpan; otherwise the first matching double is converted with ToTimeSpan.
	/// </summary>
	public static bool Resolve(this MetaData meta, string pattern, out TimeSpan value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out TimeSpan o))
			{
				value = o;
				return true;
			}
		}
		
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out double o))
			{
				value = o.ToTimeSpan();
				return true;
			}
		}

		value = default;
		return false;
	}

	/// <summary>
	/// Eto colour lookup; Get decides whether a stored value can be read as Color.
	/// </summary>
	public static bool Resolve(this MetaData meta, string pattern, out Color value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Color o))
			{
				value = o;
				return true;
			}
		}

		value = default(Color);
		return false;
	}
	public static bool Resolve(this MetaData meta, string pattern, out Colour value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Colour o))
			{
				value = o;
				return true;
			}
		}

		value = null!;
		return false;
	}

	public static bool Resolve(this MetaData meta, string pattern, out Guid value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Guid o))
			{
				value = o;
				return true;
			}
		}

		value = Guid.Empty;
		return false;
	}

	public static bool Resolve(this MetaData meta, string pattern, out string value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out string o))
			{
				value = o;
				return true;
			}
		}

		value = null!;
		return false;
	}

	public static bool Resolve(this MetaData meta, string pattern, out Point3d value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Point3d o))
			{
				value = o;
				return true;
			}
		}

		value = default(Point3d);
		return false;
	}
	public static bool Resolve(this MetaData meta, string pattern, out Vector3d value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Vector3d o))
			{
				value = o;
				return true;
			}
		}

		value = default(Vector3d);
		return false;
	}
	public static bool Resolve(this MetaData meta, string pattern, out Plane value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Plane o))
			{
				value = o;
				return true;
			}
		}

		value = default(Plane);
		return false;
	}
	public static bool Resolve(this MetaData meta, string pattern, out Transform value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out Transform o))
			{
				value = o;
				return true;
			}
		}

		value = default(Transform);
		return false;
	}

	public static bool Resolve(this MetaData meta, string pattern, out byte[] value)
	{
		foreach (var m in MetaData.ValuesByPattern(meta, pattern))
		{
			if (m.Get(out byte[]? o))
			{
				value = o!;
				return true;
			}
		}

		value = null!;
		return false;
	}
	#endregion metadata resolution
	
	#region meta comparison
	
	/// <summary>
	/// Compares the metadata found under pattern with a constant, dispatching on the constant's
	/// MetaType to a typed overload. Operator.None only tests that some value matches the pattern.
	/// For a None-typed constant, Equals means the value exists and NotEquals that it does not.
	/// Other operators, and constant types not in the switch such as Interval, Colour, Gradient and
	/// Function, give Undefined.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, MetaValue value)
	{
		if (op == Operator.None)
			return PerformCompare(meta, pattern);

		switch (value.Type)
		{
			case MetaType.None:
				if (op == Operator.Equals)
					return PerformCompare(meta, pattern);

				if (op == Operator.NotEquals)
				{
					// this requires opposition of results because datum doesn't exist, therefore it is 'not'
					var res = PerformCompare(meta, pattern);
					if (res == MetaDataComparison.True)
						return MetaDataComparison.False;
					
					if (res == MetaDataComparison.False)
						return MetaDataComparison.True;

					return res;
				}

				return MetaDataComparison.Undefined;
			
			case MetaType.Boolean:
				return PerformCompare(meta, pattern, op, (bool)value.InternalData!);
			case MetaType.Integer:
				return PerformCompare(meta, pattern, op, (int)value.InternalData!);
			case MetaType.IntegerX:
				return PerformCompare(meta, pattern, op, (System.Numerics.BigInteger)value.InternalData!);
			case MetaType.Number:
				return PerformCompare(meta, pattern, op, (double)value.InternalData!);
			case MetaType.Angle:
				return PerformCompare(meta, pattern, op, (Angle)value.InternalData!);
			case MetaType.DateTime:
				return PerformCompare(meta, pattern, op, (DateTime)value.InternalData!);
			case MetaType.TimeSpan:
				return PerformCompare(meta, pattern, op, (TimeSpan)value.InternalData!);
			case MetaType.Guid:
				return PerformCompare(meta, pattern, op, (Guid)value.InternalData!);
			case MetaType.Text:
				return PerformCompare(meta, pattern, op, (string)value.InternalData!);
			case MetaType.Point:
				return PerformCompare(meta, pattern, op, (Point3d)value.InternalData!);
			case MetaType.Vector:
				return PerformCompare(meta, pattern, op, (Vector3d)value.InternalData!);
			case MetaType.Plane:
				return PerformCompare(meta, pattern, op, (Plane)value.InternalData!);
			case MetaType.Transform:
				return PerformCompare(meta, pattern, op, (Transform)value.InternalData!);
			case MetaType.ByteArray:
				return PerformCompare(meta, pattern, op, (byte[])value.InternalData!);
		}
		
		return MetaDataComparison.Undefined;
	}
	
	/// <summary>
	/// Existence test: True as soon as one value matches the pattern, False when none does. It
	/// never returns Missing.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			return MetaDataComparison.True;
		
		return MetaDataComparison.False;
	}

	/// <summary>
	/// The typed comparisons return Missing when no matching value can be read as the constant's
	/// type, so callers can tell this case apart from False. The first readable value decides the
	/// result, and later matches are not consulted.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, string constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern)) 
			if (v.Get(out string v_data))
				return Op(op, v_data, constant);

		return MetaDataComparison.Missing;
	}
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, bool constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out bool v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, double constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out double v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Angle constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out Angle v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	/// <summary>
	/// Works in three passes, in order. A stored int is compared directly; otherwise a stored
	/// double is compared with the constant widened to double; otherwise a stored BigInteger is
	/// compared with the constant widened to BigInteger. For a constant 5 and a stored 4.5, the int
	/// pass finds nothing and the double pass finds 4.5 &lt; 5.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, int constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out int v_data))
				return Op(op, v_data, constant);
		
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out double v_data))
				return Op(op, v_data, constant);
		
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out System.Numerics.BigInteger v_data))
				return Op(op, v_data, constant);

		return MetaDataComparison.Missing;
	}
	/// <summary>
	/// A stored BigInteger is compared exactly; failing that, a stored double is compared against
	/// the constant converted to double.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, System.Numerics.BigInteger constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out System.Numerics.BigInteger v_data))
				return Op(op, v_data, constant);
		
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out double v_data))
				return Op(op, v_data, (double)constant);

		return MetaDataComparison.Missing;
	}
	/// <summary>
	/// A stored DateTime is compared directly; otherwise a stored double is compared with the
	/// constant's ToNumber value, the same conversion Resolve uses.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, DateTime constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out DateTime v_data))
				return Op(op, v_data, constant);
		
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out double v_data))
				return Op(op, v_data, constant.ToNumber());

		return MetaDataComparison.Missing;
	}
	/// <summary>
	/// Same two-pass rule as the DateTime overload, using TimeSpan.ToNumber.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, TimeSpan constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out TimeSpan v_data))
				return Op(op, v_data, constant);
		
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out double v_data))
				return Op(op, v_data, constant.ToNumber());

		return MetaDataComparison.Missing;
	}

	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Guid constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out Guid v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Point3d constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out Point3d v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Vector3d constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out Vector3d v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Plane constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out Plane v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Transform constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
			if (v.Get(out Transform v_data))
				return Op(op, v_data, constant);
		
		return MetaDataComparison.Missing;
	}

	/// <summary>
	/// Works in a single pass. For each matching value the types int, BigInteger, double, DateTime
	/// and TimeSpan are tried in that order, and the first that fits is compared against the
	/// interval, so the earliest matching value of any of these kinds decides. BigInteger is
	/// converted to double, and dates and time spans go through ToNumber.
	/// </summary>
	public static MetaDataComparison PerformCompare(this MetaData meta, string pattern, Operator op, Interval constant)
	{
		foreach (var v in MetaData.ValuesByPattern(meta, pattern))
		{
			if (v.Get(out int v_int))
				return Op(op, v_int, constant);
			
			if (v.Get(out System.Numerics.BigInteger v_bigint))
				return Op(op, (double)v_bigint, constant);
			
			if (v.Get(out double v_double))
				return Op(op, v_double, constant);
			
			if (v.Get(out DateTime v_date))
				return Op(op, v_date, constant);
			
			if (v.Get(out TimeSpan v_time))
				return Op(op, v_time, constant);
		}
		
		return MetaDataComparison.Missing;
	}

	#endregion meta comparison
	
	#region empirical
	
	/// <summary>
	/// Booleans support only Equals and NotEquals; ordering operators return Undefined.
	/// </summary>
	private static MetaDataComparison Op(Operator op, bool a, bool b) => op switch
	{
		Operator.Equals    => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	/// <summary>
	/// Plain IEEE comparison, so a NaN operand gives False for every operator except NotEquals.
	/// </summary>
	private static MetaDataComparison Op(Operator op, double a, double b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	/// <summary>
	/// Angles are compared on their radian values with a tolerance expressed through
	/// NumbersBetween, Prev and Next with a count of 16, rather than by exact equality. Equals also
	/// succeeds whenever a.Equals(b, false) holds.
	/// </summary>
	private static MetaDataComparison Op(Operator op, Angle a, Angle b) => op switch
	{
		Operator.Equals             => a.Equals(b, false) ? MetaDataComparison.True : (a.Radians.NumbersBetween(b.Radians) < 16) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => a.Equals(b, false) ? MetaDataComparison.False : (a.Radians.NumbersBetween(b.Radians) > 16) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => a.Radians.Prev(16) < b.Radians ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => a.Radians.Next(16) < b.Radians ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => a.Radians.Next(16) > b.Radians ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => a.Radians.Prev(16) > b.Radians ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	/// <summary>
	/// Equals tests whether the value lies inside the interval through IncludesParameter, while the
	/// ordering operators compare against the interval's Min or Max. For the interval [2, 8], the
	/// value 1 is SmallerThan, 9 is LargerThan and 5 is Equals.
	/// </summary>
	private static MetaDataComparison Op(Operator op, double a, Interval b) => op switch
	{
		Operator.Equals             => b.IncludesParameter(a) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => b.IncludesParameter(a) ? MetaDataComparison.False : MetaDataComparison.True,
		Operator.SmallerThan        => a < b.Min ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => a <= b.Min ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => a > b.Max ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => a >= b.Max ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	/// <summary>
	/// Exact integer comparison across all six operators.
	/// </summary>
	private static MetaDataComparison Op(Operator op, int a, int b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	/// <summary>
	/// Guids have no ordering here; only Equals and NotEquals give a result.
	/// </summary>
	private static MetaDataComparison Op(Operator op, Guid a, Guid b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	private static MetaDataComparison Op(Operator op, System.Numerics.BigInteger a, System.Numerics.BigInteger b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	/// <summary>
	/// Same interval rules as the double overload, with the int widened for the Min and Max tests.
	/// </summary>
	private static MetaDataComparison Op(Operator op, int a, Interval b) => op switch
	{
		Operator.Equals             => b.IncludesParameter(a) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => b.IncludesParameter(a) ? MetaDataComparison.False : MetaDataComparison.True,
		Operator.SmallerThan        => a < b.Min ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => a <= b.Min ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => a > b.Max ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => a >= b.Max ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	private static MetaDataComparison Op(Operator op, DateTime a, DateTime b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	/// <summary>
	/// The date is turned into its ToNumber value and compared with the interval as a double.
	/// </summary>
	private static MetaDataComparison Op(Operator op, DateTime a, Interval b) => Op(op, a.ToNumber(), b);
	
	private static MetaDataComparison Op(Operator op, TimeSpan a, TimeSpan b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	/// <summary>
	/// The time span is reduced with ToNumber and checked against the interval like a double.
	/// </summary>
	private static MetaDataComparison Op(Operator op, TimeSpan a, Interval b) => Op(op, a.ToNumber(), b);
	
	/// <summary>
	/// Ordering uses the comparison operators that RhinoCommon's Point3d defines.
	/// </summary>
	private static MetaDataComparison Op(Operator op, Point3d a, Point3d b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	private static MetaDataComparison Op(Operator op, Vector3d a, Vector3d b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThan        => (a < b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.SmallerThanOrEqual => (a <= b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThan         => (a > b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.LargerThanOrEqual  => (a >= b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	/// <summary>
	/// Planes only support equality tests.
	/// </summary>
	private static MetaDataComparison Op(Operator op, Plane a, Plane b) => op switch
	{
		Operator.Equals             => (a == b) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals          => (a != b) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	/// <summary>
	/// Transforms are compared by their effect: the eight corners of a 2×2×2 box centred on the
	/// world origin are transformed by both matrices and matched pairwise within an absolute
	/// tolerance of 1e-12. Only Equals and NotEquals are supported.
	/// </summary>
	private static MetaDataComparison Op(Operator op, Transform a, Transform b) 
	{
		var box = new Box(Rhino.Geometry.Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1));
		var corners1 = a.TransformList(box.GetCorners());
		var corners2 = b.TransformList(box.GetCorners());
		switch (op)
		{
			case Operator.Equals:
				for (int i = 0; i < corners1.Length; i++)
				{
					// One corner beyond tolerance is enough to make the transforms unequal, so the
					// loop can stop at the first difference.
					if (!corners1[i].EpsilonEquals(corners2[i], 1e-12))
						return MetaDataComparison.False;
				}
				return MetaDataComparison.True;
			
			case Operator.NotEquals:
				for (int i = 0; i < corners1.Length; i++)
				{
					if (!corners1[i].EpsilonEquals(corners2[i], 1e-12))
						return MetaDataComparison.True;
				}
				return MetaDataComparison.False;
		}

		return MetaDataComparison.Undefined;
	}
	
	/// <summary>
	/// The stored text a is matched against the constant b with WildcardMatch, so the constant acts
	/// as the pattern; ordering operators give Undefined.
	/// </summary>
	private static MetaDataComparison Op(Operator op, string a, string b) => op switch
	{
		Operator.Equals    => (a.WildcardMatch(b)) ? MetaDataComparison.True : MetaDataComparison.False,
		Operator.NotEquals => (!a.WildcardMatch(b)) ? MetaDataComparison.True : MetaDataComparison.False,
		_ => MetaDataComparison.Undefined
	};
	
	#endregion empirical
	
	#region icons

	/// <summary>
	/// Maps a metadata type to its icon; None and unlisted types give null. Integer, Number and
	/// IntegerX share one numeric icon.
	/// </summary>
	public static IIcon? AsIcon(this MetaType type)
	{
		switch (type)
		{
			case MetaType.None:
				return null;

			case MetaType.Boolean:
				return _iconBoolean.Value;

			case MetaType.Integer:
			case MetaType.Number:
			case MetaType.IntegerX:
				return _iconNumeric.Value;
			case MetaType.Interval:
				return _iconInterval.Value;
			case MetaType.Angle:
				return _iconAngle.Value;
			case MetaType.Function:
				return _iconFunction.Value;

			case MetaType.DateTime:
				return _iconDate.Value;
			case MetaType.TimeSpan:
				return _iconTime.Value;
			
			case MetaType.Text:
				return _iconText.Value;
			case MetaType.Guid:
				return _iconGuid.Value;

			case MetaType.Colour:
				return _iconColour.Value;
			case MetaType.Gradient:
				return _iconGradient.Value;

			case MetaType.Point:
				return _iconPoint.Value;
			case MetaType.Vector:
				return _iconVector.Value;
			case MetaType.Plane:
				return _iconPlane.Value;
			case MetaType.Transform:
				return _iconTransform.Value;
			case MetaType.ByteArray:
				return _iconBytes.Value;
			
			default:
				return null;
		}
	}
	/// <summary>
	/// Maps a parser notation to the same icon set. Integer and Decimal share the numeric icon,
	/// Complex reuses the transform icon and Constructor the byte-array icon.
	/// </summary>
	public static IIcon? AsIcon(this Notation notation)
	{
		switch (notation)
		{
			case Notation.None:
				return null;

			case Notation.Boolean:
				return _iconBoolean.Value;

			case Notation.Integer:
			case Notation.Decimal:
				return _iconNumeric.Value;
			case Notation.Complex:
				return _iconTransform.Value;
			case Notation.Interval:
				return _iconInterval.Value;
			case Notation.Angle:
				return _iconAngle.Value;
			case Notation.Function:
				return _iconFunction.Value;

			case Notation.DateTime:
				return _iconDate.Value;
			case Notation.TimeSpan:
				return _iconTime.Value;
			
			case Notation.Text:
				return _iconText.Value;
			case Notation.Guid:
				return _iconGuid.Value;

			case Notation.Colour:
				return _iconColour.Value;
			case Notation.Gradient:
				return _iconGradient.Value;

			case Notation.Point:
				return _iconPoint.Value;
			case Notation.Vector:
				return _iconVector.Value;
			case Notation.Plane:
				return _iconPlane.Value;
			
			case Notation.Constructor:
				return _iconBytes.Value;
			
			default:
				return null;
		}
	}
	
	/// <summary>
	/// Each icon is loaded by resource name on first access through Lazy, and later calls reuse the
	/// loaded instance; a null returned by FromName is cached as well.
	/// </summary>
	private static readonly Lazy<IIcon?> _iconBoolean = new(() => AbstractIcon.FromName("MetaTypeBoolean"));
	private static readonly Lazy<IIcon?> _iconNumeric = new(() => AbstractIcon.FromName("MetaTypeNumeric"));
	private static readonly Lazy<IIcon?> _iconFunction = new(() => AbstractIcon.FromName("MetaTypeFunction"));
	private static readonly Lazy<IIcon?> _iconAngle = new(() => AbstractIcon.FromName("MetaTypeAngle"));
	private static readonly Lazy<IIcon?> _iconDate = new(() => AbstractIcon.FromName("MetaTypeDate"));
	private static readonly Lazy<IIcon?> _iconTime = new(() => AbstractIcon.FromName("MetaTypeTime"));
	private static readonly Lazy<IIcon?> _iconInterval = new(() => AbstractIcon.FromName("MetaTypeInterval"));
	private static readonly Lazy<IIcon?> _iconText = new(() => AbstractIcon.FromName("MetaTypeText"));
	private static readonly Lazy<IIcon?> _iconGuid = new(() => AbstractIcon.FromName("MetaTypeGuid"));
	private static readonly Lazy<IIcon?> _iconColour = new(() => AbstractIcon.FromName("MetaTypeColour"));
	private static readonly Lazy<IIcon?> _iconGradient = new(() => AbstractIcon.FromName("MetaTypeGradient"));
	private static readonly Lazy<IIcon?> _iconPoint = new(() => AbstractIcon.FromName("MetaTypePoint"));
	private static readonly Lazy<IIcon?> _iconVector = new(() => AbstractIcon.FromName("MetaTypeVector"));
	private static readonly Lazy<IIcon?> _iconPlane = new(() => AbstractIcon.FromName("MetaTypePlane"));
	private static readonly Lazy<IIcon?> _iconTransform = new(() => AbstractIcon.FromName("MetaTypeTransform"));
	private static readonly Lazy<IIcon?> _iconBytes = new(() => AbstractIcon.FromName("MetaTypeByteArray"));

	#endregion icons
	
	#region associated messages
	
	/// <summary>
	/// Builds a hint for an editor value of the given type. The "{type}" placeholder in the
	/// template is replaced with a readable name, and a suffix, when set, is appended after a
	/// space. Plane, Transform and ByteArray replace the whole template with a warning about
	/// editing through text, and None returns an empty string.
	/// </summary>
	internal static string AssociatedMessage(this MetaType type, string text)
	{
		var prefix = "This looks like it's meant to represent {type}.";
		var suffix = string.Empty;
		
		switch (type)
		{
			case MetaType.None:
				return string.Empty;
			
			case MetaType.Boolean:
				prefix = prefix.Replace("{type}", "a boolean");
				// text is echoed inside quotes so the hint shows the exact literal to type to keep
				// the value as text.
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;
			
			case MetaType.Integer:
			case MetaType.Number:
			case MetaType.IntegerX:
				prefix = prefix.Replace("{type}", "a number");
				suffix = "If you want an angle instead, append a \"deg\", \"rad\" or other angle unit symbol.";
				break;
			
			case MetaType.Angle:
				prefix = prefix.Replace("{type}", "an angle");
				suffix = "Angle can be specified in either degrees or radians by appending \"deg\" or \"rad\".";
				break;
			
			case MetaType.Interval:
				prefix = prefix.Replace("{type}", "an interval");
				break;
			
			case MetaType.Function:
				prefix = prefix.Replace("{type}", "a function");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;
			
			case MetaType.DateTime:
				prefix = prefix.Replace("{type}", "a date");
				break;
			
			case MetaType.TimeSpan:
				prefix = prefix.Replace("{type}", "a time duration");
				break;
			
			case MetaType.Guid:
				prefix = prefix.Replace("{type}", "an id");
				break;
			
			case MetaType.Text:
				prefix = prefix.Replace("{type}", "text");
				break;
			
			case MetaType.Colour:
				prefix = prefix.Replace("{type}", "a colour");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;
			
			case MetaType.Gradient:
				prefix = prefix.Replace("{type}", "a colour gradient");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;

			case MetaType.Point:
				prefix = prefix.Replace("{type}", "a point");
				suffix = $"If you want a vector instead, surround the coordinates with the \"vector(…)\" method.";
				break;
			
			case MetaType.Vector:
				prefix = prefix.Replace("{type}", "a vector");
				suffix = $"If you want a point instead, surround the coordinates with the \"point(…)\" method..";
				break;
			
			case MetaType.Plane:
				prefix = $"This value represents a plane, and not all planes can be edited via text";
				suffix = $"If you change the text you may lose the plane data.";
				break;
			
			case MetaType.Transform:
				prefix = $"This value represents a transformation, which cannot be edited via text";
				suffix = $"If you change the text you will lose the transformation data.";
				break;
			
			case MetaType.ByteArray:
				prefix = $"This value represents a byte-array, which cannot be edited via text";
				suffix = $"If you change the text you will lose the data.";
				break;
		}

		// A suffix that is only whitespace is dropped, so types without advice get just the prefix
		// sentence.
		return string.IsNullOrWhiteSpace(suffix) ? prefix : $"{prefix} {suffix}";
	}
	/// <summary>
	/// Notation counterpart of the MetaType overload, built the same way and with the same wording
	/// for the cases they share.
	/// </summary>
	internal static string AssociatedMessage(this Notation notation, string text)
	{
		var prefix = "This looks like it's meant to represent {type}.";
		var suffix = string.Empty;
		
		switch (notation)
		{
			case Notation.None:
				return string.Empty;
			
			case Notation.Boolean:
				prefix = prefix.Replace("{type}", "a boolean");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;
			
			case Notation.Integer:
			case Notation.Decimal:
				prefix = prefix.Replace("{type}", "a number");
				suffix = "If you want an angle instead, append a \"deg\", \"rad\" or other angle unit symbol.";
				break;
			
			case Notation.Angle:
				prefix = prefix.Replace("{type}", "an angle");
				suffix = "Angle can be specified in either degrees or radians by appending \"deg\" or \"rad\".";
				break;
			
			case Notation.Interval:
				prefix = prefix.Replace("{type}", "an interval");
				break;
			
			case Notation.Function:
				prefix = prefix.Replace("{type}", "a function");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;
			
			case Notation.DateTime:
				prefix = prefix.Replace("{type}", "a date");
				break;
			
			case Notation.TimeSpan:
				prefix = prefix.Replace("{type}", "a time duration");
				break;
			
			case Notation.Guid:
				prefix = prefix.Replace("{type}", "an id");
				break;
			
			case Notation.Text:
				prefix = prefix.Replace("{type}", "text");
				break;
			
			case Notation.Colour:
				prefix = prefix.Replace("{type}", "a colour");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;
			
			case Notation.Gradient:
				prefix = prefix.Replace("{type}", "a colour gradient");
				suffix = $"If you want text instead, surround the value with double quotes: \"{text}\".";
				break;

			case Notation.Point:
				prefix = prefix.Replace("{type}", "a point");
				suffix = $"If you want a vector instead, surround the coordinates with the \"vector(…)\" method.";
				break;
			
			case Notation.Vector:
				prefix = prefix.Replace("{type}", "a vector");
				suffix = $"If you want a point instead, surround the coordinates with the \"point(…)\" method..";
				break;
			
			case Notation.Plane:
				prefix = $"This value represents a plane, and not all planes can be edited via text";
				suffix = $"If you change the text you may lose the plane data.";
				break;
			
			case Notation.Complex:
				prefix = $"TODO: write message.";
				suffix = $"TODO: write advice.";
				break;
			
			case Notation.Constructor:
				prefix = $"TODO: write message.";
				suffix = $"TODO: write advice.";
				break;
		}

		return string.IsNullOrWhiteSpace(suffix) ? prefix : $"{prefix} {suffix}";;
	}
	
	#endregion associated messages


	// ---------------------------------------------------------
	// Density (g/cm³) at ~20–25 °C / room temperature
	// ---------------------------------------------------------
	public static double Density(this Material m) => m switch
	{
		// Metals
		Material.MildSteel             => 7.85,
		Material.StainlessSteel304     => 8.00,
		Material.StainlessSteel316     => 8.00,
		Material.CastIron              => 7.20,
		Material.WroughtIron           => 7.80,
		Material.ToolSteel             => 7.80,
		Material.Aluminium6061         => 2.70,
		Material.Aluminium7075         => 2.81,
		Material.Aluminium1100         => 2.71,
		Material.Copper                => 8.96,
		Material.Brass                 => 8.50,
		Material.Bronze                => 8.80,
		Material.TitaniumGrade2        => 4.51,
		Material.TitaniumGrade5        => 4.43,
		Material.Zinc                  => 7.14,
		Material.Lead                  => 11.34,
		Material.Nickel                => 8.90,
		Material.Magnesium             => 1.74,

		// Plastics & Polymers
		Material.ABS                   => 1.05,
		Material.AcrylicPMMA           => 1.18,
		Material.Polycarbonate         => 1.20,
		Material.PolyethyleneHDPE      => 0.95,
		Material.PolyethyleneLDPE      => 0.92,
		Material.Polypropylene         => 0.90,
		Material.PTFE_Teflon           => 2.20,
		Material.Nylon6                => 1.13,
		Material.Nylon66               => 1.14,
		Material.PEEK                  => 1.32,
		Material.PVC                   => 1.38,
		Material.Polystyrene           => 1.05,
		Material.PET                   => 1.38,
		Material.PETG                  => 1.27,
		Material.PLA                   => 1.25,
		Material.ASA                   => 1.07,
		Material.HIPS                  => 1.04,
		Material.TPU                   => 1.21,

		// Resins, Composites & Others
		Material.EpoxyResin            => 1.20,
		Material.PhenolicResin         => 1.30,
		Material.Melamine              => 1.55,

		// Woods
		Material.Oak                   => 0.75,
		Material.Maple                 => 0.63,
		Material.Pine                  => 0.50,
		Material.Spruce                => 0.45,
		Material.Cedar                 => 0.38,
		Material.Birch                 => 0.65,
		Material.Bamboo                => 0.40,
		Material.Teak                  => 0.65,
		Material.Walnut                => 0.64,
		Material.Beech                 => 0.71,
		Material.Cork                  => 0.24,

		// Stone & Concrete
		Material.Granite               => 2.75,
		Material.Marble                => 2.71,
		Material.Limestone             => 2.50,
		Material.Sandstone             => 2.30,
		Material.Slate                 => 2.80,
		Material.Basalt                => 3.00,
		Material.ConcreteNormal        => 2.40,
		Material.ConcreteHighStrength  => 2.50,
		Material.BrickClay             => 1.90,

		// Glass & Ceramics
		Material.FloatGlass            => 2.50,
		Material.TemperedGlass         => 2.50,
		Material.LaminatedGlass        => 2.50,
		Material.BorosilicateGlass     => 2.23,
		Material.AcrylicGlass          => 1.18,
		Material.Porcelain             => 2.40,
		Material.Stoneware             => 2.40,
		Material.Earthenware           => 2.00,
		Material.AluminaCeramic        => 3.95,
		Material.SiliconCarbide        => 3.21,
		Material.ZirconiaCeramic       => 6.00,

		// Composite Materials
		Material.CFRP_CarbonFiber      => 1.60,
		Material.GFRP_Fiberglass       => 1.85,
		Material.Kevlar                => 1.44,

		// Boards & Others
		Material.MDF                   => 0.70,
		Material.Plywood               => 0.60,
		Material.OSB                   => 0.65,

		// Insulation & Others
		Material.GypsumPlaster         => 0.85,
		Material.GypsumBoard           => 0.80,
		Material.FiberglassInsulation  => 0.15,
		Material.MineralWool           => 0.20,
		Material.NaturalRubber         => 0.92,
		Material.SyntheticRubber       => 1.15,

		_ => throw new ArgumentOutOfRangeException($"Density not defined for {m}")
	};
}
