/*
 * Lets Rhino text dots work as a Grasshopper data type: a labelled anchor point with optional
 * secondary text. Equality checks the point and both texts, while ordering uses only the point.
 * Storage writes a child section with "point", "text" and an optional "text2", which Read
 * restores. Users can type dots (two positional arguments, a point and a text) or pick them in
 * Rhino. Geometric queries treat a dot as its anchor point: the bounding box is degenerate, area
 * and volume are 0, and length is the number of characters in the text.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Imaging;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Grasshopper2.Types.Assistants
{
    public class TextDotTypeAssistant : TypeAssistant<TextDot>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.TextDot;
        public TextDotTypeAssistant()
            : base("textdot")
        {
        }
        public override bool Same(TextDot a, TextDot b)
        {
            // The point must match exactly, and both texts are compared ordinally, so differing
            // case or whitespace makes two dots different.
            return a.Point.Equals(b.Point) && string.Equals(a.Text, b.Text) && string.Equals(a.SecondaryText, b.SecondaryText);
        }
        public override int Sort(TextDot a, TextDot b)
        {
            // Only the anchor point decides the order, so two dots at the same point with
            // different texts compare as 0.
            return a.Point.CompareTo(b.Point);
        }

        public override Prose.Text Text(TextDot instance)
        {
            return Prose.Text.Create("point:", instance);
        }

        public override TextDot Copy(TextDot instance)
        {
            return (TextDot)instance.Duplicate();
        }
        /// <summary>
        /// Fails, and hands back the existing pear, when there is no reference id, when the object
        /// is no longer in the document, or when its geometry is no longer a TextDot.
        /// </summary>
        public override LinkResult Link(Pear<TextDot> existing, out IPear relinked, RhinoDoc document)
        {
            if (existing.Meta.HasReferenceId(out var referenceId))
            {
                var rhinoObj = document.Objects.FindId(referenceId);
                if (rhinoObj is not null)
                {
                    if (rhinoObj.Geometry is TextDot dot)
                    {
                        var relinkMeta = RelinkMetaDataFromUserStrings(existing.Meta, rhinoObj.Attributes, true);
                        if (Relinking.IsUnchanged(existing.Item, existing.Meta, dot, relinkMeta))
                        {
                            relinked = existing;
                            return LinkResult.Unchanged;
                        }
                        // The document's dot is duplicated so the new pear does not share the
                        // Rhino object's geometry.
                        relinked = Garden.Pear((TextDot)dot.Duplicate(), relinkMeta);
                        if(relinked is null)
                            return LinkResult.Failed;
                        return LinkResult.Relinked;
                    }
                }
            }
            relinked = existing;
            return LinkResult.Failed;
        }
        public override IValueDisplay Show(Pear<TextDot> pear)
        {
            return new DefaultValueDisplay<TextDot>(pear, this.DescribeLazyBoth(pear));
        }

        public override bool Write(IWriter writer, Name location, TextDot instance)
        {
            // All values go into a child writer at location, so the keys below cannot collide with
            // the parent's items.
            writer = writer.CreateWriter(location);
            writer.Point3d("point", instance.Point);
            // A null text is stored as an empty string. Secondary text is written only when it is
            // non-empty, which is why Read checks whether "text2" is present.
            writer.String("text", instance.Text ?? string.Empty);
            if (!string.IsNullOrEmpty(instance.SecondaryText))
                writer.String("text2", instance.SecondaryText);
            return true;
        }

        public override bool Read(IReader reader, Name location, out TextDot instance)
        {
            // FindReader gives null when there is no child section at location, and that case is
            // reported as a failed read.
            reader = reader.FindReader(location);
            if (reader is not null)
            {
                instance = new TextDot(reader.String("text"), reader.Point3d("point"));
                if (reader.HasItem("text2"))
                    instance.SecondaryText = reader.String("text2");
                return true;
            }
            instance = null;
            return false;
        }

        public override bool Test(TextDot instance, out string invalidReason)
        {
            var sentence = new Sentence();
            if (instance is null)
                sentence.Clause("dot is undefined");
            else
            {
                Validity.Describe(sentence, instance.Point, "dot point");
                Validity.Describe(sentence, instance.Text, "dot text", true, false);
            }
            invalidReason = sentence;
            return sentence.Count == 0;
        }
        /// <summary>
        /// Shows the compact coordinates followed by the raw text. Format, below, truncates and
        /// quotes the text.
        /// </summary>
        public override string DescribePrimary(Pear<TextDot> pear)
        {
            string x = FormatMin.Format(pear.Item.Point.X);
            string y = FormatMin.Format(pear.Item.Point.Y);
            string z = FormatMin.Format(pear.Item.Point.Z);
            return $"({x}, {y}, {z}) {pear.Item.Text}";
        }
        public override string DescribeSecondary(Pear<TextDot> pear)
        {
            if (pear.Meta.HasReferenceId())
                return "referenced";
            // A dot that fails Test is shown as "invalid", but only when it is not a referenced
            // dot.
            if (Test(pear.Item) == false)
                return "invalid";
            return null;
        }

        public override string Format(TextDot instance)
        {
            string x = FormatMid.Format(instance.Point.X);
            string y = FormatMid.Format(instance.Point.Y);
            string z = FormatMid.Format(instance.Point.Z);
            // replace whitespace
            string text = instance.Text.EncodeWhitespace(WhitespaceType.LineFeed);
            // Text longer than 25 characters keeps its first 24 plus an ellipsis. A 30-character
            // label becomes 25 characters, while a label of exactly 25 is kept whole.
            if (text.Length > 25)
                text = text.Substring(0, 24) + "…";
            // Text containing a space is wrapped in double quotes.
            if (text.Contains(" "))
                text = "\"" + text + "\"";
            return $"({x}, {y}, {z}) {text}";
        }

        /// <summary>
        /// Steps: split the text into fragments and validate them, require exactly two unnamed
        /// arguments, read the first as a point and the second as text, and trim the text. Each
        /// failure returns its own result carrying a null value.
        /// </summary>
        public override Result<TextDot> Parse(string constructor, string text, Pear<TextDot> existing)
        {
            var frag3 = Fragments.Create(text, Fragmentation.Default);
            var notOkay = frag3.Validate();
            if (notOkay.Success == false)
                return notOkay.WithValue<TextDot>(null);
            var args = Arguments.Create(frag3.Reduced.InnerContent);
            if (args.Count != 2)
                return Result<TextDot>.Fail("Text dot notation takes exactly 2 arguments.", text, 0, int.MaxValue);
            if (args.AllPositional == false)
                return Result<TextDot>.Fail("Text dot notation only supports unnamed arguments.", text, 0, int.MaxValue);
            var point3 = Interpret.Point3(args[0].Value);
            if (point3.Success == false)
                return point3.WithValue<TextDot>(null);
            var textObject = Interpret.Text(args[1].Value);
            if (textObject.Success == false)
                return textObject.WithValue<TextDot>(null);
            return Result<TextDot>.Succeed(new TextDot(textObject.Value.Trim(), point3.Value), text, 0, int.MaxValue);
        }
        public override IEnumerable<string> Constructors
        {
            get
            {
                yield return "dot";
                yield return "textdot";
            }
        }
        /// <summary>
        /// Prompts for a point first and then a label. Cancelling either prompt returns false with
        /// a null pear. A picked dot has no meta data.
        /// </summary>
        public override bool Pick(Pear<TextDot> existing, out Pear<TextDot> pear)
        {
            var result = RhinoGet.GetPoint("Pick a location for a textdot", true, out var point);
            if(result == Result.Success)
            {
                string pickedText = String.Empty;
                result = RhinoGet.GetString("text dot label", false, ref pickedText);
                if(result == Result.Success)
                {
                    pear = Garden.Pear(new TextDot(pickedText, point), null);
                    return true;
                }
            }
            pear = null;
            return false;
        }
        public override BoundingBox BoundingBox(TextDot instance)
        {
            // A dot has no extent, so its box is the single anchor point.
            return new BoundingBox(instance.Point, instance.Point);
        }
        public override BoundingBox TransformBox(TextDot instance, Transform transformation)
        {
            var spt = instance.Point;
            // Only the anchor point is transformed. The label's screen size does not affect the
            // box.
            spt.Transform(transformation);
            return new BoundingBox(spt, spt);
        }
        /// <summary>
        /// Length is the number of characters in the primary text, so "Door" gives 4. An invalid
        /// dot gives NaN and false.
        /// </summary>
        public override bool Length(TextDot instance, out double length)
        {
            if (instance.IsValid)
            {
                length = instance.Text.Length;
                return true;
            }
            length = double.NaN;
            return false;
        }

        public override bool Area(TextDot instance, out double area)
        {
            if (instance.IsValid)
            {
                area = 0.0;
                return true;
            }
            area = double.NaN;
            return false;
        }

        public override bool Volume(TextDot instance, out double volume)
        {
            volume = 0;
            return true;
        }
        public override bool ClosestPoint(TextDot instance, Point3d locus, out Point3d site)
        {
            // The locus is ignored because a dot is a single point. The same holds for
            // FurthestPoint, which returns true even when the point is invalid.
            site = instance.Point;
            return site.IsValid;
        }
        public override bool FurthestPoint(TextDot instance, Point3d locus, out Point3d site)
        {
            site = instance.Point;
            return true;
        }
        public override IEnumerable<GeometryBase> ToGeometry(Pear<TextDot> pear)
        {
            if (pear.Item.IsValid)
                yield return pear.Item;
        }
        public override void Draw(Pear<TextDot> pear, DisplayBag bag)
        {
            bag.AddText(pear);
        }
        public override object Transform(TextDot instance, Transform matrix)
        {
            // The matrix is applied to a duplicate, so the input dot is left unchanged.
            var dot = (TextDot)instance.Duplicate();
            dot.Transform(matrix);
            return dot;
        }
        public override object Deform(TextDot instance, SpaceMorph morph)
        {
            var dot = (TextDot)instance.Duplicate();
            // Only the anchor point is morphed; the texts are copied as they are.
            dot.Point = morph.MorphPoint(dot.Point);
            return dot;
        }
    }
}
