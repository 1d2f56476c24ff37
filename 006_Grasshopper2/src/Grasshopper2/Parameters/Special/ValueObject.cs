/*
 * Turns text typed by the user into a value, using a chosen set of parsing notations, and emits
 * that value as its data. Setting Text calls AssignTextAndValue. It sniffs the text against
 * Notations, stores Value and ErrorMessage, switches Access between item and twig, and expires the
 * object. ProcessResult later wraps Value into a tree. A Guid result is replaced by geometry from
 * the active Rhino document when the id matches a supported object. The input panel toggles edit
 * Notations through SetNotation, which records undo, reparses the current text and restarts the
 * solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;
using GrasshopperIO;
using Newtonsoft.Json;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;

namespace Grasshopper2.Parameters.Special
{
	[IoId("00000000-8d8a-4ec9-b94f-c4d355341bd6")]
	[Author("ObleDor")]
	public sealed class ValueObject : Parameter, ISolutionPriority
	{
		/// <summary>
		/// Backing field for Text. AssignTextAndValue sets it to an empty string for null or empty
		/// input, never to null.
		/// </summary>
		string _text;

		public ValueObject()
			: this("Value", string.Empty, Parsing.Notation.All) { }

		public ValueObject(string userName, string content, Parsing.Notation notations)
			: base(new Nomen("Value", "Define one or more values using text. Double click to enter text edit mode.", "Params", "Input", 30, Rank.Obscure, null), Access.Item)
		{
			// Notations must be set before AssignTextAndValue, because parsing and ScanOptions
			// both read it; with the opposite order the text would be sniffed against an empty
			// flag set.
			Notations = Rectify(notations);
			UserName = userName;
			AssignTextAndValue(content);
		}

		/// <summary>
		/// Always adds the Null notation. If any bit of the Sets group is present, the whole group
		/// is switched on, so a partial group is widened to the full one.
		/// </summary>
		static Parsing.Notation Rectify(Parsing.Notation notations)
		{
			notations |= Parsing.Notation.Null;

			if ((notations & Parsing.Notation.Sets) != 0)
			{
				notations |= Parsing.Notation.Sets;
			}

			return notations;
		}

		protected override IAttributes CreateAttributes() => new ValueObjectAttributes(this);

		public override ITypeAssistant? TypeAssistantWeak => null;

		public void ScaleToIdealWidth()
		{
			if (Attributes is ValueObjectAttributes attr)
			{
				// The ideal width comes from the attributes. It is padded by 16 and the current
				// height is kept, then OnLayoutChanged reports the new size.
				attr.ComputeWidths(out var minWidth, out var width);
				attr.Size = new(width + 16, attr.Size.Height);
				OnLayoutChanged();
			}
		}

		protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
		{
			// A twig becomes a tree with one twig and a tree passes through unchanged. Anything
			// else becomes a tree with one pear: an existing IPear is reused, otherwise
			// Garden.IPear wraps the value.
			if (Value is ITwig twig)
				intermediateResult.SetTree(Garden.ITreeFromITwigs([twig]));
			else if (Value is ITree tree)
				intermediateResult.SetTree(tree);
			else
			{
				var ipear = Value as IPear ?? Garden.IPear(Value);
				intermediateResult.SetTree(Garden.ITreeFromIPears(new[] { ipear }));
			}

			return base.ProcessResult(solution, intermediateResult);
		}

		public string? Text
		{
			get => _text;
			set => AssignTextAndValue(value);
		}

		public object? Value { get; private set; }
		public string? ErrorMessage { get; private set; }

		public void AssignTextAndValue(string? text)
		{
			// Null or empty text clears the value and the error, so the parameter emits nothing
			// parsed.
			if (string.IsNullOrEmpty(text))
			{
				_text = string.Empty;
				Value = null;
				ErrorMessage = null;
			}
			else
			{
				_text = text!;

				// Sniff tries each enabled notation and reports, through notation, which one
				// matched. The fragments are built with ScanOptions, so interval scanning depends
				// on the Interval flag.
				var result = Interpret.Sniff(Fragments.Create(text!, ScanOptions), Notations, out var notation);
				// A failed parse still stores result.Value. ErrorMessage holds the parser's error
				// only when the parse did not succeed.
				ErrorMessage = result.Success ? null : result.Error;

				object? value = result.Value;
				// For a Guid match the id is looked up in Rhino. If nothing usable is found, the
				// plain Guid stays as the value.
				if (notation == Parsing.Notation.Guid)
				{
					var idValue = RhinoObjectIdToPear((Guid)result.Value!);
					if (idValue is not null)
						value = idValue;
				}

				Value = value;

				// Twig and tree values carry several items, so Access switches to Twig. Every
				// other value, including null, uses Item.
				if (value is ITwig || value is ITree)
					Access = Access.Twig;
				else
					Access = Access.Item;
			}

			// Expire runs on every path, including the empty one, so any text change invalidates
			// downstream results.
			Expire();
		}

		/// <summary>
		/// Returns null when there is no active Rhino document, when no object has the id, or when
		/// its object type is not handled below. The metadata attaches the id and the object's
		/// attributes to the returned pear.
		/// </summary>
		static IPear RhinoObjectIdToPear(Guid id)
		{
			if (Rhino.RhinoDoc.ActiveDoc is not { } rhinoDoc)
				return null;

			if (rhinoDoc.Objects.Find(id) is not { } rhinoObj)
				return null;

			var meta = Data.Meta.MetaData.Empty.AddRhinoId(id, rhinoObj.Attributes);

			switch (rhinoObj.ObjectType)
			{
				case Rhino.DocObjects.ObjectType.Point: return Pear<Rhino.Geometry.Point3d>.Create(((Rhino.Geometry.Point)rhinoObj.Geometry).Location, meta);

				case Rhino.DocObjects.ObjectType.Curve:
				{
					var curve = (Rhino.Geometry.Curve)rhinoObj.Geometry;

					// Curves are narrowed to the most specific shown type (line, polyline or arc)
					// before falling back to a general curve.
					if (curve is Rhino.Geometry.LineCurve leq)
						return Pear<Rhino.Geometry.Line>.Create(leq.Line, meta);
					if (curve is Rhino.Geometry.PolylineCurve pc)
						return Pear<Rhino.Geometry.Polyline>.Create(pc.ToPolyline(), meta);
					if (curve is Rhino.Geometry.ArcCurve a)
						return Pear<Rhino.Geometry.Arc>.Create(a.Arc, meta);
					return Pear<Rhino.Geometry.Curve>.Create(curve, meta);
				}

				case Rhino.DocObjects.ObjectType.Surface:
				case Rhino.DocObjects.ObjectType.Brep:   return Pear<Rhino.Geometry.Brep>.Create((Rhino.Geometry.Brep)rhinoObj.Geometry, meta);

				// Extrusions are converted to a Brep, so they come out with the same type as
				// surfaces and breps.
				case Rhino.DocObjects.ObjectType.Extrusion: return Pear<Rhino.Geometry.Brep>.Create(((Rhino.Geometry.Extrusion)rhinoObj.Geometry).ToBrep(), meta);
				case Rhino.DocObjects.ObjectType.SubD:      return Pear<Rhino.Geometry.SubD>.Create((Rhino.Geometry.SubD)rhinoObj.Geometry, meta);
				case Rhino.DocObjects.ObjectType.Mesh:      return Pear<Rhino.Geometry.Mesh>.Create((Rhino.Geometry.Mesh)rhinoObj.Geometry, meta);
			}

			return null;
		}

		/// <summary>
		/// Setting this directly does not reparse Text; SetNotation and the constructors call
		/// AssignTextAndValue after changing it.
		/// </summary>
		public Parsing.Notation Notations { get; set; }

		/// <summary>
		/// With Interval enabled, the text is split using interval fragmentation so that forms such
		/// as '2 to 5.5' are scanned as one unit.
		/// </summary>
		Fragmentation ScanOptions => Notations.HasFlag(Parsing.Notation.Interval) ? Fragmentation.Intervals : Fragmentation.Default;

		public override void AppendToInputPanel(InputPanel panel)
		{
			AppendUserNameInput(panel);
			AppendParsers(panel);
		}

		/// <summary>
		/// Builds four rows of toggles. Each row is a separate Bar added to the panel, and each
		/// toggle reports its state to SetNotation with its own flag.
		/// </summary>
		void AppendParsers(InputPanel panel)
		{
			bool On(Parsing.Notation flag) => Notations.HasFlag(flag);

			using (panel.BeginCategory("Notations"))
			{
				var bar = new Bar() { ElementHeight = 24 };

				var style = bar.AddRadioToggle(
					StandardIcons.Parameters.Boolean,
					"Numeric.Booleans//Try and interpret contents as a boolean value. Possible constants include 'true', 'false', 'yes', and 'no'.",
					On(Parsing.Notation.Boolean),
					state => SetNotation(state, Parsing.Notation.Boolean),
					null);
				style.OnColour = Eto.Drawing.OpenColor.Cyan5;

				var type = bar.AddRadioToggle(
					StandardIcons.Parameters.Numeric,
					"Numeric.Numbers//Try and interpret contents as a numeric value. Use decimal points to force non-integer numbers.",
					On(Parsing.Notation.Decimal),
					state => SetNotation(state, Parsing.Notation.Decimal));
				type.OnColour = Eto.Drawing.OpenColor.Cyan4;

				var angle = bar.AddRadioToggle(
					StandardIcons.Parameters.Angle,
					"Numeric.Angles//Try and interpret contents as an angle value. Suffix a number with an angular unit such as 'deg', 'degrees' or 'rad'.",
					On(Parsing.Notation.Angle),
					state => SetNotation(state, Parsing.Notation.Angle));
				angle.OnColour = Eto.Drawing.OpenColor.Cyan3;

				bar.AddSpacer("Numeric", "Spacer");

				var function = bar.AddRadioToggle(
					StandardIcons.Parameters.Function,
					"Numeric.Functions//Try and interpret contents as a univariate function of x. For example 'sin(x)' or '0.3*x*x'",
					On(Parsing.Notation.Function),
					state => SetNotation(state, Parsing.Notation.Function));
				function.OnColour = Eto.Drawing.OpenColor.Cyan2;

				panel.Add(new BarControl(bar));

				bar = new Bar() { ElementHeight = 24 };

				var interval = bar.AddRadioToggle(
					StandardIcons.Parameters.Interval,
					"Vectors.Intervals//Try and interpret contents as a numeric interval. Intervals must be written in the form '2 to 5.5'.",
					On(Parsing.Notation.Interval),
					state => SetNotation(state, Parsing.Notation.Interval));
				interval.OnColour = Eto.Drawing.OpenColor.Teal5;

				bar.AddSpacer("Vectors", "Spacer");

				var vector = bar.AddRadioToggle(
					StandardIcons.Parameters.Vector,
					"Vectors.Vectors//Try and interpret contents as a three-dimensional vector. The standard world vectors 'x', '-y', etc. are supported, as well as vectors in the form '(4 6 -2)' and 'v(0.2, 0.1, 0.0)'.",
					On(Parsing.Notation.Vector),
					state => SetNotation(state, Parsing.Notation.Vector));
				vector.OnColour = Eto.Drawing.OpenColor.Teal4;

				var point = bar.AddRadioToggle(
					StandardIcons.Parameters.Point,
					"Vectors.Points//Try and interpret contents as a three-dimensional point. Points are denoted using three separated numbers, optionally surrounded by parentheses.",
					On(Parsing.Notation.Point),
					state => SetNotation(state, Parsing.Notation.Point));
				point.OnColour = Eto.Drawing.OpenColor.Teal3;

				var plane = bar.AddRadioToggle(
					StandardIcons.Parameters.Plane,
					"Vectors.Planes//Try and interpret contents as a three-dimensional plane. Only the standard word planes 'XY', 'YZ' etc. are supported.",
					On(Parsing.Notation.Plane),
					state => SetNotation(state, Parsing.Notation.Plane));
				plane.OnColour = Eto.Drawing.OpenColor.Teal2;

				panel.Add(new BarControl(bar));

				bar = new Bar() { ElementHeight = 24 };

				var times = bar.AddRadioToggle(
					StandardIcons.Parameters.Time,
					"Time.Times//Try and interpret contents as a time duration value.",
					On(Parsing.Notation.TimeSpan),
					state => SetNotation(state, Parsing.Notation.TimeSpan));
				times.OnColour = Eto.Drawing.OpenColor.Lime5;

				var dates = bar.AddRadioToggle(
					StandardIcons.Parameters.Date,
					"Time.Dates//Try and interpret contents as a date value.",
					On(Parsing.Notation.DateTime),
					state => SetNotation(state, Parsing.Notation.DateTime));
				dates.OnColour = Eto.Drawing.OpenColor.Lime4;

				bar.AddSpacer();
				bar.AddSpacer(Nomen.Empty, 24, 1073741823);

				var ids = bar.AddRadioToggle(
					StandardIcons.Parameters.Guid,
					"ID.Identifiers//Try and interpret contents as a 128-bit identifier.",
					On(Parsing.Notation.Guid),
					state => SetNotation(state, Parsing.Notation.Guid));
				ids.OnColour = Eto.Drawing.OpenColor.Lime2;

				panel.Add(new BarControl(bar));

				bar = new Bar() { ElementHeight = 24 };

				var colour = bar.AddRadioToggle(
					StandardIcons.Parameters.Colour,
					"Colour.Colours//Try and interpret contents as a colour.",
					On(Parsing.Notation.Colour),
					state => SetNotation(state, Parsing.Notation.Colour));
				colour.OnColour = Eto.Drawing.OpenColor.Yellow5;

				var gradient = bar.AddRadioToggle(
					StandardIcons.Parameters.Gradient,
					"Colour.Gradients//Try and interpret contents as a colour gradient.",
					On(Parsing.Notation.Gradient),
					state => SetNotation(state, Parsing.Notation.Gradient));
				gradient.OnColour = Eto.Drawing.OpenColor.Yellow4;

				bar.AddSpacer();

				var ctor = bar.AddRadioToggle(
					StandardIcons.Parameters.Constructor,
					"Custom.Constructors//Try and interpret contents as a custom type constructor.",
					On(Parsing.Notation.Constructor),
					state => SetNotation(state, Parsing.Notation.Constructor));
				ctor.OnColour = Eto.Drawing.OpenColor.Orange5;

				// The toggle shows its state from the List flag, but toggling it sets or clears
				// the whole Sets group.
				var sets = bar.AddRadioToggle(
					StandardIcons.Parameters.Lambda,
					"Sets.Lists and Ranges//Try and interpret contents as several values at once. Lists are comma separated values surrounded by square brackets such as '[3, 5, true, yellow]', ranges are numbers separated by double dots such as '1..10' or '0..1..#5'.",
					On(Parsing.Notation.List),
					state => SetNotation(state, Parsing.Notation.Sets));
				sets.OnColour = Eto.Drawing.OpenColor.Orange4;

				panel.Add(new BarControl(bar));
			}
		}

		public ValueObject(IReader reader)
			: base(reader)
		{
			// When the stored data has no Notations item, every notation is enabled. A stored
			// value goes through Rectify like the constructor argument.
			if (reader.HasItem("Notations"))
				Notations = Rectify((Parsing.Notation)reader.Integer32("Notations"));
			else
				Notations = Parsing.Notation.All;

			// Reparsing here rebuilds Value, ErrorMessage and Access from the stored text, so only
			// the text and flags need to be stored.
			AssignTextAndValue(reader.String("Text"));
		}

		public override void Store(IWriter writer)
		{
			base.Store(writer);
			// A null Text is written as an empty string, and reading it back yields the same
			// cleared state.
			writer.String("Text", Text ?? string.Empty);
			writer.Integer32("Notations", (int)Notations);
		}


		/// <summary>
		/// The undo action captures the Notations property and carries an ExpireSolution effect. It
		/// has to be recorded before the flag changes so the previous value is kept. When there is
		/// no Document, no undo is recorded.
		/// </summary>
		void RecordNotationsUndo(VerbNoun name) => Document?.Undo.Do(name, new Undo.Actions.PropertyAction(this, nameof(Notations), Effects.ExpireSolution, true));

		/// <summary>
		/// Flags set here do not pass through Rectify, so the Null bit can be cleared by a caller
		/// passing it.
		/// </summary>
		void SetNotation(bool state, Parsing.Notation flag)
		{
			if (state)
			{
				RecordNotationsUndo(("Enable", flag.ToString()));
				Notations |= flag;
			}
			else
			{
				RecordNotationsUndo(("Disable", flag.ToString()));
				Notations &= ~flag;
			}

			// Reparsing the current text applies the new flag set at once. For example, turning
			// Decimal off can make the same text fail or match another notation.
			AssignTextAndValue(Text);
			Document?.Solution.Start();
		}
	}
}
