using System;
using System.Numerics;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;using Rhino;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parsing;

using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using RG = Rhino.Geometry;

namespace Grasshopper2.Data
{
	/// <summary>
	/// An object that represents a data value with an optional input or
	/// output name.
	/// </summary>
	[IoId("00000000-b1fe-453f-a13b-92611e9ea151")]
	public readonly struct NamedPear : IStorable
	{
		public NamedPear(string name, string text, MetaData? meta = null)
		{
			// Name and text are trimmed and null becomes empty, so neither property is ever null.
			Name = (name ?? string.Empty).Trim();
			Text = (text ?? string.Empty).Trim();

			// Empty or whitespace-only text skips parsing and yields a Text notation with no pear.
			if (string.IsNullOrEmpty(Text))
			{
				Type = Notation.Text;
				Pear = null;
			}
			else
			{
				// The same parse runs in the reader constructor, so a loaded value is rebuilt from
				// its text rather than stored directly.
				var parser = new Parser(Text, true, true);
				var result = parser.SniffAndParse(Notation.SingleValue, out var type);
				Type = type;
				Pear = Garden.IPear(result.Value, meta);
			}
		}

		/// <summary>
		/// Takes already-computed parts as given, without trimming or parsing, so the With methods
		/// can copy them cheaply.
		/// </summary>
		private NamedPear(string name, string text, Notation type, IPear pear)
		{
			Name = name;
			Text = text;
			Type = type;
			Pear = pear;
		}


		/// <summary>
		/// Meta is read back separately and attached to the reparsed value; it is only written when
		/// the pear has meta.
		/// </summary>
		public NamedPear(IReader reader)
		{
			Name = reader.String("Name");
			Text = reader.String("Text");

			var meta = reader.Storable<MetaData>("Meta");

			var parser = new Parser(Text, true, true);
			var result = parser.SniffAndParse(Notation.SingleValue, out var type);
			Type = type;
			Pear = Garden.IPear(result.Value, meta);
		}


		public void Store(IWriter writer)
		{
			writer.String("Name", Name);
			writer.String("Text", Text);
			if (Pear.HasMeta())
				writer.Storable("Meta", Pear.Meta);
		}

		/// <summary>
		/// Gets the text name of this value.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the text representation of this value.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// Gets the notation type of the text.
		/// </summary>
		public Notation Type { get; }

		/// <summary>
		/// Gets the wrapped plumbing data.
		/// </summary>
		public IPear? Pear { get; }


		/// <summary>
		/// Create a new <see cref="NamedPear"/> with giving meta.
		/// </summary>
		public NamedPear WithMeta(MetaData? meta)
		{
			// With no pear there is nothing to carry meta, so the value is returned unchanged.
			if (Pear is null)
				return this;
			return new NamedPear(Name, Text, Type, Pear.WithMeta(meta));
		}


		/// <summary>
		/// Create a new <see cref="NamedPear"/> with a new name.
		/// </summary>
		public NamedPear WithName(string name)
		{
			// Unlike the public constructor, the new name is not trimmed.
			name ??= string.Empty;

			if (string.Equals(name, Name))
				return this;
			return new NamedPear(name, Text, Type, Pear);
		}

		/// <summary>
		/// Returns true if the data contained in <see cref="IPear"/> is a common type, not referencing a Rhino document element.
		/// </summary>
		/// <param name="pear">The <see cref="IPear"/> to check.</param>
		/// <param name="type">Outputs the <see cref="MetaType"/> of <paramref name="pear"/>.</param>
		/// <returns>True if the data is of a common type.</returns>
		public static bool IsCommonType(IPear? pear, out MetaType type)
		{
			// A missing pear counts as common with type None, so two null pears compare equal by
			// value.
			if (pear is null)
			{
				type = MetaType.None;
				return true;
			}

			switch (pear.Item)
			{
				case bool _:
					type = MetaType.Boolean;
					return true;
				case int _:
					type = MetaType.Integer;
					return true;
				case BigInteger _:
					type = MetaType.IntegerX;
					return true;
				case double _:
					type = MetaType.Number;
					return true;
				case Angle _:
					type = MetaType.Angle;
					return true;
				case RG.Interval _:
					type = MetaType.Interval;
					return true;
				case Function _:
					type = MetaType.Function;
					return true;
				case TimeSpan _:
					type = MetaType.TimeSpan;
					return true;
				case DateTime _:
					type = MetaType.DateTime;
					return true;
				case string _:
					type = MetaType.Text;
					return true;
				case System.Guid _:
					type = MetaType.Guid;
					return true;
				// Both colour representations map to the same meta type, so they pass the type
				// check in AreEqual against each other.
				case global::Eto.Drawing.Color _:
				case Colour _:
					type = MetaType.Colour;
					return true;
				case Gradient _:
					type = MetaType.Gradient;
					return true;
				case RG.Point3d _:
					type = MetaType.Point;
					return true;
				case RG.Vector3d _:
					type = MetaType.Vector;
					return true;
				case RG.Plane _:
					type = MetaType.Plane;
					return true;
				case RG.Transform _:
					type = MetaType.Transform;
					return true;
				default:
					type = MetaType.None;
					return false;
			}
		}

		/// <summary>
		/// Returns true if <paramref name="pearA"/> and <paramref name="pearB"/>'s <see cref="MetaData"/> and values are equal.
		/// </summary>
		/// <param name="testValue">If true, the pear data values will be tested if they are contained in common types, eg Text, Integer, etc.</param>
		/// <param name="testMeta">If true, this tests the meta data of <paramref name="pearA"/> and <paramref name="pearB"/>.</param>
		public static bool AreEqual(IPear pearA, IPear pearB, bool testValue = true, bool testMeta = true)
		{
			if (testMeta && !MetaData.Equals(pearA.Meta, pearB.Meta))
				return false;

			if (testValue)
			{
				// If either value is not a common type, the comparison reports unequal even when
				// both items are the same object.
				if (IsCommonType(pearA, out var metaTypeA) && IsCommonType(pearB, out var metaTypeB))
				{
					if (metaTypeA != metaTypeB)
						return false;

					switch (metaTypeA)
					{
						// Reached only when both pears are null.
						case MetaType.None:
							return true;
						case MetaType.Boolean:
						case MetaType.Integer:
						case MetaType.Number:
						case MetaType.Angle:
						case MetaType.IntegerX:
						case MetaType.Interval:
						case MetaType.DateTime:
						case MetaType.TimeSpan:
						case MetaType.Guid:
						case MetaType.Text:
						case MetaType.Colour:
						case MetaType.Point:
						case MetaType.Vector:
						case MetaType.Plane:
						case MetaType.Transform:
							// Value types and strings compare by content through Equals.
							return pearA.Item.Equals(pearB.Item);
						case MetaType.Function:
						case MetaType.Gradient:
							// Functions and gradients compare by reference, so two separately
							// built but identical instances are unequal.
							return pearA.Item == pearB.Item;
						default:
							return true;
					}
				}
				else
					return false;
			}
			return true;
		}
	}
}
